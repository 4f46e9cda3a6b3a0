/*
 * Owns the area type definitions loaded from XML, every live area, and two per-cell indexes: cell
 * key to def name to areas, and wall cell key to room areas. Areas get _AreaAddGrid and
 * _AreaRemoveGrid as callbacks, so adding or removing their cells keeps the cell index current,
 * and a removal flagged as empty unregisters the area. Init loads defs and PreRun builds empty
 * grids; then, for a saved game, LoadSaveData, AfterLoad and AfterLoad2 follow in that order.
 * Thing movement is routed through ThingEnter and ThingLeave to the areas on that cell, and Step
 * ticks the areas that need updating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class AreaMgr : IManagerModule
    {
        //Types
        private Dictionary<string, AreaTypeDef> m_mapAreaTypes = new Dictionary<string, AreaTypeDef>();

        /// <summary>
        /// Per cell: def name to the areas of that def covering the cell. It is null until PreRun,
        /// so no area may be created or loaded before then.
        /// </summary>
        private GridManagerEx<Dictionary<string, List<AreaBase>>> m_cAreaGrids;

        /// <summary>
        /// Wall cell key to areas registered through RegiestWall; ThingLeave casts every entry to
        /// AreaRoom.
        /// </summary>
        private GridManager<List<AreaBase>> m_RoomWall;

        /// <summary>
        /// All live areas; Step, saving, searches and display iterate it.
        /// </summary>
        private List<AreaBase> m_lisAreas = new List<AreaBase>();

        /// <summary>
        /// ID lookup kept in step with m_lisAreas on creation, load and removal.
        /// </summary>
        private Dictionary<int, AreaBase> m_Id2Areas = new Dictionary<int, AreaBase>();

        /// <summary>
        /// Next ID to hand out. CreateArea post-increments it, and it is saved and restored, so IDs
        /// keep rising across loads instead of restarting.
        /// </summary>
        private int MID = 1000000;

        public AreaMgr()
        {
        }

        public static AreaMgr Instance { get; private set; }

        /// <summary>
        /// Def name currently drawn by ShowAllArea, or null when nothing is shown.
        /// </summary>
        public string Showing;

        public override void Init()
        {
            // Set before loading, so the instance is available even while defs are still being
            // read.
            Instance = this;

            //遍历目录加载类型
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/AreaTypeDef"), "*.xml", SearchOption.AllDirectories);

            for (int i = 0; i < files.Length; i++)
            {
                // Backslashes are turned into forward slashes before the path is handed to
                // GFileUtil.
                string content = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);

                // Empty files are skipped rather than deserialized.
                if (content.Length == 0)
                {
                    continue;
                }

                XmlSerializer mySerializer = new XmlSerializer(typeof(AreaTypeDefs));

                AreaTypeDefs defs = (AreaTypeDefs)mySerializer.Deserialize(new StringReader(content));
                foreach (var item in defs.types)
                {
                    // A def without AreaType uses its Name, so CheckType groups it only with defs
                    // that name the same AreaType.
                    if (string.IsNullOrEmpty(item.AreaType))
                    {
                        item.AreaType = item.Name;
                    }
                    m_mapAreaTypes.Add(item.Name, item);
                }
            }
            KLog.Log(KLogLevel.Area, "Load AreaType Count:" + m_mapAreaTypes.Count);
        }

        public bool CheckArea(Func<AreaBase, bool> Con)
        {
            foreach (AreaBase item in m_lisAreas)
            {
                // Stops at the first match; an empty area list gives false.
                if (Con(item))
                {
                    return true;
                }
            }
            return false;
        }
        public int GetAreaCount(Func<AreaBase, bool> Con)
        {
            int count = 0;
            foreach (AreaBase item in m_lisAreas)
            {
                if (Con(item))
                {
                    count++;
                }
            }
            return count;
        }

        public override void PreRun()
        {
            // Fresh grids replace any earlier cell index, so areas from a previous run are no
            // longer found by cell.
            m_cAreaGrids = new GridManagerEx<Dictionary<string, List<AreaBase>>>();
            m_RoomWall = new GridManager<List<AreaBase>>();
        }

        public SL_Areas GetSaveData()
        {
            SL_Areas data = new SL_Areas();
            foreach (AreaBase item in m_lisAreas)
            {
                // Areas whose def is named Life or BuildingWorkSpace are left out of the save.
                if (item.def.Name == "Life"||item.def.Name == "BuildingWorkSpace")
                {
                    continue;
                }
                data.Areas.Add(item);
            }
            // Saving MID keeps new IDs from colliding with loaded ones.
            data.MID = MID;
            return data;
        }

        public void LoadSaveData(SL_Areas tdata)
        {
            // MID is restored before any area is registered.
            MID = tdata.MID;
            foreach (var item in tdata.Areas)
            {
                m_lisAreas.Add(item);
                m_Id2Areas[item.ID] = item;
                // Each loaded area receives the same callbacks a created area gets, then its saved
                // cells are replayed straight into the cell index through _AreaAddGrid.
                item.LoadInit(_AreaAddGrid, _AreaRemoveGrid);
                foreach (int key in item.m_lisGrids)
                {
                    _AreaAddGrid(item, key);
                }
            }
        }

        /// <summary>
        /// 载入完毕
        /// </summary>
        public void AfterLoad()
        {
            // The loop runs over a copy, so an area's AfterLoad can add or remove areas without
            // breaking the enumeration.
            AreaBase[] areas = new AreaBase[m_lisAreas.Count];
            m_lisAreas.CopyTo(areas);
            foreach (var item in areas)
            {
                item.AfterLoad();
            }
        }

        public void AfterLoad2()
        {
            // This loop enumerates the live list, so AfterLoad2 must not add or remove areas.
            foreach (AreaBase item in m_lisAreas)
            {
                item.AfterLoad2();
            }
        }

        public AreaBase CreateArea(string typename, int key, Map map)
        {
            // Returns null for an invalid key; GetDef asserts that the type name exists.
            if (!map.KeyVaild(key))
            {
                return null;
            }
            AreaTypeDef def = GetDef(typename);
            // Refused (null) when the cell already holds a single-instance area of the same
            // AreaType.
            if (CheckType(key, def.AreaType))
            {
                return null;
            }

            // The class is looked up in the ObnoVo namespace, case-insensitively, and throws if it
            // cannot be found.
            Type type = Type.GetType("ObnoVo."+def.Class, true, true);
            AreaBase area = (AreaBase)Activator.CreateInstance(type);

            // The area takes the current MID, which then advances by one, and is registered in
            // both lists before its first cell is added.
            area.Init(def, MID++, _AreaAddGrid, _AreaRemoveGrid);
            m_lisAreas.Add(area);
            m_Id2Areas[area.ID] = area;
            area.AddGrid(key);
            return area;
        }

        public AreaTypeDef GetDef(string name)
        {
            GException.G_Assert(m_mapAreaTypes.ContainsKey(name));
            AreaTypeDef def = m_mapAreaTypes[name];

            // Inheritance is resolved on first use: the parent is fetched recursively through
            // GetDef, or AreaTypeDef._Base when Parent is empty. For B with Parent A, GetDef(B)
            // first merges A with _Base, then merges B with that result. Every Parent name must be
            // a known def, since the assert covers each level.
            if (!def._Init)
            {
                AreaTypeDef Base = AreaTypeDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    Base = GetDef(def.Parent);
                }
                def = GameUlt.InheritClass<AreaTypeDef>(def, Base, null);
                def._Init = true;
            }
            return def;
        }

        /// <summary>
        /// 保证只有域设计问题会出错 一个块内应有一种类型的一个域
        /// </summary>
        public AreaBase CreateOrAddArea(string typename, int key, Map map)
        {
            if (!map.KeyVaild(key))
            {
                return null;
            }
            // Looks only for an area of this exact def name on this cell. If one exists, that area
            // gets the key; otherwise a new area is created, which CheckType may still refuse.
            AreaBase area = CheckArea(key, typename);
            if (area == null)
            {
                area = CreateArea(typename, key, map);
                return area;
            }
            else
            {
                area.AddGrid(key);
                return area;
            }
        }
        public bool CheckType(int key, string type)
        {
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            if (dict != null)
            {
                // Only non-empty lists count, and the def's AreaType is compared rather than its
                // name. For example, defs X and Y both have AreaType T and X is single; with an X
                // area on the cell, a Y area cannot be created there.
                foreach (var item in dict)
                {
                    if (item.Value != null && item.Value.Count > 0)
                    {
                        AreaTypeDef def = GetDef(item.Key);
                        if (def.IsSingle > 0 && def.AreaType == type)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        private void _AreaAddGrid(AreaBase area, int key)
        {
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            // The cell dictionary is created lazily on the first area added to that cell.
            if (dict == null)
            {
                dict = new Dictionary<string, List<AreaBase>>();
                dict[area.def.Name] = new List<AreaBase>();
                m_cAreaGrids.SetGridData(key, dict);
            }

            // A single-instance def keeps at most one area per cell; further adds are ignored.
            if (dict.ContainsKey(area.def.Name) && dict[area.def.Name].Count!=0 && area.def.IsSingle > 0)
            {
                return;
            }

            if (!dict.ContainsKey(area.def.Name))
            {
                dict[area.def.Name] = new List<AreaBase>();
            }
            dict[area.def.Name].Add(area);
        }

        private void _AreaRemoveGrid(AreaBase area, int key,bool empty)
        {
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            // Removing a cell that was never indexed for this def fails the assert.
            GException.G_Assert(dict != null);
            GException.G_Assert(dict.ContainsKey(area.def.Name));

            // A single def's entry is dropped whole, because it held at most one area; for other
            // defs only this area leaves the list, and an empty list may stay, which the lookups
            // treat as absent.
            if (area.def.IsSingle > 0)
            {
                dict.Remove(area.def.Name);
            }
            else
            {
                dict[area.def.Name].Remove(area);
            }

            // The empty flag means the area has no cells left: it is unregistered from both lists
            // and only then told through OnRemove.
            if (empty)
            {
                m_lisAreas.Remove(area);
                m_Id2Areas.Remove(area.ID);
                area.OnRemove();
            }
        }

        public void RegiestWall(AreaBase area, List<Thing>  things, bool remove = false)
        {
            for (int i = 0; i < things.Count; i++)
            {
                Thing th = things[i];
                List<AreaBase> areas = m_RoomWall.GetGridData(th.Key);
                g_emTileMapType tp = g_emTileMapType.PlantBuildingRoof;
                // On removal, the roof tile for that cell is cleared on the PlantBuildingRoof
                // layer and the area leaves the cell's list.
                if(remove)
                {
                    MapRender.Instance.SetTileData(tp, th.Key, 0, 0, g_emThingDir.Down);
                    if (areas != null)
                    {
                        areas.Remove(area);
                    }
                }
                else
                {
                    // A building keeps any RoofDef it already has and gets GrassRoof only when it
                    // has none, while a plant is always set to CaveRoof.
                    if (th.def.Type == g_emThingType.Building && string.IsNullOrEmpty(th.RoofDef))
                    {
                        th.RoofDef = "GrassRoof";
                    }
                    else if (th.def.Type == g_emThingType.Plant)
                    {
                        th.RoofDef = "CaveRoof";
                    }

                    // The wall cell's list is created on first registration.
                    if (areas == null)
                    {
                        areas = new List<AreaBase>();
                        m_RoomWall.SetGridData(th.Key, areas);
                    }

                    areas.Add(area);
                }
                // ShowRoof runs for every thing, both when registering and when removing.
                th.ShowRoof();
            }
        }

        public void ThingEnter(int key, Thing t)
        {
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            if (dict != null)
            {
                // The cell's dictionary and lists are enumerated directly, so an area's enter
                // callback must not add or remove areas on this cell or the enumeration throws.
                foreach (var item in dict)
                {
                    foreach (var area in item.Value)
                    {
                        // The foreaching flag is raised only around this area's callback, and
                        // DoForeachAdd runs after it is lowered.
                        area.foreaching = true;
                        area.ThingEnter(key, t);
                        area.foreaching = false;
                        area.DoForeachAdd();
                    }
                }
            }
        }

        public void ThingLeave(int key, Thing t)
        {
            //离开区域
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            if (dict != null)
            {
                foreach (var item in dict)
                {
                    foreach (var area in item.Value)
                    {
                        area.foreaching = true;
                        area.ThingLeave(key, t);
                        area.foreaching = false;
                        area.DoForeachAdd();
                    }
                }
            }

            //离开房间
            List<AreaBase> areas = m_RoomWall.GetGridData(key);
            if (areas != null)
            {
                // A snapshot is iterated so OnWallLeave can change the list. Every entry must be
                // an AreaRoom, or the cast in this foreach throws.
                foreach (AreaRoom room in areas.ToArray())
                {
                    room.OnWallLeave(t);
                }
            }
        }

        public AreaBase CheckArea(int key, string typename)
        {
            // Validity is checked against GridMgr.Inst rather than a passed map. The result is
            // null for an invalid key, an unindexed cell, or no area of that name there; otherwise
            // it is the first area listed.
            if (!GridMgr.Inst.KeyVaild(key))
            {
                return null;
            }
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            if (dict == null)
            {
                return null;
            }
            if (!dict.ContainsKey(typename) || dict[typename].Count == 0)
            {
                return null;
            }
            return dict[typename][0];
        }

        public List<AreaBase> CheckAreas(int key, string typename)
        {
            if (!GridMgr.Inst.KeyVaild(key))
            {
                return null;
            }
            Dictionary<string, List<AreaBase>> dict = m_cAreaGrids.GetGridData(key);

            if (dict == null)
            {
                return null;
            }
            if (!dict.ContainsKey(typename) || dict[typename].Count == 0)
            {
                return null;
            }
            // This is the stored list itself, not a copy, so callers see later changes and any
            // change they make alters the index.
            return dict[typename];
        }

        public void RandomKillSchool()
        {
            List<AreaBase> suspect = new List<AreaBase>();
            foreach (var area in m_lisAreas)
            {
                // Collected first, so the loop that removes cells does not enumerate m_lisAreas
                // itself.
                if (area.def.IsStorage > 0 || area.def.IsPlant > 0)
                {
                    suspect.Add(area);
                }
            }

            foreach (var item in suspect)
            {
                item.RemoveAllGrid();
            }
        }

        public void RemoveArea(int key, string typename)
        {
            List<AreaBase> area = CheckAreas(key, typename);
            if (area == null)
            {
                return;
            }
            for (int i = 0; i < area.Count; i++)
            {
                area[i].RemoveAllGrid();
            }
        }

        public AreaBase FindAreaByID(int id)
        {
            AreaBase area = null;
            // Gives null for an unknown ID.
            m_Id2Areas.TryGetValue(id, out area);
            return area;
        }

        /// <summary>
        /// 随机指定域内的坐标 如果可行走检测目标物体和该坐标的路径
        /// </summary>
        public int RandomAreaSpace(string type, Npc npc, bool walkable = false)
        {
            if (m_lisAreas.Count == 0)
            {
                return 0;
            }
            // The scan starts at a random index and wraps around, so each area is visited once.
            // With 5 areas and a start of 3, the order is 3, 4, 0, 1, 2.
            int start = World.RandomRange(0, m_lisAreas.Count);

            for (int i = start; i < start + m_lisAreas.Count; i++)
            {
                int index = (int)Mathf.Repeat(i, m_lisAreas.Count);
                AreaBase area = m_lisAreas[index];
                if (area == null || area.def.Name != type)
                {
                    continue;
                }
                List<int> keys = area.m_lisGrids;
                // Takes one random cell from the first matching area and returns it at once,
                // unless a path is required.
                int key = keys[World.RandomRange(0, keys.Count)];
                if (!walkable)
                {
                    return key;
                }

                // A non-zero result counts as reachable. Otherwise the next matching area is
                // tried, and 0 is returned when none is found, so a cell key of 0 reads as
                // failure. An npc is required whenever walkable is true.
                int ret = World.Instance.map.CheckPath(key, npc.Key, g_emPathEndMode.OnPos, false, true);
                if (ret != 0)
                    return key;
            }
            return 0;
        }

        ///<summary>
        ///用r参数来限制范围 失败返回null
        /// </summary>
        public SpaceThing FindStorageSpace(int okey, string type, Npc npc, int r, int count, ItemThing thing, bool needsort = true)
        {
            //有特殊属性不能随意查找空位
            bool th = true;
            // Items with LingPower or YouPower may only use slots not locked to any def.
            if (thing.LingPower > 0 || thing.YouPower > 0)
            {
                th = false;
            }

            float sort = float.MaxValue;
            SpaceThing ret = null;
            ThingDef  def = thing.def;

            for (int i = 0; i < m_lisAreas.Count; i++)
            {
                AreaStorage sd = m_lisAreas[i] as AreaStorage;
                // Only AreaStorage areas whose def is named Storage, that have free slots and
                // accept this item, are searched.
                if (sd == null || sd.m_lisFreeSpace.Count == 0 || sd.def.Name != "Storage")
                {
                    continue;
                }
                if (!sd.CheckItemVaild(thing))
                {
                    continue;
                }

                List<SpaceThing> spaces = sd.m_lisFreeSpace;
                for (int j = 0; j < spaces.Count; j++)
                {
                    SpaceThing t = spaces[j];
                    if (t == null || !t.IsValid )
                    {
                        continue;
                    }

                    // A slot is rejected when it has no free lock count, is the item's own cell,
                    // is locked to another def, is locked at all for a powered item, or already
                    // holds an item with powers.
                    if ( t.Lock.FreeCount == 0 || t.Key == okey 
                        || (def != null && t.LockThingDef != null && t.LockThingDef != def)
                        || (!th && t.LockThingDef != null)
                        || (t.CurThing != null && t.CurThing.ThingType == g_emThingType.Item
                        && (((ItemThing)t.CurThing).YouPower > 0 || ((ItemThing)t.CurThing).LingPower > 0)))
                    {
                        continue;
                    }

                    float v = 0;
                    if (needsort)
                    {
                        // Lower scores win: distance, plus slot Index times 1000, plus (2 -
                        // Priority) times 1,000,000. For example, distance 5, Index 2 and Priority
                        // 1 give 1002005, while a Priority 2 slot at distance 30 with Index 0
                        // scores 30 and wins. Slots farther than r are skipped.
                        v = GridMgr.Inst.Distance(okey, t.Key);
                        if (v > r)
                        {
                            continue;
                        }
                        v += t.Index * 1000;

                        v += (2 - sd.Priority) * 1000000f;//区域优先级
                        // An equal score does not skip, so the later of two tied slots replaces
                        // the earlier one.
                        if (v > sort)
                        {
                            continue;
                        }
                    }

                    // The path check runs only for slots that passed every earlier test, and is
                    // skipped when npc is null.
                    if (npc != null && sd.map.CheckPath(npc, t.Key, g_emPathEndMode.OnPos, true, true) == 0)
                    {
                        continue;
                    }
                    // Without sorting, r is not applied and the first slot that passes is
                    // returned.
                    if (!needsort)
                    {
                        return t;
                    }
                    sort = v;
                    ret = t;
                }
            }
            return ret;
        }

        #region 更新

        public override void Step(float dt)
        {
            // Count is re-read each pass, and areas with NeedUpdate false are skipped.
            for (int i = 0; i < m_lisAreas.Count; i++)
            {
                AreaBase area = m_lisAreas[i];
                if (!area.NeedUpdate)
                {
                    continue;
                }
                area.Step(dt);
            }
        }

        #endregion

        public override void Destroy()
        {
            // Only the static reference is cleared; the lists and indexes stay as they are.
            Instance = null;
        }

        public void ShowAllArea(string type = null)
        {
            // The SelectUI overlay is cleared on every call, so a null or empty type just hides
            // all areas.
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            if (string.IsNullOrEmpty(type))
            {
                Showing = null;
                return ;
            }
            Showing = type;

            for (int i = 0; i < m_lisAreas.Count; i++)
            {
                AreaBase ab = m_lisAreas[i];

                if (ab.def.Name != type)
                {
                    continue;
                }

                // A random colour is given once, while ShowColor is still clear, and kept, so an
                // area looks the same on each later call.
                if(ab.ShowColor == Color.clear)
                {
                    ab.ShowColor = UnityEngine.Random.ColorHSV();
                }
                    
                for (int j = 0; j < ab.m_lisGrids.Count; j++)
                {
                    MapRender.Instance.SetTileData(g_emTileMapType.SelectUI, ab.m_lisGrids[j],0,-1, g_emThingDir.Down);
                    MapRender.Instance.SetTileColor(g_emTileMapType.SelectUI, ab.m_lisGrids[j], 0, ab.ShowColor);
                }
            }
        }
    }
}
