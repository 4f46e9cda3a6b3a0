/*
 * Pointer window that can be aimed three ways: at a UI object, at a world position, or at a Thing
 * that it follows every frame. A ThingID above zero means follow mode. ArrowUI and ArrowPos reset
 * it to zero, which stops tracking. In follow mode the arrow hides itself once the Thing is gone,
 * invalid or no longer AtG.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Arrow : Window
{
    private static Wnd_Arrow _Instance;


    UI_UIArrow UIInfo;

    int ThingID;
    GObject gobj;
    Vector2 Offset;

    public Wnd_Arrow() : base()
    {

    }
    public static Wnd_Arrow Instance
    {
        get
        {
            return UILogicMgr.GetWindow<Wnd_Arrow>();
        }
    }

    protected override void OnInit()
    {
        UIInfo = UI_UIArrow.CreateInstance();
        contentPane = UIInfo;
        // Not touchable, so clicks pass through the arrow to whatever it points at.
        UIInfo.touchable = false;
    }

    public void ArrowUI(GObject obj, int dir = 0)
    {
        ShowOrUpdate(dir);
        gobj = obj;
        base.xy = Vector2.zero;
        // Aims at the top centre of the target object.
        Vector2 vec = obj.LocalToGlobal(Vector2.zero + new Vector2(obj.width / 2, 0));
        base.position = UIInfo.GlobalToLocal(vec);
        ThingID = 0;
    }
    public void ArrowThing(int id, int dir = 0, float offsetx = 0, float offsety = 0)
    {
        ShowOrUpdate(dir);
        gobj = null;
        ThingID = id;
        Offset.x = offsetx;
        Offset.y = offsety;
        // Runs OnUpdate at once so the arrow is placed this frame instead of waiting for the next
        // update.
        OnUpdate();

    }
    public void ArrowPos(Vector3 pos, int dir = 0)
    {
        ShowOrUpdate(dir);
        ThingID = 0;
        Vector3 screenPos = MapCamera.Instance.MainCamera.WorldToScreenPoint(pos);
        // Unity screen y starts at the bottom, while FairyGUI's starts at the top, so y is flipped
        // before converting.
        screenPos.y = Screen.height - screenPos.y;
        base.position = UIInfo.GlobalToLocal(screenPos);
        Offset.x = 0;
        Offset.y = 0;
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        if (objs.Length > 0)
        {
            // The first argument picks the arrow's direction page in the Dir controller.
            UIInfo.m_Dir.selectedIndex = (int)objs[0];
        }
    }

    protected override void OnUpdate()
    {
        if (!isShowing) return;
        if (ThingID > 0)
        {
            Thing t = ThingMgr.Instance.FindThingByID(ThingID);
            if (t == null || !t.IsValid || !t.AtG)
            {
                ThingID = 0;
                Hide();
            }
            else
            {
                Vector3 worldPos = MapCamera.Instance.MainCamera.WorldToScreenPoint(t.ViewPos);
                worldPos.y = Screen.height - worldPos.y;
                Vector2 local = GRoot.inst.GlobalToLocal(worldPos);
                // Offset applies only in follow mode and shifts the arrow from the Thing's
                // projected position.
                base.position = local + Offset;
            }
        }
        base.OnUpdate();
    }

    protected override void OnHide()
    {
        ThingID = 0;
    }
}
