/*
 * A Unity component that draws a Thing in the world and manages the pooled pieces attached to it:
 * an optional HUD, a type-dependent icon, a light and an item ray line. Init must run first,
 * because SetIcon and TrunOnLight read thing. Init also disables the component, so per-frame work
 * arrives through Render, which forwards to the OnUpdate override. Pieces come from ResourceLoader
 * and go back through Recycle when hidden or replaced.
 */
using ObnoVo;
using UnityEngine;
using ColorUtility = UnityEngine.ColorUtility;

public class ThingViewBase : MonoBehaviour
{
    //物体对象
    protected GameObject lightobj;

    protected ThingHUD hud;
    protected SpriteRenderer icon;
    protected ViewHelperBase ViewHelper;
    private GameObject ItemLine;
    /// <summary>
    /// Whether the light was last left on; read when a new light object is created.
    /// </summary>
    private bool m_bLightTurn = true;


    public Thing thing { get; protected set; }

    /// <summary>
    /// 初始化
    /// </summary>
    protected virtual void OnInit(Thing t)
    {

    }

    protected virtual void OnUpdate(float dt)
    {

    }

    public void Init(Thing t)
    {
        // ViewHelper may be absent from this GameObject, so every later use checks it for null.
        ViewHelper = GetComponent<ViewHelperBase>();
        if (ViewHelper != null)
        {
            ViewHelper.thing = t;
            ViewHelper.Init();
        }
        // Disabling stops Unity from calling this component's per-frame methods; updates come
        // through Render instead.
        enabled = false;
        m_bLightTurn = true;
        // A light left over from an earlier Init goes back to the pool so it does not stay with
        // the new thing.
        if (lightobj != null)
        {
            ResourceLoader.Inst.Recycle(lightobj);
            lightobj = null;
        }
        thing = t;
        OnInit(t);
        // A HUD is made for NPCs and items, and for buildings that are below the Operate state,
        // have entries in Produces, or have a ProduceKind other than None.
        if(thing.ThingType == g_emThingType.Npc || thing.ThingType == g_emThingType.Item || (thing.ThingType == g_emThingType.Building && ((((BuildingThing)thing).BuildingState < g_emBuildingState.Operate) || (thing.def.Building.Produces!=null && thing.def.Building.Produces.Count>0 || thing.def.Building.ProduceKind != g_emProduceKind.None))))
            hud = Wnd_GameMain.Instance.CreateThingHUD(thing);
    }

    public void ShowItemRay(Color? color = null)
    {
        // Clearing first keeps at most one ray object on this view.
        HideItemRay();
        ItemLine = ResourceLoader.Inst.NewGameObject("Effect/System/ItemLight");
        ItemLine.transform.SetParent(transform);
        ItemLine.transform.localPosition = Vector3.zero;
        LineRenderer lr = ItemLine.GetComponent<LineRenderer>();
        // Only the line's start colour is set, and a null colour becomes white.
        if (color != null)
            lr.startColor = (Color)color;
        else
            lr.startColor = Color.white;
    }

    public void HideItemRay()
    {
        if (ItemLine != null)
        {
            ResourceLoader.Inst.Recycle(ItemLine);
            ItemLine = null;
        }
    }


    public void SendViewMessage(string name, object value = null)
    {
        if (ViewHelper == null)
            return;
        // With DontRequireReceiver, the call does nothing and raises no error when no component
        // handles the named method.
        ViewHelper.SendMessage(name, value, SendMessageOptions.DontRequireReceiver);
    }

    public void SetIcon(string path)
    {
        if (icon == null)
        {
            string respath = "ItemIcon";
            // The prefab is chosen by thing type, and any other type falls back to ItemIcon.
            if (thing.ThingType == g_emThingType.Item)
                respath = "ItemIcon";
            else if (thing.ThingType == g_emThingType.Npc)
                respath = "NpcIcon";
            else if (thing.ThingType == g_emThingType.Building)
                respath = "BuildingIcon";
            else
                respath = "ItemIcon";
            // The SpriteRenderer sits on a child of the prefab, so its parent, the prefab root, is
            // attached here and later recycled by RemoveIcon.
            icon = ResourceLoader.Inst.NewGameObject(respath).GetComponentInChildren<SpriteRenderer>();
            icon.transform.parent.transform.SetParent(transform);
            icon.transform.parent.transform.localPosition = Vector3.zero;
            icon.transform.parent.transform.localScale = Vector3.one;
        }
        icon.sprite = RenderPool.Instance.GetSprite(path);
    }

    public void RemoveIcon()
    {
        if (icon != null)
        {
            ResourceLoader.Inst.Recycle(icon.transform.parent.gameObject);
            icon = null;
        }
    }

    public void Render(float dt)
    {
        OnUpdate(dt);
    }

    public void TrunOnLight()
    {
        if (thing.LightSource != null)
        {
            if (lightobj == null)
            {
                LightHepler light = MapRender.Instance.CreateLight(thing.LightSource.realR, GameUlt.HtmlString2Color(thing.LightColor), thing.LightSource.value);
                light.thing = thing;
                lightobj = light.gameObject;

                lightobj.transform.SetParent(transform);
                lightobj.transform.localPosition = Vector3.zero;
                // Keeps an earlier turn-off in effect for a newly made light.
                if (!m_bLightTurn)
                    TrunOffLight();
            }
            else
            {
                lightobj.gameObject.SetActive(true);
                m_bLightTurn = true;
            }
        }
    }

    public void TrunOffLight()
    {
        // The off state is recorded only when a light object exists.
        if (lightobj != null)
        {
            lightobj.gameObject.SetActive(false);
            m_bLightTurn = false;
        }
    }

    public void PickUp()
    {
        // Removes the HUD and the fengshui display before the subclass's OnPickUp runs.
        if (hud != null)
        {
            Wnd_GameMain.Instance.RemoveHUD(hud);
            hud = null;
        }
        if (ViewHelper != null)
        {
            ViewHelper.CloseShowFengshui();
        }
        OnPickUp();
    }

    protected virtual void OnPickUp()
    { }

    public virtual void OnSelected(bool select)
    { }
}
