/*
 * Forwards mouse input over the world map to UILogicMgr. Each frame, Update casts the mouse ray
 * onto the plane of the first tilemap to cache a world position and a grid key. The pointer
 * handlers pass those cached values, together with the mouse button index, to UILogicMgr. Only
 * events from the "Panel" sender are forwarded, and only while no popup is open. Update also
 * drives UILogicMgr.OnUpdate every frame unless GameMain.Instance.Paint is set.
 */
using FairyGUI;
using UnityEngine;
using UnityEngine.EventSystems;
using ObnoVo;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine.UI;

public class UI_WorldLayer : UIWnd
{
    public UI_WorldLayer() : base()
    {

    }
    public static UI_WorldLayer Instance { get; private set; }

    public Vector3 MousePostion { get; private set; }
    public int MouseGridKey { get; private set; }

    public override void OnOpen(params object[] aObjs)
    {
        // The static Instance is set only once the window opens.
        Instance = this;
        base.OnOpen(aObjs);
        return;
    }
    public override void OnPointerDown(BaseEventSender cSender, PointerEventData eventData)
    {
        // Clicks, unlike drags, are also dropped when the pointer is over FairyGUI content.
        if (cSender.name == "Panel" && !Stage.isTouchOnUI && !GRoot.inst.hasAnyPopup)
        {
            UILogicMgr.Instance.OnMapClick(MousePostion, MouseGridKey, (int)eventData.button);
        }
    }
    public override void OnBeginDrag(BaseEventSender cSender, PointerEventData eventData)
    {
        if (cSender.name == "Panel" && !GRoot.inst.hasAnyPopup)
        {
            UILogicMgr.Instance.OnMapDragBegin(MousePostion, MouseGridKey, (int)eventData.button);
        }

    }
    public override void OnEndDrag(BaseEventSender cSender, PointerEventData eventData)
    { 
        if (cSender.name == "Panel" && !GRoot.inst.hasAnyPopup)
        {
            UILogicMgr.Instance.OnMapDragEnd(MousePostion, MouseGridKey, (int)eventData.button); 
        }
    }
    public override void OnDrag(BaseEventSender cSender, PointerEventData eventData)
    {
        if (cSender.name == "Panel" && !GRoot.inst.hasAnyPopup)
        {
            UILogicMgr.Instance.OnMapDraging(MousePostion, MouseGridKey, (int)eventData.button); 
        }

    }
    public override void OnMove(BaseEventSender cSender, AxisEventData eventData)
    {
        base.OnMove(cSender, eventData);
    }
    public override void OnScroll(BaseEventSender cSender, PointerEventData eventData)
    {
        if (!Stage.isTouchOnUI)
        {
            UILogicMgr.Instance.OnScroll(eventData.scrollDelta);
        }
    }

    private Camera mcamera;

    void Update()
    {
        // This early return skips both the mouse tracking and UILogicMgr.OnUpdate.
        if (GameMain.Instance.Paint)
        {
            return;
        }
        if (mcamera == null)
        {
            mcamera = Camera.main;
        }
        var tilemap = MapRender.Instance.Tilemaps.Tilemaps[0];
        // The plane passes through the tilemap's origin and uses its forward vector as the normal.
        Plane gridPlane = new Plane(tilemap.transform.forward, tilemap.transform.position);
        Ray ray = mcamera.ScreenPointToRay(Input.mousePosition);
        float distance;
        // When the ray misses the plane, MousePostion and MouseGridKey keep the previous frame's
        // values.
        if (gridPlane.Raycast(ray, out distance))
        {
            MousePostion = ray.GetPoint(distance);
            // The world point is moved into tilemap-local space and divided into cells by the cell
            // size to get the grid indexes.
            Vector2 cellPos = tilemap.transform.InverseTransformPoint(MousePostion);
            int gx = BrushUtil.GetGridX(cellPos, tilemap.CellSize);
            int gy = BrushUtil.GetGridY(cellPos, tilemap.CellSize);
            MouseGridKey = ObnoVo.GridMgr.Inst.P2Key(gx, gy, false);
        }
        UILogicMgr.Instance.OnUpdate(Time.deltaTime);
    }
}
