/*
 * UI layer over the game world that tracks which map grid cell is under the mouse. When its Panel
 * is clicked, it logs that cell's walkability and any item lying in it. Update projects the mouse
 * onto the tilemap plane every frame, so a click uses the key computed in the most recent frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ui_worldlayer : UIWnd
{

    public Vector3 MousePostion { get; private set; }

    public int MouseGridKey { get; private set; }

    public override void OnOpen(params object[] aObjs)
    {
        base.OnOpen(aObjs);

        // Panel gets click and move senders, so clicks on it produce events that carry Panel as
        // the sender.
        GetGameObject("Panel").AddUIComponent<PointerClickEventSender>();
        GetGameObject("Panel").AddUIComponent<MoveEventSender>();
    }
    public override void OnPointerClick(BaseEventSender cSender, PointerEventData eventData)
    {
        base.OnPointerClick(cSender, eventData);
        // Only clicks whose sender is named Panel are handled here.
        if (cSender.name == "Panel")
        {
            KLog.Log(KLogLevel.All, ObnoVo.WorldMgr.Instance.curWorld.map.CheckGridWalkAble(MouseGridKey, false).ToString());

            ObnoVo.ItemThing item = ObnoVo.WorldMgr.Instance.curWorld.map.Things.GetItemAtGrid(MouseGridKey);
            if (item != null)
                Debug.Log("Item:" + item.ID + "," + item.def.Name +
                    " count:" + item.Count + " lock:" + item.Lock.LockCount);
        }
    }

    public override void OnMove(BaseEventSender cSender, AxisEventData eventData)
    {
        base.OnMove(cSender, eventData);
    }

    #region 	计算鼠标位置

    Camera mcamera;
    void Update()
    {
        if (mcamera == null)
            mcamera = Camera.main;
        // Only the first tilemap is used. The plane passes through its origin with its forward
        // axis as the normal, so the mouse ray is intersected with the map's own surface.
        CreativeSpore.SuperTilemapEditor.Tilemap map = MapRender.Instance.Tilemaps.Tilemaps[0];
        Plane P = new Plane(map.transform.forward, map.transform.position);
        Ray mRay = mcamera.ScreenPointToRay(Input.mousePosition);
        float dist;
        // When the ray misses the plane, for example when it runs parallel to it, MousePostion and
        // MouseGridKey keep their previous values.
        if (P.Raycast(mRay, out dist))
        {
            MousePostion = mRay.GetPoint(dist);
            // The point is converted into the tilemap's local space before gridding, so the map's
            // position and rotation do not shift the cell. The Vector2 conversion drops local z.
            Vector2 MouseTileGridPos = map.transform.InverseTransformPoint(MousePostion);
            int nTileGridX = CreativeSpore.SuperTilemapEditor.BrushUtil.GetGridX(MouseTileGridPos, map.CellSize);
            int nTileGridY = CreativeSpore.SuperTilemapEditor.BrushUtil.GetGridY(MouseTileGridPos, map.CellSize);
            MouseGridKey = ObnoVo.GridMgr.Inst.P2Key(nTileGridX, nTileGridY, false);
        }
    }
    #endregion
}
