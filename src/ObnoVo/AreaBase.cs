/*
 * Keeps the set of grid keys that make up one area and reports each added or removed key to its
 * owner through the two callbacks given in Init or LoadInit. When a space def name is set, AddGrid
 * also creates one SpaceThing per grid. AddGrid and RemoveGrid both run the enter and leave hooks
 * for things already standing on the grid, so subclasses see the same state whether a thing or the
 * grid arrived first. While foreaching is set, additions are queued and applied later by
 * DoForeachAdd. Grids are stored through JSON, but spaces are saved only as IDs in SL_AreaBase;
 * AfterLoad turns those IDs back into objects, so ThingMgr must already hold the saved spaces by
 * then.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 区域基类：一组格子，可以带储位（SpaceThing），由AreaMgr创建与登记
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AreaBase : SLClassDataAddion<SL_AreaBase>
    {
        [JsonProperty]
        public int ID;
        [JsonProperty]
        public AreaTypeDef def;
        [JsonProperty]
        public string Name;
        /// <summary>
        /// Grid keys in the order they were added. These come straight from JSON on load, so a
        /// loaded area does not rerun AddGrid and does not create its spaces a second time.
        /// </summary>
        [JsonProperty]
        public List<int> m_lisGrids = new List<int>();

        /// <summary>
        /// The index passed to SetArea is this list's count just before the space is appended.
        /// </summary>
        public List<SpaceThing> m_lisSpace = new List<SpaceThing>();
        /// <summary>
        /// Spaces whose grid had no Building when the space was added or re-attached after load;
        /// this class does not update the list later when buildings change.
        /// </summary>
        public List<SpaceThing> m_lisFreeSpace = new List<SpaceThing>();
        public bool HasHUD;
        public bool NeedUpdate;
        public Color ShowColor = Color.clear;
        /// <summary>
        /// Never set inside this class. While it is true, AddGrid only queues keys, so a caller
        /// iterating m_lisGrids does not change the list under its own loop.
        /// </summary>
        public bool foreaching;

        /// <summary>
        /// Null or empty means AddGrid creates no SpaceThing.
        /// </summary>
        protected string m_szSpaceDef;
        private List<int> m_lisForeachAdd = new List<int>();
        /// <summary>
        /// Space IDs held between LoadSaveData and AfterLoad, then set back to null.
        /// </summary>
        private List<int> m_lisLoadSpace;
        private Action<AreaBase, int> m_funAdd;
        /// <summary>
        /// The bool is true when the removal left the area with no grids.
        /// </summary>
        private Action<AreaBase, int, bool> m_funRemove;

        public AreaBase(string spaceDefName)
        {
            m_szSpaceDef = spaceDefName;
        }

        public Map map { get { return World.Instance.map; } }

        /// <summary>
        /// 0 means the area draws nothing on the tilemap; Show and RemoveGrid then skip the
        /// renderer.
        /// </summary>
        protected virtual int TiledID { get { return 0; } }

        /// <summary>
        /// Mean world position of the grids; zero for an empty area. For example, grids at (0,0,0)
        /// and (2,0,0) give (1,0,0).
        /// </summary>
        public Vector3 Center
        {
            get
            {
                if (m_lisGrids.Count == 0) return Vector3.zero;
                Vector3 v = Vector3.zero;
                foreach (int k in m_lisGrids) v += GridMgr.Inst.Grid2Postion(k);
                return v / m_lisGrids.Count;
            }
        }

        /// <summary>
        /// Path for a new area. A loaded area uses LoadInit instead, because def and ID already
        /// come from JSON.
        /// </summary>
        public void Init(AreaTypeDef d, int id, Action<AreaBase, int> add, Action<AreaBase, int, bool> remove)
        {
            def = d;
            ID = id;
            m_funAdd = add;
            m_funRemove = remove;
            OnInit(d);
        }

        public void LoadInit(Action<AreaBase, int> add, Action<AreaBase, int, bool> remove)
        {
            m_funAdd = add;
            m_funRemove = remove;
            OnInit(def);
        }

        public void ChangeName(string name)
        {
            Name = name;
        }

        public void AddGrid(int key)
        {
            if (foreaching)
            {
                m_lisForeachAdd.Add(key);
                return;
            }
            // Invalid or duplicate keys are ignored, so the add callback fires at most once per
            // grid.
            if (!GridMgr.Inst.KeyVaild(key) || m_lisGrids.Contains(key)) return;
            m_lisGrids.Add(key);
            m_funAdd(this, key);
            if (!string.IsNullOrEmpty(m_szSpaceDef))
            {
                SpaceThing space = ThingMgr.Instance.AddSpaceThing(key, m_szSpaceDef, map);
                // The space index is taken before the Add, so the first space gets index 0.
                space.SetArea(this, m_lisSpace.Count);
                m_lisSpace.Add(space);
                if (map.Things.GetThingAtGrid(key, g_emThingType.Building) == null) m_lisFreeSpace.Add(space);
                space.FindThingAtGrid();
            }
            //格子上原有的东西进入区域
            var things = map.Things.GetThingsAtGrid(key);
            if (things != null)
            {
                // Enumerates a copy, so hooks that change this grid's things do not break the
                // loop.
                foreach (var t in new List<Thing>(things))
                {
                    // Spaces, including the one created above, never trigger the enter hooks.
                    if (t.ThingType != g_emThingType.Space) ThingEnter(key, t);
                }
            }
            OnAddGird(key);
        }

        /// <summary>
        /// Copies and clears the queue before re-adding. If foreaching is still true, the keys are
        /// queued again rather than looping forever.
        /// </summary>
        public void DoForeachAdd()
        {
            if (m_lisForeachAdd.Count == 0) return;
            var l = new List<int>(m_lisForeachAdd);
            m_lisForeachAdd.Clear();
            foreach (int k in l) AddGrid(k);
        }

        /// <summary>
        /// The leave hooks run while the key is still in m_lisGrids; only then are the space and
        /// the key removed, the tile cleared and the owner told.
        /// </summary>
        public void RemoveGrid(int key)
        {
            if (!m_lisGrids.Contains(key)) return;
            var things = map.Things.GetThingsAtGrid(key);
            if (things != null)
            {
                foreach (var t in new List<Thing>(things))
                {
                    if (t.ThingType != g_emThingType.Space) ThingLeave(key, t);
                }
            }
            OnRemoveGird(key);
            SpaceThing space = m_lisSpace.Find(t => t.Key == key);
            if (space != null)
            {
                m_lisSpace.Remove(space);
                m_lisFreeSpace.Remove(space);
                ThingMgr.Instance.RemoveThing(space, true);
            }
            m_lisGrids.Remove(key);
            if (MapRender.Instance != null && TiledID != 0) MapRender.Instance.SetTileData(g_emTileMapType.Area, key, 0, 0);
            m_funRemove(this, key, m_lisGrids.Count == 0);
        }

        public void RemoveAllGrid()
        {
            // Iterates a copy because RemoveGrid removes from m_lisGrids.
            foreach (int k in new List<int>(m_lisGrids)) RemoveGrid(k);
        }

        /// <summary>
        /// The generic hook always runs first; Npc and Building things then also get their typed
        /// hook.
        /// </summary>
        public void ThingEnter(int key, Thing t)
        {
            OnThingEnter(key, t);
            if (t.ThingType == g_emThingType.Npc) OnNpcEnter(key, t as Npc);
            else if (t.ThingType == g_emThingType.Building) OnBuildingEnter(key, t as BuildingThing);
        }

        public void ThingLeave(int key, Thing t)
        {
            OnThingLeave(key, t);
            if (t.ThingType == g_emThingType.Building) OnBuildingLeave(key, t as BuildingThing);
        }

        /// <summary>
        /// Returns 0 for an empty area, the same value as a real grid key 0.
        /// </summary>
        public int RandomGrid()
        {
            if (m_lisGrids.Count == 0) return 0;
            return m_lisGrids[World.RandomRange(0, m_lisGrids.Count)];
        }

        //随机一个npc能走到的格子，没有返回0
        public int RandomGridWableAble(Npc npc)
        {
            // Begins at a random index and wraps around, so each grid is tried once. With 5 grids
            // and start 3, the order is 3, 4, 0, 1, 2. Returns 0 when none is walkable and
            // reachable.
            if (m_lisGrids.Count == 0) return 0;
            int start = World.RandomRange(0, m_lisGrids.Count);
            for (int i = 0; i < m_lisGrids.Count; i++)
            {
                int k = m_lisGrids[(start + i) % m_lisGrids.Count];
                if (map.CheckGridWalkAble(k) && map.CheckPath(npc, k, g_emPathEndMode.OnPos, false, true) > 0) return k;
            }
            return 0;
        }

        /// <summary>
        /// Saved IDs that no longer resolve to a SpaceThing are skipped. Clearing m_lisLoadSpace
        /// stops a second call from adding the spaces twice.
        /// </summary>
        public void AfterLoad()
        {
            if (m_lisLoadSpace != null)
            {
                foreach (int id in m_lisLoadSpace)
                {
                    SpaceThing space = ThingMgr.Instance.FindThingByID(id) as SpaceThing;
                    if (space == null) continue;
                    space.SetArea(this, m_lisSpace.Count);
                    m_lisSpace.Add(space);
                    if (map.Things.GetThingAtGrid(space.Key, g_emThingType.Building) == null) m_lisFreeSpace.Add(space);
                }
                m_lisLoadSpace = null;
            }
            OnAfterLoad();
        }

        public void AfterLoad2()
        {
            OnAfterLoad2();
        }

        /// <summary>
        /// Only space IDs are written here; grids, name and def go through the JSON properties.
        /// </summary>
        public override SL_AreaBase GetSaveData()
        {
            SL_AreaBase data = new SL_AreaBase();
            foreach (var s in m_lisSpace) data.SpaceList.Add(s.ID);
            return data;
        }

        public override void LoadSaveData(SL_AreaBase data)
        {
            // Null data leaves nothing to re-attach in AfterLoad.
            m_lisLoadSpace = data != null ? data.SpaceList : null;
        }

        public virtual void Show(bool show, bool clean = true)
        {
            // Hiding with clean false does nothing; hiding with clean true writes tile 0 on every
            // grid.
            if (MapRender.Instance == null || TiledID == 0) return;
            if (!show && !clean) return;
            foreach (int k in m_lisGrids)
            {
                MapRender.Instance.SetTileData(g_emTileMapType.Area, k, 0, show ? TiledID : 0);
            }
        }

        public virtual void Step(float dt) { }
        public virtual void OnRemove() { }
        public virtual void SpaceStep(float dt, SpaceThing t) { }
        protected virtual void OnInit(AreaTypeDef def) { }
        protected virtual void OnAddGird(int key) { }
        protected virtual void OnRemoveGird(int key) { }
        protected virtual void OnThingEnter(int key, Thing thing) { }
        protected virtual void OnThingLeave(int key, Thing thing) { }
        protected virtual void OnNpcEnter(int key, Npc thing) { }
        protected virtual void OnBuildingEnter(int key, BuildingThing thing) { }
        protected virtual void OnBuildingLeave(int key, BuildingThing thing) { }
        protected virtual void OnAfterLoad() { }
        protected virtual void OnAfterLoad2() { }
    }
}
