/*
 * Picks things and zones on the map by left click, and picks groups of player npcs by shift-click
 * or by dragging a rectangle. SelectObj does the core work. Repeated clicks on one grid key step
 * through eight categories: npc, item, building, plant, the plant, room and storage zones, and
 * virtual building. Each search starts after the category picked last time, so stacked objects can
 * be reached in turn. Selection state is held in SelectThings, CurSelectType, CurSelectArea,
 * CurSelectKey and LastSort, and ClearSelect resets all of them except the key and LastSort.
 * Groups are shown through Wnd_GameMain.ShowThings and single picks through ShowThingInfo.
 */
using DG.Tweening;
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObnoVo
{
    public class UILogicMode_Select : UILogicModeBase
    {
        /// <summary>
        /// When this is nonzero, SelectObj discards an area pick or any pick whose thing ID differs
        /// from this value. When it is -1, OnClickMap ignores clicks entirely.
        /// </summary>
        public int JustThing;
        /// <summary>
        /// Entry 0 is the single pick exposed as CurSelectThing. Further entries come only from
        /// multi-selections of npcs.
        /// </summary>
        public List<Thing> SelectThings = new List<Thing>();
        public UILogicMode_Select() : base()
        {
            Mode = g_emUILogicMode.Select;
            // Instance points at the most recently constructed mode and is set to null by
            // OnDestroy.
            Instance = this;
        }
        public static UILogicMode_Select Instance { get; private set; }
        public g_emSelectThingSort CurSelectType { get; private set; }
        public Thing CurSelectThing
        {
            get
            {
                if (SelectThings.Count > 0)
                    return SelectThings[0];
                return null;
            }
        }
        public AreaBase CurSelectArea { get; private set; }
        public int CurSelectKey { get; private set; }
        /// <summary>
        /// Category where the next click on the same key resumes the search. It survives
        /// ClearSelect together with CurSelectKey, which is what lets repeated clicks step through
        /// stacked objects.
        /// </summary>
        private g_emSelectThingSort LastSort = g_emSelectThingSort.Npc;
        public override void OnModeEnter(params object[] objs)
        {
        }
        public override void OnDestroy()
        {
            Instance = null;
        }
        /// <summary>
        /// Accepts only player npcs that are not puppets, corpses or zombies. Shift toggles and
        /// rectangle drags use these same rules, so a group only ever holds such npcs.
        /// </summary>
        private bool CheckSelectPlayerNpc(Npc npc)
        {
            if (npc == null) return false;
            if (!npc.IsPlayerThing) return false;
            if (npc.IsPuppet) return false;
            if (npc.IsCorpse) return false;
            if (npc.IsZombie) return false;
            return true;
        }
        private void SelectPlayerNpc(Npc npc)
        {
        }

        /// <summary>
        /// Returns false only when a shift-click has changed a group and already shown it. It
        /// returns true otherwise, including when nothing was picked, in which case CurSelectType
        /// is None.
        /// </summary>
        private bool SelectObj(Vector3 pos, int k)
        {
            bool isValid = GridMgr.Inst.KeyVaild(k);
            bool isInDark_up = false;
            bool isindark = World.Instance.map.IsInDark(k, true);

            int upkey = GridMgr.Inst.GetGrid(k, g_emGridDir.Up);

            if (GridMgr.Inst.KeyVaild(upkey))
            {
                isInDark_up = MapRender.Instance.Fog.IsInDrak(upkey);
            }
            // Takes a snapshot before ClearSelect deselects and empties SelectThings, so that a
            // shift-click can rebuild the previous group from it.
            List<Thing> lastThings = new List<Thing>();
            lastThings.AddRange(SelectThings);
            ClearSelect();
            // When both this tile and the one above are dark, only an attacking, selectable npc
            // under the pointer can be picked. Such an npc is taken at once without touching the
            // cycle state. If there is none, the normal search below still runs.
            if (MapRender.Instance.Fog.IsInDrak(pos) && isInDark_up)
            {
                var col = Physics2D.OverlapPoint(pos, 1024);
                if (col != null)
                {
                    var npc = col.GetComponentInParent<NpcView>().npc;
                    if (npc.FightBody.IsAttacker && npc.def.SelectAble > 0)
                    {
                        SelectThings.Add(npc);
                        CurSelectType = g_emSelectThingSort.Npc;
                        return true;
                    }
                }
            }
            // A click on a different key restarts the search at Npc. A click on the same key keeps
            // LastSort.
            if (k != CurSelectKey)
                LastSort = g_emSelectThingSort.Npc;
            var map = WorldMgr.Instance.curWorld.map;
            CurSelectKey = k;
            g_emSelectThingSort lastsort = g_emSelectThingSort.None;
            for (int j = 0; j < 9; j++)
            {
                // Indices of 9 and above wrap around starting from 1. With LastSort at 7 the loop
                // visits 7, 8, then 9→1, 10→2 and so on up to 15→7, so the starting category is
                // tried again last.
                int i = (int)LastSort + j;
                if (i >= 9)
                    i = i - 9 + 1;
                switch ((g_emSelectThingSort)i)
                {
                    case g_emSelectThingSort.Npc:
                        {
                            var col = Physics2D.OverlapPoint(pos, 1024);
                            if (col != null)
                            {
                                var npc = col.GetComponentInParent<NpcView>().npc;
                                // If the npc is missing, unselectable or hidden, this case ends
                                // and the loop moves on to the next category.
                                if (npc == null || npc.def.SelectAble == 0 || npc.IsHide)
                                    break;
                                // Shift-click, when the previous group starts with a player npc,
                                // toggles this npc in or out of that group instead of replacing
                                // it. Returning false stops OnClickMap from showing single-thing
                                // info.
                                if ((Input.GetKey(KeyCode.LeftShift)) && lastThings.Count > 0 && CheckSelectPlayerNpc(lastThings[0] as Npc) && CheckSelectPlayerNpc(npc))
                                {
                                    SelectThings.AddRange(lastThings);
                                    if (!SelectThings.Contains(npc))
                                    {
                                        SelectThings.Add(npc);
                                    }
                                    else
                                    {
                                        npc.Selected(false);
                                        SelectThings.Remove(npc);
                                    }

                                    foreach (Thing t in SelectThings)
                                    {
                                        if (t != null)
                                        {
                                            // Every member is marked selected again because
                                            // ClearSelect above cleared the flag on the whole
                                            // previous group.
                                            t.Selected(true);
                                        }
                                    }
                                    Wnd_GameMain.Instance.ShowThings(SelectThings);
                                    return false;
                                }
                                else
                                {
                                    SelectThings.Add(npc);
                                }
                            }
                            else
                            {
                                break;
                            }
                            lastsort = g_emSelectThingSort.Npc;
                            CurSelectType = g_emSelectThingSort.Npc;
                            // Each successful case jumps to Bvi, so at most one category is picked
                            // per call.
                            goto Bvi;
                        }
                    case g_emSelectThingSort.Item:
                        if (!isValid || isindark)
                            break;
                        // The grid lookup may return null. The result is added first and then
                        // tested through CurSelectThing, which is that same entry because the list
                        // was just cleared.
                        SelectThings.Add(map.Things.GetThingAtGrid(k, g_emThingType.Item));
                        if (CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || CurSelectThing.IsHide) SelectThings.Clear();
                        else
                        {
                            lastsort = g_emSelectThingSort.Item;
                            CurSelectType = g_emSelectThingSort.Item;
                            goto Bvi;
                        }
                        break;
                    case g_emSelectThingSort.Building:
                        if (!isValid || isindark)
                            break;
                        SelectThings.Add(map.Things.GetThingAtGrid(k, g_emThingType.Building));
                        if (CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || CurSelectThing.IsHide) SelectThings.Clear();
                        else
                        {
                            lastsort = g_emSelectThingSort.Building;
                            CurSelectType = g_emSelectThingSort.Building;
                            goto Bvi;
                        }
                        break;
                    case g_emSelectThingSort.Plant:
                        if (!isValid || isindark)
                            break;
                        SelectThings.Add(map.Things.GetThingAtGrid(k, g_emThingType.Plant));
                        // The cast treats the thing on the plant layer as a PlantThing. Plants in
                        // the Hide state cannot be picked.
                        if (CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || ((PlantThing)CurSelectThing).PlantState == g_emPlantState.Hide || CurSelectThing.IsHide) SelectThings.Clear();
                        else
                        {
                            lastsort = g_emSelectThingSort.Plant;
                            CurSelectType = g_emSelectThingSort.Plant;
                            goto Bvi;
                        }
                        break;
                    case g_emSelectThingSort.PlantSpace:
                        // Zone categories check only that the key is valid and skip the darkness
                        // test that the thing categories apply.
                        if (!isValid)
                            break;
                        CurSelectArea = AreaMgr.Instance.CheckArea(k, "Plant");
                        // A "DisciplePlant" zone is checked only when no "Plant" zone covers the
                        // key.
                        if (CurSelectArea == null) CurSelectArea = AreaMgr.Instance.CheckArea(k, "DisciplePlant");
                        if (CurSelectArea == null) break;
                        CurSelectType = g_emSelectThingSort.PlantSpace;
                        lastsort = CurSelectType;
                        goto Bvi;
                    case g_emSelectThingSort.RoomSpace:
                        if (!isValid)
                            break;
                        CurSelectArea = AreaMgr.Instance.CheckArea(k, "Room");
                        if (CurSelectArea == null) break;
                        CurSelectType = g_emSelectThingSort.RoomSpace;
                        lastsort = CurSelectType;
                        goto Bvi;
                    case g_emSelectThingSort.StorageSpace:
                        if (!isValid)
                            break;
                        CurSelectArea = AreaMgr.Instance.CheckArea(k, "Storage");
                        if (CurSelectArea == null) break;
                        CurSelectType = g_emSelectThingSort.StorageSpace;
                        lastsort = CurSelectType;
                        goto Bvi;
                    case g_emSelectThingSort.VBuilding:
                        if (!isValid)
                            break;
                        var lst = map.Things.GetVirtualBuildings(k);
                        if (lst != null && lst.Count > 0)
                        {
                            // Only the first virtual building on the key is taken. CurSelectType
                            // reports Building, while lastsort records VBuilding so that the next
                            // click resumes after it.
                            SelectThings.Add(lst[0]);
                            CurSelectType = g_emSelectThingSort.Building;
                            lastsort = g_emSelectThingSort.VBuilding;
                            goto Bvi;
                        }
                        break;
                }
            }
            Bvi:
            LastSort = (g_emSelectThingSort)((int)lastsort + 1);
            if ((int)LastSort >= 9) LastSort = g_emSelectThingSort.Npc;

            // This check runs after LastSort is updated, so the search still advances even when
            // the pick is then discarded.
            if (JustThing != 0)
            {
                if ((CurSelectThing != null && CurSelectThing.ID != JustThing) || CurSelectArea != null)
                    lastsort = g_emSelectThingSort.None;
            }

            // If nothing was picked, or the pick was rejected, the thing list, the zone and the
            // type are reset.
            if (lastsort == g_emSelectThingSort.None)
            {
                CurSelectArea = null;
                SelectThings.Clear();
                CurSelectType = g_emSelectThingSort.None;
            }
            return true;
        }
        /// <summary>
        /// Each entry is taken as an Npc, and only player npcs are kept. The old selection is
        /// cleared once, when the first player npc is found, so a list with none of them leaves the
        /// current selection unchanged.
        /// </summary>
        public void SelectNpcs(List<Thing> npcs)
        {
            bool isadd = false;
            foreach (var item in npcs)
            {
                var npc = item as Npc;
                if (npc.IsPlayerThing)
                {
                    if (!isadd)
                    {
                        ClearSelect();
                        isadd = true;
                    }
                    npc.Selected(true);
                    SelectThings.Add(npc);
                }
            }
            if (isadd && SelectThings.Count > 0)
            {
                Wnd_GameMain.Instance.ShowThings(SelectThings);
            }
        }
        /// <summary>
        /// Returns true after toggling this npc in or out of the group. It needs shift held, a
        /// non-empty selection, and both this npc and the first selected thing to pass
        /// CheckSelectPlayerNpc. On false nothing changes.
        /// </summary>
        public bool SelectNpc(Npc npc)
        {
            if ((Input.GetKey(KeyCode.LeftShift)) && CheckSelectPlayerNpc(npc) && SelectThings.Count > 0 && CheckSelectPlayerNpc(SelectThings[0] as Npc))
            {
                if (!SelectThings.Contains(npc))
                {
                    SelectThings.Add(npc);
                }
                else
                {
                    npc.Selected(false);
                    SelectThings.Remove(npc);
                }

                foreach (Thing t in SelectThings)
                {
                    if (t != null)
                    {
                        // Each member is switched off and on again so that its selection handling
                        // runs for the changed group.
                        t.Selected(false);
                        t.Selected(true);
                    }
                }
                Wnd_GameMain.Instance.ShowThings(SelectThings);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the selection with one thing and records that thing's key, so a later map click
        /// on the same tile continues the search from the stored LastSort.
        /// </summary>
        public void SelectThing(Thing t)
        {
            ClearSelect();
            CurSelectKey = t.Key;
            // A thing type not listed here keeps the None type set by ClearSelect, but the thing
            // is still added and shown.
            switch (t.ThingType)
            {
                case g_emThingType.Building:
                    CurSelectType = g_emSelectThingSort.Building;
                    break;
                case g_emThingType.Item:
                    CurSelectType = g_emSelectThingSort.Item;
                    break;
                case g_emThingType.Npc:
                    CurSelectType = g_emSelectThingSort.Npc;
                    break;
                case g_emThingType.Plant:
                    CurSelectType = g_emSelectThingSort.Plant;
                    break;
            }
            if (CurSelectType == g_emSelectThingSort.Npc)
            {
                Npc npc = t as Npc;
                SelectThings.Add(t);
                EventMgr.Instance.EventTrigger(g_emEvent.SelectNpc, CurSelectThing as Npc);
            }
            else
            {
                SelectThings.Add(t);
            }
            Wnd_GameMain.Instance.ShowThingInfo(t, null);
        }
        public void ClearSelect()
        {
            foreach (Thing t in SelectThings)
            {
                if (t != null)
                {
                    t.Selected(false);
                }
            }
            SelectThings.Clear();
            CurSelectArea = null;
            CurSelectType = g_emSelectThingSort.None;
            // The camera lock is released only when a camera exists.
            if (MapCamera.Instance != null)
                MapCamera.Instance.LockAtThing(null);
            Wnd_GameMain.Instance.ShowThingInfo(null, null);
            Wnd_GameMain.Instance.CancelSelect();
        }
        public override void OnClickMap(Vector3 v, int k, int bnt)
        {
            if (isdraging)
                return;
            if (bnt != 0)
                return;
            if (JustThing == -1)
                return;
            // False means a shift-click has already updated and shown a group, so single-thing
            // info must not overwrite it.
            if (!SelectObj(v, k))
            {
                return;
            }
            else
            {
                // If the clicked key yields nothing, the search is retried once on the key in the
                // Down direction, using the same world point.
                if (CurSelectType == g_emSelectThingSort.None)
                {
                    k = GridMgr.Inst.GetGrid(k, g_emGridDir.Down);
                    if (GridMgr.Inst.KeyVaild(k))
                    {
                        if (!SelectObj(v, k))
                        {
                            return;
                        }
                    }
                }
            }
            if (CurSelectType == g_emSelectThingSort.Npc)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.SelectNpc, CurSelectThing as Npc);
            }
            // Shows the single thing, the zone, or nothing when both are null.
            Wnd_GameMain.Instance.ShowThingInfo(CurSelectThing, CurSelectArea);
        }
        private Vector3 dragbegin;
        private bool isdraging;
        /// <summary>
        /// Stored as a Vector2, so z is dropped. It serves as one corner of the drag rectangle.
        /// </summary>
        private Vector2 beginpos;
        private int beginkey;
        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            if (bnt == 0)
            {
                // The screen-space mouse position starts the on-screen rectangle, and OnDragEnd
                // clears it.
                MapCamera.Instance.DrawRectBegin = Input.mousePosition;
            }

            beginkey = key;
            beginpos = pos;
            base.OnDragBegin(pos, key, bnt);
        }
        public override void OnDraging(Vector3 pos, int key, int bnt)
        {
            base.OnDraging(pos, key, bnt);
        }
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {
            MapCamera.Instance.DrawRectBegin = null;
            if (bnt == 0)
                SelectNpcs(beginpos, pos);
            base.OnDragEnd(pos, key, bnt);
        }
        /// <summary>
        /// Selects player npcs whose colliders on layer mask 1024 overlap the world rectangle
        /// between the two corners, skipping puppets, corpses and zombies. The previous selection
        /// is cleared only once a qualifying npc is found, so a drag over empty ground keeps it.
        /// </summary>
        private void SelectNpcs(Vector2 pos1, Vector2 pos2)
        {
            bool isadd = false;
            var cols = Physics2D.OverlapAreaAll(pos1, pos2, 1024);
            if (cols != null)
            {
                foreach (var item in cols)
                {
                    var npc = item.GetComponentInParent<NpcView>().npc;
                    if (npc.IsPlayerThing)
                    {
                        if (npc.IsPuppet)
                            continue;
                        if (npc.IsCorpse)
                            continue;
                        if (npc.IsZombie)
                            continue;
                        if (!isadd)
                        {
                            ClearSelect();
                            isadd = true;
                        }
                        npc.Selected(true);
                        SelectThings.Add(npc);
                    }
                }
            }
            if (isadd && SelectThings.Count > 0)
            {
                Wnd_GameMain.Instance.ShowThings(SelectThings);
            }
        }

        /// <summary>
        /// Removes one thing from a group. If exactly one member remains the type becomes Npc, and
        /// if none remain the group display is given null.
        /// </summary>
        public void CancelSelect(Thing t)
        {
            if (SelectThings != null)
            {
                t.Selected(false);
                SelectThings.Remove(t);
            }
            if (SelectThings.Count > 0)
            {
                if (SelectThings.Count == 1)
                    CurSelectType = g_emSelectThingSort.Npc;
                Wnd_GameMain.Instance.ShowThings(SelectThings);
            }
            else
            {
                Wnd_GameMain.Instance.ShowThings(null);
            }
        }
    }
}
