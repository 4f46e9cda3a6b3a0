/*
 * Framework for modes that apply an action to map tiles or to the things on them, either by click
 * or by dragging a rectangle. A subclass supplies GetThingType (the kind of thing to look up per
 * key, or None for bare tiles), CheckThing (whether a key or thing qualifies) and Apply2Thing (the
 * action). DoCheckThing wraps CheckThing with a darkness test. During a drag, qualifying keys are
 * previewed as icons in Command mode or as SelectUI tiles otherwise, and on release every
 * qualifying key in the rectangle is applied. OnApplyFinish then reports whether anything was
 * applied. OnModeEnter caches the map that every handler reads.
 */
using FairyGUI;
using System;
using UnityEngine;

namespace ObnoVo
{
    public abstract class UILogicMode_SelectThingsBase : UILogicModeBase
    {
        protected bool IsDraging;
        /// <summary>
        /// When this is false, click and drag-end skip the thing lookup and pass only the key to
        /// DoCheckThing and Apply2Thing.
        /// </summary>
        protected bool SelectThing = true;
        protected bool CanDrag = true;
        /// <summary>
        /// When this is false, DoCheckThing skips the darkness test.
        /// </summary>
        protected bool CheckFog = true;
        protected bool CheckMapVaild = true;
        /// <summary>
        /// Tile id painted on the SelectUI layer for the drag preview outside Command mode.
        /// OnModeEnter resets it to -1, so any value set before the base OnModeEnter runs is
        /// overwritten.
        /// </summary>
        protected int TiledID = -1;
        protected UILogicMode_SelectThingsBase()
            : base()
        {

        }
        protected abstract bool CheckThing(int key, Thing t = null);
        protected abstract void Apply2Thing(int key, Thing t = null);
        protected abstract g_emThingType GetThingType();
        public override void OnModeEnter(params object[] objs)
        {
            RenderPool.Instance.RemoveALLUIIcon();
            map = WorldMgr.Instance.curWorld.map;
            TiledID = -1;
        }

        public override void OnDestroy()
        {
        }

        public override void OnModeLeave()
        {
            if (Wnd_TipMouse.Instance != null)
                Wnd_TipMouse.Instance.Hide();
            IsDraging = false;
            RenderPool.Instance.RemoveALLUIIcon();
            MapCamera.Instance.DrawRectBegin = null;
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
        }

        public override void OnClickMap(Vector3 v, int key, int bnt)
        {
            if (IsDraging)
                return;
            if (bnt != 0)
                return;
            if (CheckMapVaild && !map.CheckKeyVaild(key))
                return;
            bool did = false;
            if (SelectThing)
            {
                g_emThingType tt = GetThingType();
                if (tt != g_emThingType.None)
                {
                    // Npcs are found by a physics overlap at the exact click point with layer mask
                    // 1024 and must have SelectAble above zero. Other types use the grid lookup
                    // and must be IsValid.
                    if (tt == g_emThingType.Npc)
                    {
                        var col = Physics2D.OverlapPoint(v, 1024);
                        if (col != null)
                        {
                            var npc = col.GetComponentInParent<NpcView>().npc;
                            if (npc.def.SelectAble > 0)
                            {
                                if (DoCheckThing(key, npc))
                                {
                                    did = true;
                                    Apply2Thing(key, npc);
                                }
                            }
                        }
                    }
                    else
                    {
                        Thing t = map.Things.GetThingAtGrid(key, GetThingType());
                        if (t != null && t.IsValid)
                        {
                            if (DoCheckThing(key, t))
                            {
                                did = true;
                                Apply2Thing(key, t);
                            }
                        }
                    }
                }
                else
                {
                    if (DoCheckThing(key))
                    {
                        did = true;
                        Apply2Thing(key);
                    }
                }
            }
            else
            {
                if (DoCheckThing(key))
                {
                    did = true;
                    Apply2Thing(key);
                }
            }
            // Called after every accepted left click, whether or not anything was applied.
            OnApplyFinish(did);
        }
        /// <summary>
        /// A key is refused when both it and the key above it are dark. A key with no valid key
        /// above it is never refused for darkness. Otherwise CheckThing decides.
        /// </summary>
        protected bool DoCheckThing(int key, Thing t = null)
        {
            if (CheckFog)
            {
                bool isinDrak_up = false;
                int upkey = GridMgr.Inst.GetGrid(key, g_emGridDir.Up);
                if (GridMgr.Inst.KeyVaild(upkey))
                {
                    isinDrak_up = map.IsInDark(upkey, true);
                }
                if (map.IsInDark(key, true) && isinDrak_up)//视觉问题隐藏不能操作
                    return false;
            }
            return CheckThing(key, t);
        }
        private int beginkey;
        private Map map;
        private Vector3 beginpos;
        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            if (bnt == 0)
            {
                // Only Command mode draws the screen rectangle. Other modes preview with tiles
                // instead.
                if (Mode == g_emUILogicMode.Command)
                    MapCamera.Instance.DrawRectBegin = Input.mousePosition;
            }
            if (bnt != 0)
                return;
            // Keys at or below zero do not start a drag.
            if (key <= 0)
                return;
            if (!CanDrag)
                return;
            IsDraging = true;
            // The same half-tile offset is added in OnDraging and OnDragEnd, so GetRectGrid always
            // receives corners shifted the same way.
            beginpos = pos + new Vector3(0.5f, 0.5f);
            beginkey = key;
            // Resetting lastkey makes the first OnDraging call draw the preview unless the pointer
            // key is 0.
            lastkey = 0;
        }
        private int lastcount;
        private int lastkey;
        public override void OnDraging(Vector3 pos, int key, int bnt)
        {
            if (bnt != 0)
                return;
            if (!CanDrag)
                return;
            Vector3 p = pos + new Vector3(0.5f, 0.5f);
            int k1 = GridMgr.Inst.Postion2Key(p);
            // The preview is rebuilt only when the pointer enters a new grid key.
            if (k1 == lastkey)
                return;
            lastkey = k1;
            var rect = GridMgr.Inst.GetRectGrid(beginpos, p);

            int[] p1 = GridMgr.Inst.Key2P(beginkey);
            int[] p2 = GridMgr.Inst.Key2P(key);
            // Shows the rectangle size in tiles. A start at (3,5) with the pointer at (6,4) shows
            // "4x2".
            Wnd_TipMouse.Instance.Show($"{Mathf.Abs(p1[0] - p2[0]) + 1}x{Mathf.Abs(p1[1] - p2[1]) + 1}");
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            RenderPool.Instance.RemoveALLUIIcon();
            for (int i = 0; i < rect.Count; i++)
            {
                int k = rect[i];
                if (CheckMapVaild && !map.CheckKeyVaild(k))
                    continue;
                // The preview always looks up a thing of GetThingType, whatever the SelectThing
                // flag is.
                Thing t = map.Things.GetThingAtGrid(k, GetThingType());
                if (DoCheckThing(k, t))
                {
                    if (Mode == g_emUILogicMode.Command)
                    {
                        if (!string.IsNullOrEmpty(icon))
                        {
                            // Icons whose path ends in "icon_ban" are not drawn.
                            if (!icon.EndsWith("icon_ban"))
                                RenderPool.Instance.AddUIIcon(k, icon);
                        }
                    }
                    else
                    {
                        MapRender.Instance.SetTileData(g_emTileMapType.SelectUI, k, 0, TiledID, g_emThingDir.Down);
                    }
                }
            }
            lastcount = rect.Count;
        }
        protected virtual void OnApplyFinish(bool did)
        {

        }
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {
            // The tip is hidden and the rectangle cleared even when no drag was started.
            if (Wnd_TipMouse.Instance != null)
                Wnd_TipMouse.Instance.Hide();
            if (bnt == 0)
            {
                MapCamera.Instance.DrawRectBegin = null;
            }
            if (!IsDraging)
                return;
            if (!CanDrag)
                return;
            RenderPool.Instance.RemoveALLUIIcon();
            IsDraging = false;
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            // Applies each qualifying key in the final rectangle the same way OnClickMap does,
            // except that npcs are looked up by grid rather than by physics.
            var rect = GridMgr.Inst.GetRectGrid(beginpos, pos + new Vector3(0.5f, 0.5f));

            bool did = false;
            for (int i = 0; i < rect.Count; i++)
            {
                int k = rect[i];
                if (CheckMapVaild && !map.CheckKeyVaild(k))
                    continue;

                if (SelectThing)
                {
                    g_emThingType tt = GetThingType();
                    if (tt != g_emThingType.None)
                    {
                        Thing t = map.Things.GetThingAtGrid(k, GetThingType());
                        if (t != null && t.IsValid)
                        {
                            if (DoCheckThing(k, t))
                            {
                                did = true;
                                Apply2Thing(k, t);
                            }
                        }
                    }
                    else
                    {
                        if (DoCheckThing(k))
                        {
                            did = true;
                            Apply2Thing(k);
                        }
                    }
                }
                else
                {
                    if (DoCheckThing(k))
                    {
                        did = true;
                        Apply2Thing(k);
                    }
                }
            }
            OnApplyFinish(did);
        }
    }
}
