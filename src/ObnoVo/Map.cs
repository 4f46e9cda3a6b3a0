/*
 * Holds one Size-by-Size map and ties its per-cell layers (terrain, things, ling, snow, spread,
 * effects) together; Init builds them for a new map, while LoadSaveData and AfterLoad rebuild or
 * finish them after a load. Paths come from two A* grids, a plain one and a fog one where, with
 * fog on, unrevealed cells carry 1000 extra cost; walkability arrays and touch caches are cleared
 * when a cell's walkability flips. Step runs per frame to advance layers and release queued
 * joiners, enemies and hidden animals. It also derives cell values, drops items, spawns edge NPCs
 * and finds rooms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;
using DG.Tweening;
using static ObnoVo.Map;
using Newtonsoft.Json; 
using static ObnoVo.LingMapData;

namespace ObnoVo
{
    /// <summary>
    /// Only members marked JsonProperty are written to JSON; World, LifeArea, Things, Spread,
    /// Effect, both A* grids, the walkability arrays and the touch caches are rebuilt instead of
    /// saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Map : SLClassDataAddion<SL_Map>
    {
        /// <summary>
        /// This constructor allocates no grids; LoadSaveData runs _Init later, once Size has been
        /// restored from JSON.
        /// </summary>
        public Map() { }
        /// <summary>
        /// Size has to be set before _Init, because every grid, array and cache allocated there is
        /// sized from it (Size*Size cells).
        /// </summary>
        public Map(int s)
        {
            Size = s;
            _Init();
        }

        /// <summary>
        /// Not serialized; whoever owns the map has to set it, since AddFirecrackerCount reads
        /// night state and day count through it.
        /// </summary>
        public World World { get; set; }             
        /// <summary>
        /// Created lazily by the first AddLifeArea call and extended by later calls; it stays null
        /// until then, and GetActivityScope and IsInActivityScope fall back to BornSpace.
        /// </summary>
        public AreaBase LifeArea { get; private set; }
        /// <summary>
        /// The grid manager owned by the Ling layer, so this is usable only once Ling exists,
        /// either created in Init or deserialized.
        /// </summary>
        public GridManagerEx<LQData> GDM { get { return Ling.m_cLQ; } }
        [JsonProperty]
        public int Size { get; private set; }
        [JsonProperty]
        public TerrainData Terrain;
        /// <summary>
        /// Not saved; Init and LoadSaveData each create and size it fresh.
        /// </summary>
        public ThingsData Things;
        [JsonProperty]
        public LingMapData Ling;
        [JsonProperty]
        public string Seed;    
        /// <summary>
        /// Spread state is not saved through JSON; it goes through SL_Map in GetSaveData and
        /// LoadSaveData.
        /// </summary>
        public SpreadMapData Spread;
        /// <summary>
        /// Not saved; the fertility part is restored in AfterLoad from FertilityAddtion.
        /// </summary>
        public EffectMapData Effect;
        [JsonProperty]
        public SnowData Snow;     
        /// <summary>
        /// 寻路的基础数据
        /// </summary>
        private AStarUtils Astar;
        /// <summary>
        /// With fog on, every cell here starts at cost 1001 and is marked unwalkable in
        /// m_arrWalkableFog until OpenFogPathNode takes 1000 off; with fog off it matches Astar at
        /// cost 1.
        /// </summary>
        private AStarUtils FogAstar;

        /// <summary>
        /// Used as a stack: AddAnimalCall appends, and Step only ever looks at and removes the last
        /// entry.
        /// </summary>
        [JsonProperty]
        private List<MapAnimalHideData> AnimalData = new List<MapAnimalHideData>();

        [JsonProperty]
        private string BiomeName;

        /// <summary>
        /// Day count of the last firecracker trigger; AddFirecrackerCount compares it with the
        /// current DayCount, so the event runs at most once per day.
        /// </summary>
        [JsonProperty]
        public int WuLongDay = 0;
        /// <summary>
        /// Not serialized, so the count starts again from zero after a load.
        /// </summary>
        private int FirecrackerCount=0;
        /// <summary>
        /// Resolved lazily from BiomeName through BiomenMgr and then cached; the setter stores only
        /// the name and clears the cache, so the next read resolves it again.
        /// </summary>
        public BiomeDef Biomedef {
            get
            {
                if (_Biomedef == null) {
                    _Biomedef = BiomenMgr.Instance.GetBiomenDef(BiomeName);
                }
                return _Biomedef;
            }
            set
            {
                BiomeName = value.Name;
                _Biomedef = null;
            }
        }
        private BiomeDef _Biomedef;
        /// <summary>
        /// Reachability caches that PathFind reads when justtouch is set; each one is cleared
        /// whenever a node in its matching A* grid changes walkability.
        /// </summary>
        public MapTouchCache pathTouchFog;
        public MapTouchCache pathTouch;
        /// <summary>
        /// Scratch flag. FindRoom resets it and CantMakeRoom sets it when a door or a working
        /// room-forming building is met; FindRoom returns null unless it was set.
        /// </summary>
        private bool manbuild;
        /// <summary>
        /// Only a positive increment that lands exactly on 9 can trigger, and only at night on a
        /// day later than WuLongDay. Example: count 7, add 2 at night on day 12 with WuLongDay 11
        /// gives 9, WuLongDay becomes 12 and the coroutine starts. Coming back to 9 later on day 12
        /// does nothing.
        /// </summary>
        public void AddFirecrackerCount(int c) {
            FirecrackerCount += c;
            if (c>0 && FirecrackerCount == 9  && World.IsNight() && WuLongDay < World.DayCount)
            {
                WuLongDay = World.DayCount;
                GameWatch.Instance.StartMonoCoroutine(BeginWulong());
                BeginWulong();                
            }
        }
        /// <summary>
        /// Spawns one friendly NY_Zhuyao at a random edge key with a simple action command, waits
        /// 10 world frames, then spawns NY_Jingguai at that same key, one per fixed update.
        /// </summary>
        IEnumerator BeginWulong() {
            // A random direction value feeds GetRandomSideKey, which maps it to a point on one map
            // edge.
            int key = GetRandomSideKey((g_emThingDir)World.RandomRange(1, 5));
            var npc=ThingMgr.Instance.AddNpc("NY_Zhuyao",key, World.Instance.map, Fight.g_emFightCamp.Friend);
            npc.AddSimpleActionCommand(5, "ksLRDL", "围观");
            // The target is fixed before yielding, so WaitUntil polls until the world frame
            // counter has moved on by 10.
            float saves = World.Instance.FrameCount + 10;
            yield return new WaitUntil(() => { return World.Instance.FrameCount >= saves; });
            // The count is 4 when FengShui is zero and 11 minus its integer value otherwise; for
            // example FengShui 3 gives 8 spawns.
            int count = 4;
            if ((int)SchoolMgr.Instance.FengShui != 0)
            {
                count = 11 - (int)SchoolMgr.Instance.FengShui;
            }
            for (int i = 0; i < count; i++) {
                ThingMgr.Instance.AddNpc("NY_Jingguai", key, World.Instance.map, Fight.g_emFightCamp.Friend);
                yield return new WaitForFixedUpdate();
            }            
        }
        /// <summary>
        /// Keyed by the integer value of g_emMapProperty; a missing key reads as 0 in
        /// GetWorldProperty.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, float> MapProperty = new Dictionary<int, float>();
        /// <summary>
        /// Only spread data goes into SL_Map; everything else that persists rides on the
        /// JsonProperty fields.
        /// </summary>
        public override SL_Map GetSaveData()
        {
            SL_Map data = new SL_Map();
            Spread.GetSaveData(data);
            return data;
        }
        
        /// <summary>
        /// The starting cells. RandomBronGrid picks from this list and Draw unfogs it, so it must
        /// not be empty when RandomBronGrid runs, or the list indexer throws.
        /// </summary>
        [JsonProperty]
        public List<int> BornSpace = new List<int>();
        [JsonProperty]
        public int BornCenter = -1;

        /// <summary>
        /// AddHotFreePoint does not check for duplicates, so a key can appear more than once;
        /// RemoveHotFreePoint removes every copy.
        /// </summary>
        [JsonProperty]
        private List<int> HotFreePoints = new List<int>();//御雷球临时点
        /// <summary>
        /// Unless checkvaild is false, an invalid key counts as dark. With fog disabled, every key
        /// that passes that check is reported as not dark.
        /// </summary>
        public bool IsInDark(int key,bool checkvaild=true) {
            if (checkvaild &&!GridMgr.Inst.KeyVaild(key))
                return true;
            if (!GameMain.Instance.NoFog)
            {
                return MapRender.Instance.Fog.IsInDrak(key);
            }
            return false;
        }
        /// <summary>
        /// Scratch list for Step: expired DelayJoiners entries are collected here and removed after
        /// the foreach, because changing a List while enumerating it throws.
        /// </summary>
        private List<Map.AddJoinerData> lisremove= new List<AddJoinerData>();

        /// <summary>
        /// Reference count per modifier name. NPCs gain the modifier only when its count goes from
        /// 0 to 1 and lose it only when it returns to 0.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, int> GlobleModofier = new Dictionary<string, int>();       
        /// <summary>
        /// A repeat add only raises the count. Example: add X twice and remove it once, and X stays
        /// on the NPCs with count 1.
        /// </summary>
        public void AddGlobleModifier(string name)
        {
            if (GlobleModofier.ContainsKey(name))
            {
                GlobleModofier[name]++;
            }
            else {

                GlobleModofier[name] = 1;
                // Only NPCs that are active right now receive the modifier; NPCs that arrive later
                // get it through ApplyGlobleModifier.
                List<Npc> npcs = Things.GetPlayerActiveNpcs();
                foreach (var npc in npcs) {                  
                    npc.AddModifier(name,1,false);
                }
            }
        }
        /// <summary>
        /// An unknown name is ignored. A count above 1 is only decremented and the NPCs keep the
        /// modifier.
        /// </summary>
        public void RemoveGlobleModifier(string name)
        {
            if (!GlobleModofier.ContainsKey(name)) {
                return;
            }
            GlobleModofier[name]--;
            if (GlobleModofier[name] == 0)
            {
                GlobleModofier.Remove(name);
                List<Npc> npcs = Things.GetPlayerActiveNpcs();
                foreach (var npc in npcs)
                {
                    npc.PropertyMgr.RemoveModifier(name);
                }                
             }
        }
        /// <summary>
        /// Gives a newly added NPC every modifier whose count is positive, applying each one once
        /// however high its count is.
        /// </summary>
        public void ApplyGlobleModifier(Npc npc)
        {
            foreach (var gm in GlobleModofier)
            {
                if (gm.Value > 0) {                
                    npc.AddModifier(gm.Key, 1);
                }

            }        
        }
        /// <summary>
        /// Advances the year by a random amount and sets a random day and hour. Terrain, things
        /// and, at the end, areas run their own RandomKillSchool. Corpse plants are then placed on
        /// random born cells, first one OldMan1, then a random number of OldMan2, each after
        /// removing any building or plant on its cell.
        /// </summary>
        public void RandomKillSchool() {
            World.Instance.YearCount += World.RandomRange(3,6);
            World.Instance.SetDay(World.Instance.YearDayCount, World.RandomRange(1, 23), WorldMgr.Instance.curWorld.DayCount);
            Terrain.RandomKillSchool();
            Things.RandomKillSchool();
            int key = RandomBronGrid();
            var b = Things.GetThingAtGrid(key, g_emThingType.Building);
            if (b != null)
            {
                ThingMgr.Instance.RemoveThing(b);

            }
            var p = Things.GetThingAtGrid(key, g_emThingType.Plant);
            if (p != null)
            {
                ThingMgr.Instance.RemoveThing(p);
            }
            // AddPlantThing can return null; only a non-null result gets full grow and harvest
            // progress and a size update, so it appears fully grown.
            var tt = ThingMgr.Instance.AddPlantThing(key, "Box_Corpse_OldMan1", this);
            if (tt != null)
            {
                tt.GrowProgress = 100;
                tt.HarvestProgress = 100;
                tt.UpdateSize(true);
            }
            // The cells are drawn independently, so several corpses can pick the same cell, and
            // each new pick clears that cell again.
            int ncount = World.RandomRange(3, 7);
            for (int i = 0; i < ncount; i++) {
                key = RandomBronGrid();
                 b = Things.GetThingAtGrid(key, g_emThingType.Building);
                if (b != null)
                {
                    ThingMgr.Instance.RemoveThing(b);

                }
                p = Things.GetThingAtGrid(key, g_emThingType.Plant);
                if (p != null)
                {
                    ThingMgr.Instance.RemoveThing(p);
                }
                 tt = ThingMgr.Instance.AddPlantThing(key, "Box_Corpse_OldMan2", this);
                if (tt != null)
                {
                    tt.GrowProgress = 100;
                    tt.HarvestProgress = 100;
                    tt.UpdateSize(true);
                }
            }
            AreaMgr.Instance.RandomKillSchool();
        }
        /// <summary>
        /// Unlike IsInDark, this does not check the key; with fog disabled every key counts as lit.
        /// </summary>
        public bool IsInLight(int key)
        {
            if (!GameMain.Instance.NoFog)
            {
                return MapRender.Instance.Fog.IsInLight(key);
            }
            return true;
        }        
        /// <summary>
        /// Saved record of fertility bonuses per cell; AfterLoad re-applies it into the freshly
        /// built EffectMapData, which is not saved itself.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, float> FertilityAddtion = new Dictionary<int, float>();
        /// <summary>
        /// Only visible cells with positive fertility take a bonus, and the running effect total
        /// per cell is capped at 0.5. Example: existing addv 0.3 and f 0.4 give v = min(0.4, 0.2) =
        /// 0.2. At 0.5 or more nothing is added; with no effect yet, up to 0.5 is added.
        /// </summary>
        public void AddFertilityAddtion(int key,float f) {
            if (IsInDark(key)) {
                return;            
            }           
            if (GetFertility(key)>0) {
                var d = Effect.GetEffectData(key, g_emMapEffectKind.Fertility);
                if (d == null || d.addv < 0.5f) {
                    float v = Mathf.Min(f, 0.5f - (d != null ? d.addv : 0));
                    Effect.AddEffect(key, g_emMapEffectKind.Fertility, v);
                    if (!FertilityAddtion.ContainsKey(key))
                    {
                        FertilityAddtion[key] = v;
                    }
                    else {
                        FertilityAddtion[key] += v;
                    }
                }              
            }

        }
        /// <summary>
        /// Rolling window of recent keys: once a 26th is added the oldest is removed, so at most 25
        /// remain. GetWalkableAround uses a random entry as a reachability reference.
        /// </summary>
        [JsonProperty]
        private List<int> WalkAbleCache = new List<int>();
        public void AddWalkAbleCache(int key)
        {
            if (WalkAbleCache == null) {
                WalkAbleCache = new List<int>();
            }
            WalkAbleCache.Add(key);
            if (WalkAbleCache.Count > 25)
                WalkAbleCache.RemoveAt(0);
        }
        /// <summary>
        /// Prefers a random cached key. Otherwise it picks a random cell of the activity scope,
        /// which throws if that list is also empty.
        /// </summary>
        public int GetRandomWalkAbleKeyinLifeArea()
        {
            if (WalkAbleCache != null && WalkAbleCache.Count>0)
            {   
                return WalkAbleCache[World.RandomRange(0, WalkAbleCache.Count)];   
            }
            var ar = GetActivityScope();
            return ar[World.RandomRange(0, ar.Count)];
        }
        /// <summary>
        /// Trigger is an absolute world time, TolSecond plus delay; once it passes, Step calls
        /// AddJoiner with event id 0 and these values.
        /// </summary>
        public void AddDelayJoiner(string race, int count, int level, float delay, float[] fb = null) {
            DelayJoiners.Add(new AddJoinerData
            {
                Count = count,
                Race = race,
                Level = level,
                Trigger = World.TolSecond + delay,
                FB = fb
            });
        }
        /// <summary>
        /// When triggered, Step spawns Count separate enemy groups, each at a random edge through
        /// AddEnemyAtSide, with Level as the power level and attack wait 0.
        /// </summary>
        public void AddDelayEnemy(string race, int count, int level, float delay, g_emNpcRichLable rich, float atktime)
        {
            DelayJoiners.Add(new AddJoinerData
            {
                Count = count,
                Enemy = true,
                Race = race,
                Level = level,
                Trigger = World.TolSecond + delay,
                AtkTime = atktime,
                Rich = rich
            });
        }
        /// <summary>
        /// Scratch list of candidate cells, reused by CheckPath.
        /// </summary>
        private List<int> arounds=new List<int>();
        /// <summary>
        /// Runs _Init first so the grids exist. It then registers the fog handler and recreates
        /// Effect, Things, the renderer and Spread from SL_Map. Terrain, Ling and Snow come from
        /// JSON and are finished in AfterLoad, which must run after this.
        /// </summary>
        public override void LoadSaveData(SL_Map data)
        {
            _Init();
            GlobleEvent.Instance.RegisterEvent(g_emGlobleEventType.Fog_Open, OnOpenFog);
            Effect = new EffectMapData(Size, Size);
            Things = new ThingsData();
            Things.Init(Size, Size);
            MapRender.Instance.Init(Biomedef, Size);
            Spread = new SpreadMapData();
            Spread.Init(Size, Size);
            Spread.LoadSaveData(data);
            // A null saved value for this dictionary becomes an empty one, so later lookups and
            // adds do not hit null.
            if (GlobleModofier == null) {
                GlobleModofier = new Dictionary<string, int>();
            }
        }
        public List<int> GetAroundKey(int key,int r) {
            return GridMgr.Inst.GetAroundGrid(key, r);
        }
        public bool CheckKeyVaild(int key)
        {
            return GridMgr.Inst.KeyVaild(key);
        }
        /// <summary>
        /// Records the animal's name, home key and the current world time; Step brings it back once
        /// enough time has passed.
        /// </summary>
        public void AddAnimalCall(string name,int key)
        {
            AnimalData.Add(new MapAnimalHideData { name = name, key = key, time = World.TolSecond });
        }
        public int RandomBronGrid()
        {
            return BornSpace[World.RandomRange(0, BornSpace.Count)];
        }
        public void AddBeauty(int key, float value)
        {
            // A zero value returns early, before the effect layer is touched.
            if (value == 0)
                return;
            Effect.AddEffectBase(key, g_emMapEffectKind.Beauty, value);
        }
        public float GetBaseBeauty(int key)
        {
            return Effect.GetEffectBase(key, g_emMapEffectKind.Beauty);
        }
        /// <summary>
        /// The life area is used only once it has at least as many cells as BornSpace. Example:
        /// BornSpace has 100 cells and the life area 60, so BornSpace is returned.
        /// </summary>
        public List<int> GetActivityScope() {
            if (LifeArea != null && LifeArea.m_lisGrids!=null && LifeArea.m_lisGrids.Count >= BornSpace.Count)
            {
                return LifeArea.m_lisGrids;  
            }
            return BornSpace;
        }     
        /// <summary>
        /// Uses the same size threshold as GetActivityScope, but tests membership through
        /// m_mapLifeAreaCount, so that dictionary and LifeArea have to stay in step via AddLifeArea
        /// and RemoveLifeArea.
        /// </summary>
        public bool IsInActivityScope(int key) {
            if (LifeArea != null && LifeArea.m_lisGrids != null && LifeArea.m_lisGrids.Count >= BornSpace.Count)
            {
                return m_mapLifeAreaCount.ContainsKey(key);
            }
            return BornSpace.Contains(key);
        }
        #region 地图的大范围计算数据（这个来源于地形、水位、植物建筑、天气、星象、季节）
        #region 
        /// <summary>
        /// 基础计算，初始化数据，生成/加载后几乎 会被使用到， 仅初始化
        /// </summary>
        private void _Init()
        {
            // Allocates both walkability arrays, both touch caches and both A* grids for Size*Size
            // cells. Every plain grid cell gets one unit of cost 1 and starts walkable. Also
            // registers the SpreadChange handler that Destroy removes.
            m_arrWalkableFog = new bool[Size * Size];
            m_arrWalkable = new bool[Size * Size];
            pathTouchFog = new MapTouchCache(Size,true);
            pathTouch = new MapTouchCache(Size,false);
            Astar = new AStarUtils(Size, Size);

            for (int x = 0; x < Size; x++)
            {
                for (int y = 0; y < Size; y++)
                {
                    AStarUnit a = new AStarUnit();
                    a.SetCost(1);
                    Astar.GetNode(x, y).AddUnit(a);
                    // The arrays are indexed by GridMgr keys, so P2Key for 0 to Size-1 in each
                    // axis must yield keys below Size*Size.
                    m_arrWalkable[GridMgr.Inst.P2Key(x, y)] = true;
                }
            }
            FogAstar = new AStarUtils(Size, Size);
            for (int x = 0; x < Size; x++)
            {
                for (int y = 0; y < Size; y++)
                {
                    AStarUnit a = new AStarUnit();
                    // With fog on, each fog-grid cell starts at cost 1001 and unwalkable in
                    // m_arrWalkableFog; OpenFogPathNode later takes off the 1000 once per cell.
                    if (GameMain.Instance.NoFog)
                    {
                        a.SetCost(1);
                        FogAstar.GetNode(x, y).AddUnit(a);
                        m_arrWalkableFog[GridMgr.Inst.P2Key(x, y)] = true;
                    }
                    else
                    {
                        a.SetCost(1001);
                        FogAstar.GetNode(x, y).AddUnit(a);
                        m_arrWalkableFog[GridMgr.Inst.P2Key(x, y)] = false;

                    }
                }
            }
            EventMgr.Instance.RegisterEvent(g_emEvent.SpreadChange, OnSpreadChange);
        }

        #endregion

        /// <summary>
        /// TryGetValue leaves v at 0 when the property was never set.
        /// </summary>
        public float GetWorldProperty(g_emMapProperty name)
        {
            float v = 0;
            MapProperty.TryGetValue((int)name, out v);
            return v;
        }
        public void SetWorldProperty(g_emMapProperty name, float v)
        {
            MapProperty[(int)name] = v;
        }
        public void AddWorldProperty(g_emMapProperty name, float v)
        {
            if (MapProperty.ContainsKey((int)name))
            {
                MapProperty[(int)name] += v;
            }
            else
            {
                MapProperty[(int)name] = v;
            }
        }
        public bool KeyVaild(int key)
        {
            return GridMgr.Inst.KeyVaild(key);
        }
        /// <summary>
        /// The first payload entry is the revealed cell key, which is forwarded to OpenFogPathNode.
        /// </summary>
        private void OnOpenFog(object[] objs) {
            int key=(int)objs[0];
            int id=(int)objs[1];
            OpenFogPathNode(key);
        }
        /// <summary>
        /// New-map setup: creates every layer, including Terrain, Ling and Snow, which a load gets
        /// from JSON instead. Biomedef is assigned before MapRender.Init, which reads it.
        /// </summary>
        public void Init(BiomeDef biomedef)
        {
            GlobleEvent.Instance.RegisterEvent(g_emGlobleEventType.Fog_Open, OnOpenFog);
            Biomedef = biomedef;
            Effect = new EffectMapData(Size, Size);
            Terrain = new TerrainData();
            Terrain.Init(Size, Size);
            Things = new ThingsData();
            Things.Init(Size, Size);
            Ling = new LingMapData();
            Ling.Init(Size, Size);
            Snow = new SnowData();
            Snow.Init(Size, Size);
            Spread = new SpreadMapData();
            Spread.Init(Size, Size);
            MapRender.Instance.Init(Biomedef, Size);
            
        } 
        /// <summary>
        /// The payload is kind, key and value. Fire with a positive value inside the activity scope
        /// queues an OutFire command, and a value above 1 also posts message 34.
        /// </summary>
        private void OnSpreadChange(Thing t, object[] objs)
        {
            g_emSpreadKind k = (g_emSpreadKind)objs[0];
            int key = (int)objs[1];
            int v = (int)objs[2];           
            if (k == g_emSpreadKind.Fire && v > 0 && IsInActivityScope(key))
            {
              
                CommandMgr.Instance.AddSingleCMD("OutFire", key);
                if (v > 1)
                {
                    MsgMgr.Instance.AddMsg(34, null, null, key, true);
                }
            }
        }
        /// <summary>
        /// Per-cell count of how many callers have added the cell to the life area; not saved, so
        /// it is rebuilt through AddLifeArea.
        /// </summary>
        private Dictionary<int, int> m_mapLifeAreaCount = new Dictionary<int, int>();
        /// <summary>
        /// The first add sets the count to 1 and, for a room outside loading, lights the fog at
        /// that cell. Later adds only raise the count. LifeArea is created from the first key, and
        /// AddGrid runs on every later call, repeats included.
        /// </summary>
        public void AddLifeArea(int key, bool room = false)
        {
            if (!m_mapLifeAreaCount.ContainsKey(key))
            {
                m_mapLifeAreaCount[key] = 1;
                if (room && !WorldMgr.Instance.IsLoading)
                {
                    int x, y;                    
                    GridMgr.Inst.Key2P(key, out x, out y);
                    MapRender.Instance.Fog.Lightfog(x, y);
                }
            }
            else
            {
                m_mapLifeAreaCount[key]++;
            }
            if (LifeArea == null)
            {
                LifeArea = AreaMgr.Instance.CreateArea("Life", key, this);
            }else
                LifeArea.AddGrid(key);            
        }
        /// <summary>
        /// The key must have been added before, or the dictionary indexer throws. The cell leaves
        /// LifeArea, and room fog is unlit, only when its count reaches 0.
        /// </summary>
        public void RemoveLifeArea(int key, bool room = false)
        {
            m_mapLifeAreaCount[key]--;
            if(m_mapLifeAreaCount[key] == 0)
            {
                LifeArea.RemoveGrid(key);
                m_mapLifeAreaCount.Remove(key);
                if (room)
                {
                    int x, y;
                    GridMgr.Inst.Key2P(key, out x, out y);
                    MapRender.Instance.Fog.UnLightfog( x, y);
                }
            }  
        }

        public void AfterInit()
        {
            

        }

        /// <summary>
        /// Accepts a valid cell whose fog-grid cost is at most 101. A revealed cell at cost 1 plus
        /// 100 passes; an unrevealed cell at 1001 does not. With fog off, the plain grid is read.
        /// </summary>
        public bool CheckDropWater(int key) {
            if (!GridMgr.Inst.KeyVaild(key))
                return false;
            return GetNodeWalkCost(key, true) <= 101;
        }
        /// <summary>
        /// Post-load step. Finishes Snow, Terrain, Ling and Spread, then re-applies the saved
        /// fertility bonuses into the new effect layer.
        /// </summary>
        public void AfterLoad()
        {
            Snow.LoadInit(Size, Size);
            Terrain.AfterLoad();
            Ling.AfterLoad();
            Spread.AfterLoad();
            if (FertilityAddtion!=null) {
                foreach (var p in FertilityAddtion) {
                    Effect.AddEffect(p.Key, g_emMapEffectKind.Fertility,p.Value);
                }            
            }
            // With fog off, each fog-grid node gets another cost-1 unit and is marked walkable.
            if (GameMain.Instance.NoFog)
            {
                for (int x = 0; x < Size; x++)
                {
                    for (int y = 0; y < Size; y++)
                    {
                        AStarUnit a = new AStarUnit();
                        a.SetCost(1);
                        FogAstar.GetNode(x, y).AddUnit(a);
                        m_arrWalkableFog[GridMgr.Inst.P2Key(x, y)] = true;
                    }
                }
            }
            // Cleared so no fog reachability cached before this point is reused.
            pathTouchFog.Clear();
        }

        /// <summary>
        /// 逐帧计算数据
        /// </summary>
        public void Step(float dt)
        {
            // Touch caches advance first. Ling updates are then spread over frames in slices:
            // count = ceil(GridCount / 16 / 30); for 40000 cells that is 83.3, rounded up to 84.
            if(pathTouch!=null)
                pathTouch.Step(dt);
            if (pathTouchFog!= null)
                pathTouchFog.Step(dt);

            int count = Mathf.CeilToInt(GridMgr.Inst.GridCount / 16f / 30);
            Ling.UpdateLQ( dt, count);
            Snow.Step(dt);
            Spread.Step(dt);
            // Each frame has a 0.001 chance, outside winter, to bring back the most recent hidden
            // animal, and only after more than 24*350 seconds of world time since it was recorded.
            if (AnimalData.Count > 0 && World.RandomRate(0.001f) && World.Weather.GetSeason()!= g_emSeason.Winter)
            {
                MapAnimalHideData animalhide = AnimalData[AnimalData.Count - 1];
                if (World.Instance.TolSecond - animalhide.time > 24 * 350) {
                    int bkey = GetRandomSideKey((g_emThingDir)World.RandomRange(1, 5));
                    // Scans up to radius 5 around a random edge key; the first cell with a non-fog
                    // path to the animal's home gets the enemy NPC, the entry is popped, and
                    // returning false ends the scan. With no such cell, the entry stays for a
                    // later try.
                    GridMgr.Inst.DoAroundKey(bkey, 5, (int index, int key) => {
                        if (CheckPath(key, animalhide.key, g_emPathEndMode.OnPos, false, false)>0)
                        {
                            Npc npc = ThingMgr.Instance.AddNpc(animalhide.name, key, this, Fight.g_emFightCamp.Enemy);
                            npc.BornGrid = animalhide.key;
                            AnimalData.RemoveAt(AnimalData.Count - 1);
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    });
                }
            }
            // Each entry whose trigger time has passed fires once. Friendly entries raise game
            // event 10005 and call AddJoiner; enemy entries raise 10017 and spawn Count groups at
            // random edges.
            foreach (var j in DelayJoiners)
            {
                if (World.TolSecond >= j.Trigger)
                {
                    if (!j.Enemy)
                    {

                        GameEventMgr.Instance.TriggerEvent(10005);
                        AddJoiner(j.Race, j.Count, j.Level, 0, j.FB);
                    }
                    else
                    {
                        GameEventMgr.Instance.TriggerEvent(10017);
                        for (int i = 0; i < j.Count; i++) {
                            AddEnemyAtSide(j.Race, (g_emThingDir)World.RandomRange(1, 5), j.Level,j.Rich,0,j.AtkTime);
                        }
                    }
                    lisremove.Add(j);
                }
            }
            foreach (var j in lisremove)
                DelayJoiners.Remove(j);
            lisremove.Clear();


        }
        /// <summary>
        /// 一次性逻辑数据
        /// </summary>
        public void Draw()
        {
            // Sets the fog renderer's size, resolution and offset before Reinitialize. The offset
            // Size/2 - 0.5 (49.5 for Size 100) is applied to both axes. The renderer is then timed
            // by world seconds and disabled, terrain is drawn, and every born cell is unfogged.
            int x, y;
            MapRender.Instance.Fog.bSendMessage = true;
            MapRender.Instance.Fog.mapSize = Size;
            MapRender.Instance.Fog.mapResolution = new FoW.Vector2i (Size,Size);
            MapRender.Instance.Fog.mapOffset = new Vector2(Size*0.5f-0.5f, Size * 0.5f - 0.5f);
            MapRender.Instance.Fog.Reinitialize();
            MapRender.Instance.Fog.FuncGetTime =()=> { return World.TolSecond; };
            MapRender.Instance.Fog.FreezeTime = 1800;
            MapRender.Instance.Fog.enabled = false;
            MapRender.Instance.DrawTerrain(this, Terrain);
            foreach (int key in BornSpace)
            {
                GridMgr.Inst.Key2P(key, out x, out y);
               MapRender.Instance.Fog.Unfog(x, y);

             
            }
        }
        public void ClearDraw()
        {
        }
        /// <summary>
        /// 特别的渲染数据，比如单个更新，一般不用
        /// </summary>
        public void Render(float dt)
        {

        }

        /// <summary>
        /// Unregisters the Fog_Open handler from Init or LoadSaveData and the SpreadChange handler
        /// from _Init.
        /// </summary>
        public void Destroy()
        {
            Snow.Destroy();
            GlobleEvent.Instance.RemoveEvent(g_emGlobleEventType.Fog_Open,OnOpenFog);
            EventMgr.Instance.RemoveEvent(g_emEvent.SpreadChange, OnSpreadChange);

        }
        #endregion
        public int GetFreeKey(int key, int r, bool noself = false)
        {
            return Things.GetFreeGird(key, r, noself);
        }

        #region 寻路
        /// <summary>
        /// 打开战争迷雾的某一个点的路径
        /// </summary>
        public void OpenFogPathNode(int key)
        {
            // Invalid keys are ignored. The node's UserData marks a cell as already opened, so the
            // 1000 is taken off only once per cell and repeated reveal events do nothing. Example:
            // cost 1001 becomes 1, or 1101 with a wall becomes 101. Exceptions are logged with the
            // key.
            if (!GridMgr.Inst.KeyVaild(key))
                return;
            try
            { 
                var node = FogAstar.GetNode(key);
                if (node.UserData)
                    return;
                node.UserData=true;
                var unit = node.GetUnit(0);
                var oldw = node.walkable;
                unit.SetCost(unit.Cost - 1000);
                node.AddUnit(unit);
                m_arrWalkableFog[key] = node.walkable;
                // Only a walkability change can make cached fog reachability wrong, so the cache
                // is cleared only then.
                if (node.walkable != oldw)
                {
                    pathTouchFog.Clear();
                }
            }
            catch (Exception e)
            {
                KLog.Err(key + "\n" + e.ToString());
            }
        }

        /// <summary>
        /// Reads the first unit's cost from the fog grid only when isfog is set and fog is on;
        /// otherwise from the plain grid.
        /// </summary>
        public int GetNodeWalkCost(int key, bool isfog = false)
        {
            if (!isfog || GameMain.Instance.NoFog)
            {
                var unit = Astar.GetNode(key).GetUnit(0);
                return unit.Cost;
            }
            else
            {
                var unit = FogAstar.GetNode(key).GetUnit(0);
                return unit.Cost;

            }
        }
        /// <summary>
        /// 地图数据准备，有以下情况需要重写计算
        /// 添加/删除/修改建筑
        /// 建造房间
        /// 烧毁/加固建筑
        /// 完成/损坏 月阵
        /// 打开战争迷雾
        /// </summary>
        public void AddNodeWalkCost(int key, int value)
        {

            // The same delta goes to both grids, so on unrevealed cells the fog grid stays exactly
            // 1000 above the plain one; a negative value takes cost back off. Each grid's touch
            // cache is cleared only if that grid's walkability flipped.
            var node = Astar.GetNode(key);
            var oldw = node.walkable;
            var unit = node.GetUnit(0);
            unit.SetCost(unit.Cost + value);
            node.AddUnit(unit);
            m_arrWalkable[key] = node.walkable;
            if (node.walkable != oldw && pathTouch!=null)
            {
                pathTouch.Clear();
                
            }
            // The PathObs tile shows value 8 at cost 30 or more and 0 below. Example: cost 1 plus
            // 50 gives 51 and shows the tile; a later -50 returns to 1 and clears it.
            if (unit.Cost >= 30)
            {

                MapRender.Instance.SetTileData(g_emTileMapType.PathObs, key, 0, 8);
            }
            else
            {
                MapRender.Instance.SetTileData(g_emTileMapType.PathObs, key, 0, 0);
            }

            var nodef = FogAstar.GetNode(key);
            var oldwf = nodef.walkable;
            var unitf = nodef.GetUnit(0);
            unitf.SetCost(unitf.Cost + value);
            nodef.AddUnit(unitf);
            m_arrWalkableFog[key] = nodef.walkable;
            if (nodef.walkable != oldwf&& pathTouchFog!=null)
            {
                pathTouchFog.Clear();

            }

        }
        /// <summary>
        /// 外部调用
        /// </summary>
        public List<int> PathFind(Npc npc, int tkey, bool justtouch = false, bool fogpath = false, Func<int , int, bool> StopFun = null, bool floyd = false)
        {

            // Paths from the NPC's current key; the NPC's FLAG_FREEPATH flag selects the plain
            // FindGridPath search.
            return PathFind(npc.Key, tkey, justtouch, fogpath, StopFun, floyd, npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FREEPATH));
        }

        /// <summary>
        /// 内部寻路
        /// </summary>
        /// <param name="okey">开始节点</param>
        /// <param name="tkey">结束节点</param>
        /// <param name="justtouch">是否碰触即可</param>
        public List<int> PathFind(int okey, int tkey, bool justtouch = false, bool fogpath = false, Func<int, int, bool> StopFun = null,bool floyd = false,bool free=false)
        {
            // With fog disabled, fog paths always fall back to the plain grid.
            if (GameMain.Instance.NoFog)
            {
                fogpath = false;
            }
            // A justtouch query is answered from the matching touch cache alone, returning the
            // shared pathtouhrs list as a non-null 'reachable' answer or null. It reaches A* only
            // when that cache is null.
            if (justtouch)
            {
                if (fogpath && pathTouchFog != null)
                {
                    if (pathTouchFog.CheckPathable(okey, tkey))
                    {
                        return pathtouhrs;
                    }
                    return null;
                }
                if (!fogpath && pathTouch != null)
                {
                    if (pathTouch.CheckPathable(okey, tkey))
                    {
                        return pathtouhrs;
                    }
                    return null;
                }
            }
            AStarUtils astar = Astar;
            if (fogpath)
                astar = FogAstar;
            AStarNode startNode = astar.GetNode(okey);
            AStarNode endNode = astar.GetNode(tkey);
            // Both end nodes must exist and be walkable; otherwise null comes back without any
            // search.
            if (startNode == null || endNode==null || !startNode.walkable || !endNode.walkable)
            {
                return null;
            }
            List<int> ls = null;
            // The normal route uses FindGridPathEx and, when floyd is set and the world is not
            // loading, smooths the result with FloydFix. free or justtouch take FindGridPath
            // instead.
            if (!free && !justtouch)
            {
                ls = astar.FindGridPathEx(startNode, endNode, justtouch, StopFun);
                if (!justtouch && floyd && !WorldMgr.Instance.IsLoading)
                {
                    ls = FloydFix.Floyd(ls, astar);
                }
            }
            else {
                ls = astar.FindGridPath(startNode, endNode, justtouch, StopFun);
            }
            


            return ls;
        }
        /// <summary>
        /// Counts links in the plain grid only; CheckPath treats a target node with no links as
        /// unreachable.
        /// </summary>
        public int CheckKeyLinkCount(int key) {
            var thATAnode = Astar.GetNode(key);
            return thATAnode.links.Count;
        }


        /// <summary>
        /// NPCs go through the Npc overload so that flying and in-building cases apply; every other
        /// thing paths from its own key.
        /// </summary>
        public int CheckPath(Thing t,int tkey, g_emPathEndMode mode = g_emPathEndMode.OnPos, bool nearest = true, bool fogpath = true) {
            if (t.ThingType== g_emThingType.Npc)
                return CheckPath(t as Npc, tkey, mode, nearest, fogpath);
            else
                return CheckPath(t.Key, tkey, mode, nearest, fogpath);
        }
        public int CheckPath(Npc npc, int tkey, g_emPathEndMode mode = g_emPathEndMode.OnPos, bool nearest = true, bool fogpath = true)
        {
            if (GameMain.Instance.NoFog)
            {
                fogpath = false;
            }
            // A flying NPC outside a room skips path search entirely: the target is returned if it
            // is walkable, and 0 otherwise.
            if (npc.CanFly && npc.AtRoom == null)
                return CheckGridWalkAble(tkey, fogpath) ? tkey:0;
            // An NPC inside a building paths from its LastWalkable key rather than its current
            // key.
            if (npc.InBuilding != null)
            {
                return CheckPath(npc.LastWalkable, tkey, mode, nearest, fogpath);
            }
            return CheckPath(npc.Key, tkey, mode, nearest, fogpath);
        }
        /// <summary>
        /// Returns the key to head for, or 0 for no result. Invalid keys give 0, and equal keys
        /// return okey at once. OnPos and Immediately need the target itself to be walkable, linked
        /// and reachable per the touch cache. Other modes not listed here also give 0.
        /// </summary>
        public int CheckPath(int okey, int tkey, g_emPathEndMode mode = g_emPathEndMode.OnPos, bool nearest = true, bool fogpath = true)
        {
            if (GameMain.Instance.NoFog)
            {
                fogpath = false;
            }
            if (!KeyVaild(tkey) || !KeyVaild(okey))
            {
                return 0;
            }
            if (okey == tkey)
                return okey;
            arounds.Clear();
            AStarUtils astar = Astar;
            if (fogpath)
                astar = FogAstar;
            if (mode == g_emPathEndMode.OnPos || mode == g_emPathEndMode.Immediately)
            {
                var  endnode = astar.GetNode(tkey);
                if (endnode == null || endnode.links.Count == 0 || (!endnode.walkable))
                {
                    return 0;
                }
                var ls = PathFind(okey, tkey, true, fogpath);
                if (ls != null)
                    return tkey;
            }
            else if (mode == g_emPathEndMode.Touch || mode == g_emPathEndMode.TouchOnly || mode == g_emPathEndMode.AroundTouchOnly)
            {
                float mindis = float.MaxValue;
                int rs = 0;
                if (mode != g_emPathEndMode.AroundTouchOnly)
                {
                    arounds.AddRange(GridMgr.Inst.GetFourWay(tkey));
                    if (mode == g_emPathEndMode.Touch)
                        arounds.Add(tkey);
                    for (int i = 0; i < arounds.Count; i++)
                    {
                        if (mode == g_emPathEndMode.TouchOnly && arounds[i] == tkey)
                        {
                            continue;
                        }
                        var ls = PathFind(okey, arounds[i], true, fogpath);
                        if (ls != null)
                        {
                            // Without nearest, the first reachable candidate wins, as does a
                            // candidate that is the start cell itself.
                            if (!nearest || arounds[i] == okey)
                            {
                                return arounds[i];
                            }
                            // Score = (squared distance + walk cost) * (int MoveLock + 1).
                            // Example: distance 4, cost 1, lock 0 gives 5; distance 1, cost 1,
                            // lock 2 gives 6; so the first wins.
                            int dis = GridMgr.Inst.sqrDistance(okey, arounds[i]);
                            dis += GetNodeWalkCost(arounds[i]);
                            dis *= (int)Effect.GetEffect(arounds[i], g_emMapEffectKind.MoveLock)+1;
                            if (dis < mindis)
                            {
                                rs = arounds[i];
                                mindis = dis;
                            }
                        }
                    }
                }
                // The side-neighbour pass runs only if the earlier pass found nothing or was
                // skipped; arounds now points at the list GridMgr returned.
                if (rs == 0) {
                    arounds = GridMgr.Inst.GetSideNeighbor(tkey);
                    for (int i = 0; i < arounds.Count; i++)
                    {
                        if ((mode == g_emPathEndMode.TouchOnly || mode == g_emPathEndMode.AroundTouchOnly) && arounds[i] == tkey)
                        {
                            continue;
                        }
                        var ls = PathFind(okey, arounds[i], true, fogpath);
                        if (ls != null)
                        {
                            if (!nearest || arounds[i] == okey)
                            {
                                return arounds[i];
                            }
                            int dis = GridMgr.Inst.sqrDistance(okey, arounds[i]);
                            dis += GetNodeWalkCost(arounds[i]);
                            dis *= (int)Effect.GetEffect(arounds[i], g_emMapEffectKind.MoveLock) + 1;
                            if (dis < mindis)
                            {
                                rs = arounds[i];
                                mindis = dis;
                            }
                        }
                    }
                }
                // As a last resort for the two touch-only modes, the target itself is returned
                // when it is reachable.
                if (rs == 0 && (mode == g_emPathEndMode.TouchOnly || mode == g_emPathEndMode.AroundTouchOnly) && PathFind(okey, tkey, true, fogpath) != null)
                {
                    rs = tkey;//都找不见
                }
                return rs;
            }
            return 0;
        }
        /// <summary>
        /// 检查点是否能行走
        /// </summary>
        public bool CheckGridWalkAble(int key, bool fogpath = false)
        {
            // A key with no node in the chosen grid counts as not walkable.
            if (GameMain.Instance.NoFog)
            {
                fogpath = false;
            }
            AStarUtils astar = Astar;
            if (fogpath)
                astar = FogAstar;
            AStarNode startNode = astar.GetNode(key);
            if (startNode == null)
                return false;
            return startNode.walkable;
        }
        /// <summary>
        /// Reads the cached array directly with no validity check, so the key must lie between 0
        /// and Size*Size-1.
        /// </summary>
        public bool CheckDatakeyWalkAbleFog(int key)
        {
            return m_arrWalkableFog[key];
        }      
        public bool CheckDatakeyWalkAble(int key)
        {
            return m_arrWalkable[key];
        }
        /// <summary>
        /// Scans radius 5 around tkey, skipping tkey itself, invalid cells and cells unwalkable in
        /// the plain grid; each candidate needs an OnPos path from okey in the grid chosen by
        /// fogfind. A reachable cell with zero MoveLock is returned at once, even if not nearest.
        /// Otherwise the lowest CheckPath-style score wins, or 0 if none is found.
        /// </summary>
        public int GetWalkAbleTouchGrid(int okey,int tkey,bool fogfind=true) {
            float mindis = float.MaxValue;
            int rs = 0;
            GridMgr.Inst.DoAroundKey(tkey, 5, (int index, int key) =>
            {
                if (key == tkey || !GridMgr.Inst.KeyVaild(key) || !CheckGridWalkAble(key)) 
                    return true;
                var r = CheckPath(okey, key, g_emPathEndMode.OnPos, false, fogfind);
                if (r <= 0)
                    return true;
                int dis = 0 ;
                dis = GridMgr.Inst.sqrDistance(okey, key);
                dis += GetNodeWalkCost(key);
                float v= Effect.GetEffect(key, g_emMapEffectKind.MoveLock);
                if (v == 0) {
                    rs = key;
                    return false;
                }
                dis *= (int)v+1;
                if (dis < mindis)
                {
                    rs = key;
                    mindis = dis;
                }
                return true;
            });
            return rs;                 
        }
        /// <summary>
        /// Returns okey itself when allowed and walkable. Otherwise it scans around okey skipping
        /// the first begin indices: begin = (2*br+1)^2 - 1, so br = 1 gives 8. A nonzero r is
        /// widened by br, so r 3 with br 1 scans radius 4.
        /// </summary>
        public int GetWalkableAround(int okey,int r=3, bool noself=false, int br=0, Func<int,bool> Con=null)
        {
            if (!noself && CheckGridWalkAble(okey))
            {
                return okey;
            }
            int begin = (2 * br + 1) * (2 * br + 1) - 1;
            if(r!=0) r += br;
            int rs = 0;
            GridMgr.Inst.DoAroundKey(okey, r, (int i, int node) => {
                if (i < begin)
                    return true;
                if (noself && node == okey)
                    return true;
                if (Con != null && !Con(node))
                {
                    return true;
                }
                if (CheckGridWalkAble(node))
                {
                    // A walkable candidate must also reach a random cached walkable key over the
                    // plain grid, unless the cache is empty; the first one that does is returned,
                    // and 0 if none.
                    if (WalkAbleCache == null || WalkAbleCache.Count == 0 ||   CheckPath(node, WalkAbleCache[World.RandomRange(0, WalkAbleCache.Count)], g_emPathEndMode.OnPos, false, false) > 0)
                    {
                        rs = node;
                        return false;
                    } 

                }
                return true;
            });
            return rs;
        }
        #endregion
        #region 温度
        /// <summary>
        /// If the base temperature is positive, the map modifier can lower it only to 0. Example:
        /// base 5 and modifier -8 give 0, while base -2 and -3 give -5.
        /// </summary>
        public float GetGlobleTemperature()
        {
            float v = World.Weather.GetBaseTemperature();
            bool plus = v > 0;
            v += GetWorldProperty(g_emMapProperty.TempAddV);
            if (plus)
            {
                v = Mathf.Max(0, v);
            }
            return v;
        }
        /// <summary>
        /// A room cell returns the room's temperature. Otherwise the effect value is read over the
        /// weather base, water cells are adjusted by hour, the map modifier is added with the same
        /// clamp as the global reading, and the result is floored at -273.
        /// </summary>
        public float GetTemperature(int key)
        {
                        
            var at = AreaMgr.Instance.CheckArea(key, "Room") as AreaRoom;
            if (at != null)
            {
                return at.Temperature;
            }
            float v = Effect.GetEffect(key, g_emMapEffectKind.Tempture, World.Weather.GetBaseTemperature());
            if (Terrain.GetTerrain(key).IsWater)
            {
                // Water warms by 1.5 for DayHour above 14 and below 23 and cools by 1.5 above 5 up
                // to 14, with a positive value stopping at 0. Example: hour 10 and 1.0 give 0.
                // Other hours are unchanged.
                if (World.DayHour > 14 && World.DayHour < 23)
                {
                    v += 1.5f;                   
                }
                else if (World.DayHour < 23 && World.DayHour > 5)
                {
                    if (v > 0) {
                        v = Mathf.Max(0, v - 1.5f);
                    } else
                        v -= 1.5f;
                }
            }
            bool plus = v > 0;
            v += GetWorldProperty(g_emMapProperty.TempAddV);
            if (plus)
            {
                v = Mathf.Max(0, v);
            }
            return Mathf.Max(-273f, v);
        }
        #endregion
        /// <summary>
        /// Returns 0 when no hot point is registered.
        /// </summary>
        public int GetRandomHotPoint() {
            if (HotFreePoints.Count == 0) {
                return 0;
            }
            return HotFreePoints[World.RandomRange(0, HotFreePoints.Count)];
        }
        public bool IsHotPoint(int key) {
            return HotFreePoints.Contains(key);
        }
        public void AddHotFreePoint(int key)
        {
            HotFreePoints.Add(key);
        }
        public void RemoveHotFreePoint(int key)
        {
            HotFreePoints.RemoveAll(v => { return v == key;});
        }
        public List<Npc> CallEnemies(string race, int powerlevel, g_emNpcRichLable lable, bool makerelation = true,int pp=0)
        {
            // The power level is clamped into the table range. From the row, [0] and [1] bound the
            // random power budget, unless pp overrides it; [2] is the top level, and the lowest
            // level spawned is that minus 2, but not below 0.
            powerlevel = Mathf.Clamp(powerlevel, 0, GameDefine.mapPowerLevel2Data.Count-1);
            int[] param = GameDefine.mapPowerLevel2Data[powerlevel];
            int power = World.RandomRange(param[0], param[1]);
            if (pp > 0) {
                power = pp;
            }
            int minlevel = Mathf.Max(0, param[2] - 2);
            List<Npc> list = new List<Npc>();
            // Up to a random count from 1 to param[3] of the NPCs with level 1 or more are
            // flagged: they get a glevel drawn with param[4] as the bound, param[5]/100 passed to
            // CallNpc, and the ling boost below.
            int challend = param[3];
            if (challend > 0) {
                challend = World.RandomRange(1, challend + 1);            
            }          
            // Each pass picks the highest level whose power cost fits the remaining budget, has a
            // 30% chance to redraw between minlevel and that level, and subtracts the cost.
            // Example: if costs were 60, 40 and 25 for levels 5, 4 and 3 with budget 100, the
            // first pick is level 5, leaving 40.
            while (power >= GameDefine.GetNpcGongPower(minlevel)) {
                int level = param[2];
                for (; GameDefine.GetNpcGongPower(level) > power;) {
                    level -= 1;
                }
                if (level > 0 && World.RandomRate(0.3f)) {
                    level = World.RandomRange(minlevel, level + 1);                
                }
                power -= GameDefine.GetNpcGongPower(level);
                int glevel=0;
                bool ch = false;
                if (challend > 0 && level >= 1)
                {
                    challend--;
                    if (param[4] > 0)
                        glevel = World.RandomRange(1, param[4]);
                    ch = true;
                }
                Npc npc= ThingMgr.Instance.CallNpc(race, lable, level,glevel, ch? param[5]/100f:0);
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("BecomeDisciple");
                // Adds a random age of up to two-thirds of the remaining lifespan minus one, in
                // integer math: 31 years left gives 30/3*2 = 20.
                if (npc.MaxAge - npc.Age-1>0)
                {
                    npc.PropertyMgr.AddAge(World.RandomRange(0, (npc.MaxAge - npc.Age-1)/3*2));
                }              
                // Flagged NPCs have their ling cap raised by Age times param[6], their ling
                // emptied, then refilled to 75-100% of MaxLing scaled by 1 plus the current
                // ThunderAddion.
                if (level > 0 && param[6] > 0 && ch)
                {                  
                    npc.PropertyMgr.ModifierProperty("NpcLingMaxValue", 0,0, npc.Age * param[6]);
                    npc.AddLing(-npc.LingV);
                    npc.AddLing(npc.MaxLing * World.RandomRange(0.75f, 1f) * (1+ GameEventMgr.Instance.GetCurDriver().ThunderAddion));
                }
                list.Add(npc);
            }
            // For races of the Wisdom type, relations are built across the whole group, once for
            // each index.
            if (makerelation && NpcMgr.Instance.GetRaceDef(race).RaceType == g_emNpcRaceType.Wisdom)
            {
                Npc[] npcs = list.ToArray();
                for (int i = 0; i < npcs.Length; i++)
                {
                    NpcRandomMechine.MakeRelation(i, npcs);
                }
            }
            return list;

        }
        /// <summary>
        /// Picks a point on one edge whose offset along that edge lies between 30% and 60% of
        /// GridMgr's size; for size 100, roughly 30 to 60. A zero direction is replaced by a random
        /// one, and a value outside the four cases leaves key 0.
        /// </summary>
        public int GetRandomSideKey(g_emThingDir dir)
        {
            int key = 0;
            int r = World.RandomRange((int)(GridMgr.Inst.Size * 0.3f), (int)(GridMgr.Inst.Size * 0.6f));
            if (dir == 0)
                dir = (g_emThingDir)World.RandomRange(1, 5);
        
            switch (dir)
            {
                case g_emThingDir.Left:
                    key = GridMgr.Inst.P2Key(0, r);
                    break;
                case g_emThingDir.Right:
                    key = GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, r);
                    break;
                case g_emThingDir.Down:
                    key = GridMgr.Inst.P2Key(r, 0);
                    break;
                case g_emThingDir.Up:
                    key = GridMgr.Inst.P2Key(r, GridMgr.Inst.Size - 1);
                    break;
            }
            return key;
        }
        /// <summary>
        /// Returns without spawning when there is no active player NPC. Each walker is rarely
        /// (0.001) built from reincarnation data and otherwise random. helptype 11 raises the
        /// lowest rich label drawn to 4. The walker is placed within 5 cells of a random edge
        /// point.
        /// </summary>
        public void AddWalker(string race, int count, string bnt, int helptype = 1, int eventid = 0, string addparam = null,int glevel=0)
        {
            List<Npc> npcs = Things.GetPlayerActiveNpcs();
            if (npcs==null || npcs.Count == 0)
            {
                return ;
            }
            int childkey = npcs[0].Key;
            for (int i = 0; i < count; i++)
            {
                Npc npc = null;
                if (World.RandomRate(0.001f)) {
                    var d=NpcMgr.Instance.RandomReincarnateData();
                    if (d != null)
                    {
                        npc = NpcRandomMechine.RandomNpc(race, d.Sex,0, default, d.LastName,d.FristName, true);
                    }
                }
                if (npc==null)
                     npc = NpcRandomMechine.RandomNpc(race);
         
                int bkey = GetRandomSideKey((g_emThingDir)World.RandomRange(1, 5));
                ThingMgr.Instance.EquptNpc(npc, glevel, (g_emNpcRichLable)World.RandomRange(helptype == 11 ? 4 : 0, 5));
                npc.ChangeRank(g_emNpcRank.Joiner, true, false,true);
                int key = GetWalkableAround(bkey, 5);
                if (key > 0)
                {
                    NpcMgr.Instance.AddNpc(npc, key, this, Fight.g_emFightCamp.Friend);
                }

                // Walkers start in a waiting-for-help job carrying helptype, bnt and eventid, with
                // food, water and rest already lowered by random amounts.
                npc.AddSpecialFlag(g_emNpcSpecailFlag.WaitHelping,1);
                npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobWaitHelp", null, helptype, bnt, eventid));
                npc.Needs.AddNeedValue(g_emNeedType.Food, World.RandomRange(-40, 0));
                npc.Needs.AddNeedValue(g_emNeedType.Water, World.RandomRange(-20, 0));
                npc.Needs.AddNeedValue(g_emNeedType.Rest, World.RandomRange(-50, 0));
                // The RandomDamage option applies one to three hits using the attack damage of a
                // randomly chosen weapon definition.
                if (addparam == "RandomDamage")
                {
                    var randomname = ThingMgr.Instance.RandomItemDefname(g_emItemLable.Weapon, 0, 12);
                    var def = ThingMgr.Instance.GetDef(g_emThingType.Item, randomname);
                    if (def != null)
                    {
                        int rcount = World.RandomRange(1, 4);
                        for (int j = 0; j < rcount; j++)
                        {                           
                                GameDefine.RandomDamage(npc, def.Item.Equip.AtkDamage,0.5f, def.ThingName);
                        }
                        
                    }
                }
                // A walker that never got onto the ground, because no placement cell was found, is
                // removed; one that did reports its reincarnation id if it has one.
                if (!npc.AtG)
                {
                    ThingMgr.Instance.RemoveThing(npc);
                }else if(npc.Reaincarnate>0)
                    World.AddReincarnateSee(npc.Reaincarnate);

            }
        }

        /// <summary>
        /// Like AddWalker, but the NPCs come from RandomBestNpcs and the highest rich label drawn
        /// grows with level/2, clamped to 0..5. Each fb entry that is nonzero is added to the base
        /// property whose enum value equals its index.
        /// </summary>
        public void AddJoiner(string race, int count, int level,int eventid=0, float[] fb = null)
        {
            List<Npc> joinList = NpcRandomMechine.RandomBestNpcs(race, count, level);

            foreach (var npc in joinList)
            {
                int bkey = GetRandomSideKey((g_emThingDir)World.RandomRange(1, 5));
                npc.ChangeRank(g_emNpcRank.Joiner, true,false,true);
                ThingMgr.Instance.EquptNpc(npc, 0, (g_emNpcRichLable)World.RandomRange(0, Mathf.Clamp(level/2,0,5)));
                int key = GetWalkableAround(bkey, 5);
                if (key > 0)
                {
                    NpcMgr.Instance.AddNpc(npc, key, this, Fight.g_emFightCamp.Friend);
                }
                if (fb!=null) {
                    for (int i = 0; i < fb.Length; i++) {
                        if (fb[i] != 0) {
                            npc.PropertyMgr.BaseData.AddAddion((g_emNpcBasePropertyType)i, fb[i]);              
                        }
                    }
                }
                npc.AddSpecialFlag(g_emNpcSpecailFlag.WaitHelping,1);
                npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobWaitHelp", null, 2, "慕名而来", eventid));

            }
            // With a 30% chance, relations are built for the last NPC of the combined list, which
            // is the final new joiner when any joined, against current players and the other
            // joiners.
            if (World.RandomRate(0.3f)) {          
                List<Npc> oldnpcs = Things.GetPlayerActiveNpcs();
                List<Npc> all = new List<Npc>(oldnpcs);
                all.AddRange(joinList);
                NpcRandomMechine.MakeRelation(all.Count-1, all.ToArray());
            }
            foreach (var npc in joinList)
            {
                if (!npc.AtG)
                {
                    ThingMgr.Instance.RemoveThing(npc);
                }
                else if (npc.Reaincarnate > 0)
                    World.AddReincarnateSee(npc.Reaincarnate);
            }
        }
        /// <summary>
        /// A zero direction is rejected here with false, although GetRandomSideKey would pick a
        /// random one.
        /// </summary>
        public bool AddEnemyAtSide(string race, g_emThingDir dir,
            int powerlevel, g_emNpcRichLable lable, float atkwait =60, float atktime=100,int pp=0)
        {
            if (dir == 0)
                return false;
            int bkey = GetRandomSideKey(dir);
            return AddEnemyAtKey(race, bkey, powerlevel, lable, atkwait, atktime,pp);    
        }
        
        /// <summary>
        /// Spawns a single called group with power fixed at 1 by pp, a random stay cell among
        /// GridMgr keys from 1 up to GridCount, a stay duration, and message 51 instead of 41.
        /// </summary>
        public bool AddGodAnimal(string race,float staytime)
        {
            int bkey = GetRandomSideKey(g_emThingDir.None);
            return AddEnemyAtKey(race, bkey, 0, g_emNpcRichLable.Normal,0,0,1, World.RandomRange(1, GridMgr.Inst.GridCount),staytime,51);
        }

        /// <summary>
        /// Needs a player NPC as the reachability target. Enemies are taken from the end of the
        /// called list and placed one per cell, on cells within radius 50 of bkey that have a
        /// plain-grid path to that NPC. With staykey set they neither auto-advance nor act as
        /// attackers. Returns true if any were placed; the rest are removed.
        /// </summary>
        public bool AddEnemyAtKey(string race, int bkey,
          int powerlevel, g_emNpcRichLable lable, float atkwait = 60, float atktime = 100,int pp=0,int staykey=0,float staytime =0,int msgid=41)
        {
            List<Npc> npcs = Things.GetPlayerActiveNpcs();
            if (npcs == null || npcs.Count == 0)
            {
                return false;
            }
            int npckey = npcs[0].Key;
            List<Npc> clist = CallEnemies(race, powerlevel, lable,true,pp);
            if(clist==null || clist.Count == 0)
            {
                return false;
            }
            int count = clist.Count;
            bool msg = false;
            GridMgr.Inst.DoAroundKey(bkey, 50, (int index,int key) =>
            {
                if (CheckPath(key, npckey, g_emPathEndMode.OnPos, false, false) > 0)
                {                                       
                        var npc = clist[count - 1];
                        NpcMgr.Instance.AddNpc(npc, key, this, Fight.g_emFightCamp.Enemy);
                        npc.FightBody.AutoNext = staykey==0;
                        npc.FightBody.IsAttacker = staykey == 0;

                        npc.FightBody.AttackWait = atkwait;
                        npc.FightBody.AttackTime = atktime;
                        npc.BornGrid = staykey;
                        npc.EnemyType = Fight.g_emEnemyType.Attacker;
                        if (staytime > 0)
                        {
                            npc.AddModifier("SysGodMonsterModifier", 1, false).Duration = staytime;
                        }
                    if (!msg)
                    {
                        msg = true;
                        MsgMgr.Instance.AddMsg(msgid, npc);
                    }
                    count--;

                }
                return count>0;
                });
            bool b = false;
            foreach (var npc in clist) {
                if (!npc.AtG)
                {
                    ThingMgr.Instance.RemoveThing(npc);
                }
                else
                    b = true;
            }
            return b;
        }
        #region assist
        /// <summary>
        /// Ling effect over the Ling layer's base, plus the map-wide bonus, floored at 0.
        /// </summary>
        public float GetLing(int key)
        {
           return Mathf.Max(0 ,Effect.GetEffect(key, g_emMapEffectKind.Ling, Ling.GetLing(key)) + GetWorldProperty(g_emMapProperty.LingAddtionAddV));
        }
        /// <summary>
        /// The fertility effect over the terrain base is scaled by 1 + FertilityAddP and floored at
        /// 0. Example: base 1.2 with -0.5 gives 0.6.
        /// </summary>
        public float GetFertility(int key) {
            return Mathf.Max(0, Effect.GetEffect(key, g_emMapEffectKind.Fertility, Terrain.GetTerrain(key).Fertility)*(1+ GetWorldProperty(g_emMapProperty.FertilityAddP))) ;
        }
        /// <summary>
        /// Takes the strongest light effect at the cell, using weather light as the base, and that
        /// base is halved inside rooms.
        /// </summary>
        public float GetLight(int key)
        {
            var at = AreaMgr.Instance.CheckArea(key, "Room") as AreaRoom;
            if (at != null)
            {
                return Effect.GetEffectMax( key, g_emMapEffectKind.Light, World.Weather.GetLight()*0.5f);
            }
            return Effect.GetEffectMax(key, g_emMapEffectKind.Light, World.Weather.GetLight());
        }
        public float GetSunLight(int key)
        {
            var at = AreaMgr.Instance.CheckArea(key, "Room") as AreaRoom;
            if (at != null)
            {
                return World.Weather.GetLight() * 0.6f;
            }
            return World.Weather.GetLight();
        }

        /// <summary>
        /// Room cells return the room's beauty value. Otherwise base beauty is averaged over the
        /// non-room cells within radius 6 and passed through the Beauty effect; the division is
        /// skipped when the sum is 0, which also covers the case where every cell is in a room.
        /// </summary>
        public float GetBeauty(int key, bool checkroom = true)
        {
            var room = AreaMgr.Instance.CheckArea(key, "Room") as AreaRoom;
            if (room != null)
            {
                return room.BeautyValue;
            }
            float v = 0;
            int count = 0;
            GridMgr.Inst.DoAroundKey(key, 6, (i, node) =>
            {
                var at = AreaMgr.Instance.CheckArea(node, "Room");
                if (at != null)
                {
                    return true;
                }
                v += GetBaseBeauty(node);
                count++;
                return true;
            });
            if (v != 0)
                v /= count;
            return Effect.GetEffect(key, g_emMapEffectKind.Beauty, v, false);
        }
        /// <summary>
        /// Scratch buffer shared by every GetElementProportion call, so its contents are
        /// overwritten on each call.
        /// </summary>
        private float[] GetElementTemp = new float[7];
        public float[] GetElement(int key)
        {
            float[] rs = new float[7];
            GetElement(key, ref rs);
            return rs;
        }
        /// <summary>
        /// Slots 1 to 5 must be the enum values for Jin, Mu, Shui, Huo and Tu, and rs needs 7
        /// entries. Their common minimum moves into slot 6 and Chaos is added there. Example: 3, 5,
        /// 2, 4, 2 become 1, 3, 0, 2, 0, with slot 6 = 2 + chaos.
        /// </summary>
        public void GetElement(int key, ref float[] rs)
        {
            rs[0] = 0;
            rs[(int)g_emElementKind.Jin] = Effect.GetEffect(key, g_emMapEffectKind.Jin, 0, false) * (1 + GetWorldProperty(g_emMapProperty.JinAddP));           
            rs[(int)g_emElementKind.Mu] = Effect.GetEffect(key, g_emMapEffectKind.Mu, 0, false) * (1 + GetWorldProperty(g_emMapProperty.MuAddP));
            rs[(int)g_emElementKind.Shui] = Effect.GetEffect(key, g_emMapEffectKind.Shui, 0, false) * (1 + GetWorldProperty(g_emMapProperty.ShuiAddP));
            rs[(int)g_emElementKind.Huo] = Effect.GetEffect(key, g_emMapEffectKind.Huo, 0, false) * (1 + GetWorldProperty(g_emMapProperty.HuoAddP));
            rs[(int)g_emElementKind.Tu] = Effect.GetEffect(key, g_emMapEffectKind.Tu, 0, false) * (1 + GetWorldProperty(g_emMapProperty.TuAddP));
            rs[6] = Mathf.Min(new float[] {rs[1], rs[2],rs[3],rs[4],rs[5] });
            for(int i=1;i<=5;i++)
                rs[i] -= rs[6] ;
            rs[6] += Effect.GetEffect(key, g_emMapEffectKind.Chaos, 0, false);
        }
        public float[] GetElementProportion(int key)
        {
            float[] rs = new float[7];
            GetElementProportion(key,ref rs);
            return rs;
        }
        /// <summary>
        /// Shares are divided by the sum of slots 1 to 6, and each element gets the common slot 6
        /// added back, so the shares can add up to more than 1. Continuing with chaos 0: total 8,
        /// Jin (1+2)/8 = 0.375, slot 6 2/8 = 0.25. A zero total gives all zeros.
        /// </summary>
        public void GetElementProportion(int key, ref float[] rs)
        {
            GetElement(key, ref GetElementTemp);
            float v = (GetElementTemp[6] + GetElementTemp[1] + GetElementTemp[2] + GetElementTemp[3] + GetElementTemp[4] + GetElementTemp[5]);
            if (v == 0) {
                for (int i = 0; i < rs.Length; i++)
                    rs[i] = 0;
                return;
            }              
            for (int i = 0; i < rs.Length; i++)
            {
                float vv = GetElementTemp[i];
                if (i >= 1 && i < 6)
                    vv += GetElementTemp[6];
                rs[i] = vv / v; 
            }
        }

        private float[] GetPowerTemp = new float[7];
        /// <summary>
        /// Light always returns 1 and Chaos its share of the proportion sum. Any other kind scores
        /// its own share plus the chaos share, plus twice the share at ReverseElementBornMap, minus
        /// twice the share at ReverseElementContraryMap, divided by that same sum.
        /// </summary>
        public float GetElementPower(int key, g_emElementKind kind)
        {
            if (kind == g_emElementKind.Light)
                return 1;
            GetElementProportion(key, ref GetPowerTemp);
            float v = (GetPowerTemp[6] + GetPowerTemp[1] + GetPowerTemp[2] + GetPowerTemp[3] + GetPowerTemp[4] + GetPowerTemp[5]);
            if (v == 0) {
                return 0;
            }
            if (kind == g_emElementKind.Chaos) {
                return GetPowerTemp[6] / v;
            }
            float r = GetPowerTemp[(int)kind] + GetPowerTemp[6] + 2 * GetPowerTemp[GameDefine.ReverseElementBornMap[(int)kind]] - 2 * GetPowerTemp[GameDefine.ReverseElementContraryMap[(int)kind]];
            return  r/ v;
        }
        #endregion

        #region minegive
        /// <summary>
        /// A cell is refused if it is not walkable, has a building or a mine plant, is a storage
        /// space without count free slots or locked to another def, or holds an item with ling or
        /// you power.
        /// </summary>
        private bool GirdCanDrop(int node,int count,ThingDef t) {
            //先看地表有无物件阻挡            
            if (!CheckGridWalkAble(node)) {
                return false;
            }
            var bg = Things.GetThingAtGrid(node, g_emThingType.Building);
            if (bg != null)
            {
                return false;
            }
            var p = Things.GetThingAtGrid(node, g_emThingType.Plant);            
            if (p != null && p.def.Plant.Kind==g_emPlantKind.Mine) {
                return false;
            }
            var s = Things.GetThingAtGrid(node, g_emThingType.Space) as SpaceThing;
            if (s != null && s.ParentArea.def.IsStorage>0)
            {
                if (s.Lock.FreeCount < count || (s.LockThingDef!=null && s.LockThingDef != t))
                {
                    return false;
                }
            }
            if (s != null && s.CurThing!=null && s.CurThing.ThingType==g_emThingType.Item)
            {
                var it = s.CurThing as ItemThing;
                if (it.LingPower > 0 || it.YouPower > 0)
                    return false;
            }
            return true;


        }


        /// <summary>
        /// Mode 0 rolls each entry independently; any other mode makes one weighted pick among
        /// eligible entries. rate sums max(1, def Rate) * count over the groups, and ling is split
        /// by each group's share. Example: 1*3 and 5*1 give 8, so ling 80 splits into 30 and 50.
        /// </summary>
        public List<ItemThing> DropItems(List<DropItemData> dropdatas, Npc npc, int key,
            float countfix = 1, bool befound = false, bool needcarry = true,float ling=0, int mode=0,bool needclick=false)
        {
            List<ItemThing> ls = null;
            int rate = 0;
            List<ItemGroup> igs = new List<ItemGroup>();
            if (mode == 0)
            {
                for (int i = 0; i < dropdatas.Count; i++)
                {
                    var ig = ItemGroupFromDropdata(dropdatas[i], npc, countfix);
                    if (ig != null) {
                        var def = ThingMgr.Instance.GetDef(g_emThingType.Item, ig.Name);
                        int r = Mathf.Max(1,def.Rate);
                        rate += r * ig.Count;
                        igs.Add(ig);
                    }                   
                }


            }
            else
            {
                float allrate = 0;
                for (int i = 0; i < dropdatas.Count; i++)
                {
                    var d = dropdatas[i];
                    if (string.IsNullOrEmpty(d.ThingDef))
                        continue;
                    if (d.Condition != null && npc != null)
                    {
                        if (!World.CheckActionCondition(d.Condition, npc))
                            continue;
                    }
                    allrate += dropdatas[i].Rate;

                }
                // Cumulative pick: with rates 1 and 3 and a random 2.5, the running sum 1 falls
                // short and 4 reaches it, so the second entry is chosen.
                float randomrate = World.RandomRange(0, allrate);
                float rateconunt = 0;
                for (int i = 0; i < dropdatas.Count; i++)
                {
                    var d = dropdatas[i];
                    if (string.IsNullOrEmpty(d.ThingDef))
                        continue;
                    if (d.Condition != null && npc != null)
                    {
                        if (!World.CheckActionCondition(d.Condition, npc))
                            continue;
                    }
                    rateconunt += d.Rate;
                    if (rateconunt >= randomrate)
                    {
                        var ig = new ItemGroup{
                            Name=d.ThingDef,
                            Count = Mathf.CeilToInt(d.Count*countfix),
                            Stuff = d.Stuff
                        };
                        var def = ThingMgr.Instance.GetDef(g_emThingType.Item, ig.Name);
                        rate+=Mathf.Max(1, def.Rate) * ig.Count;
                        igs.Add(ig);
                        break;
                    }
                }
            }
            // ls is replaced on every group, so the caller gets the items of the last group
            // dropped, or null if no group was dropped.
            foreach (var ig in igs) {
                var def = ThingMgr.Instance.GetDef(g_emThingType.Item, ig.Name);
                int r = Mathf.Max(1, def.Rate);
                ls = DropItems(ig.Name, ig.Stuff, ig.Count, key, befound, needcarry, ling * ((float)(r * ig.Count) / rate), -1, needclick);
            }         
            return ls;
        }
        /// <summary>
        /// Here Rate acts as a probability from 0 to 1. The count is ceil(Count * countfix), so 3
        /// with 0.5 gives 2, and a count of 0 yields no group.
        /// </summary>
        private ItemGroup ItemGroupFromDropdata(DropItemData dropdata, Npc npc,float countfix=1)
        {
            if (string.IsNullOrEmpty(dropdata.ThingDef))
                return null;
            if (dropdata.Condition != null && npc != null)
            {
                if (!World.CheckActionCondition(dropdata.Condition, npc))
                    return null;
            }      
            if (World.RandomRange(0f, 1f) > dropdata.Rate)
                return null;
            int count = Mathf.CeilToInt(dropdata.Count * countfix);
            if (count == 0)
                return null;
            return new ItemGroup { Name = dropdata.ThingDef,Stuff=dropdata.Stuff, Count = count };

        }

          
        /// <summary>
        /// Items with no stuff categories to be made from go to DropOriginalItems. Others become
        /// separate generated items of at most MaxStack each: 25 with MaxStack 10 recurse as 10, 10
        /// and 5, each taking its part of the ling.
        /// </summary>
        public List<ItemThing> DropItems(string itemname, string stuff, int count, int key,bool beFound=false,bool needcarry=true,float ling=0,float addq=-1, bool needclick = false)
        {
            if (count == 0)
                return null;
            var def = ThingMgr.Instance.GetDef(g_emThingType.Item, itemname);
            if (def.Item.BeMade == null || def.Item.BeMade.StuffCategories==null)
            {
                return DropOriginalItems(itemname, count, key, beFound, needcarry, ling, needclick);
            }
            float eling = ling / count;
            List<ItemThing> rs = new List<ItemThing>();
            int rcount = Mathf.Min( count, def.MaxStack);
            if (count <= rcount)
            {
                ItemThing item = ItemRandomMachine.RandomItem(def.Name, stuff,0,12,addq);
                item.AddLing(eling * count);
                item.ChangeCount(count,false);

                DropItem(item, key, beFound, needcarry,false, needclick);

                rs.Add(item);
            }
            else
            {
                while (count > 0) {
                    int c = Mathf.Min(count, rcount);
                    var ls = DropItems(itemname, stuff, c, key, beFound, needcarry, eling * c, addq, needclick);
                    rs.AddRange(ls);
                    count -= c;
                }
            }
            return rs;
        }

        /// <summary>
        /// Ling is shared out per unit. A key of 0 or below creates stacks with no placement cell.
        /// Otherwise, scanning up to radius 50, the drop tops up same-def stacks below MaxStack,
        /// where def ling is also added, and creates new stacks on free cells; anything still left
        /// after the scan is not dropped.
        /// </summary>
        public List<ItemThing> DropOriginalItems(string itemname, int count, int key, bool beFound = false, bool needcarry = true, float ling = 0, bool needclick = false)
        {
            if (count == 0)
                return null;
            var def = ThingMgr.Instance.GetDef(g_emThingType.Item, itemname);
            List<ItemThing> rs = new List<ItemThing>();
            float eling = ling / count;
            if (key <= 0)
            {
                while (count > 0)
                {
                    int rcount = Mathf.Min(count, def.MaxStack);
                    ItemThing item = ThingMgr.Instance.AddItemThing(0, def.Name, this, rcount);
                    item.AddLing(eling * rcount);
                    if (beFound)
                        item.FoundMe();
                    if (needcarry)
                        item.AddCommandIfNotExist("Carry");
                    count -= rcount;
                    if (needclick)
                        item.NeedClick = true;
                    rs.Add(item);
                }
            }
            else
            {
                GridMgr.Inst.DoAroundKey(key, 50, (int i, int node) => {
                    if (!GirdCanDrop(node, count, def)) {
                        return true;
                    }

                    var oitem = Things.GetItemAtGrid(node);
                    if (oitem != null)
                    {
                        if (oitem.def != def)
                            return true;
                        if (oitem.Count >= def.MaxStack)
                            return true;

                        int ra = def.MaxStack - oitem.Count;
                        ra = Mathf.Min(ra, count);

                        oitem.ChangeCount(oitem.Count + ra, false);
                        oitem.AddLing(eling * ra);
                        if (def.Ling != null)
                            oitem.AddLing(def.Ling.LingNum * ra);
                        count -= ra;
                        if (beFound)
                            oitem.FoundMe();
                        if (needcarry)
                        {
                            // An existing Carry command is widened by the merged amount instead of
                            // adding a second one.
                            var cmd = oitem.CheckCommandSingle("Carry") as CommandCarry;
                            if (cmd != null)
                            {
                                cmd.AddCount(ra);
                            }
                            else {
                                oitem.AddCommandIfNotExist("Carry");
                            }
                        }
                        rs.Add(oitem);
                    }
                    else
                    {
                        int ra = Mathf.Min(count, def.MaxStack);
                        ItemThing item = ThingMgr.Instance.AddItemThing(node, def.Name, this, ra, needclick);
                        item.AddLing(eling * ra);
                        if (beFound)
                            item.FoundMe();
                        if (needcarry)
                            item.AddCommandIfNotExist("Carry");
                        count -= ra;
                        rs.Add(item);

                    }
                    if (count <= 0)
                    {
                        return false;
                    }
                    return true;
                });
            }
            return rs;
        }
        /// <summary>
        /// 用于随机生成树木随机的掉落，以及npc死亡掉落
        /// </summary>
        public void DropItem(ItemThing item, int key, bool beFound = false, bool needcarry = true, bool noself = false, bool needclick = false,float carrywait=0)
        {
            // Null items and items already on the ground are ignored, and an item with a
            // non-positive count is logged and removed. The item goes to the first cell within
            // radius 50 that passes GirdCanDrop and has no item; if none does, it goes to key
            // itself.
            if (item == null)
                return;
            if (item.AtG)
                return;
            if (item.Count <= 0)
            {
                KLog.Err("Item Count <= 0");
                ThingMgr.Instance.RemoveThing(item, true);
                return;
            }
            int[] ps = GridMgr.Inst.Key2P(key);
            int rkey = 0;
            GridMgr.Inst.DoAroundKey(key, 50, (int i, int node) => {
                if (noself && node == key)
                {
                    return true;
                }
                if (!GirdCanDrop(node, item.Count, item.def))
                {
                    return true;
                }
                var oitem = Things.GetThingAtGrid(node, g_emThingType.Item);
                if (oitem != null)
                {
                    return true;
                }

                rkey = node;
                return false;

            });
            if (rkey == 0) {
                rkey = key;
            }
            if (needclick)
            {
                item.NeedClick = true;
            }
            item.SetPostion(rkey, false, true);
            if (beFound)
                item.FoundMe();
            if (needcarry)
            {
                // carrywait, when positive, refreshes the creation time of the Carry command.
                var cmd = item.AddCommandIfNotExist("Carry");
                if (cmd != null && carrywait > 0)
                    cmd.RefushCreateTime(carrywait);
            }
        }

        #endregion

        #region MakeRoom
        /// <summary>
        /// Returns true when the cell bounds a room, meaning a working building or a plant whose
        /// def allows room making. A door sets manbuild even when it does not bound, so rooms
        /// closed off by doors still count as built.
        /// </summary>
        private bool CantMakeRoom(int key)
        {
            BuildingThing building = Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            if (building != null && building.def.Building.IsDoor > 0)
            {
                manbuild = true;
            }

            if (building != null && building.BuildingState == g_emBuildingState.Working && building.def.Building.CanMakeRoom > 0)
            {
                manbuild = true;
                return true;
            }
            PlantThing plant = Things.GetThingAtGrid(key, g_emThingType.Plant) as PlantThing;
            if (plant != null && plant.def.Plant.CanMakeRoom > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hits each live, visible NPC on the cell; if ReduceDamage returns true, a random body
        /// part gets a thunder damage entry. Other valid things on the cell are then damaged, fire
        /// is started there, and the strike effect is drawn from begin or at the cell.
        /// </summary>
        public void StrikePoint(int key,float damage=100, float complex = 0.2f, Vector3? begin = null)
        {

            var list = Things.GetNpcByKey(key);
            
            if (list != null) {
                foreach (var npc in list)
                {
              
                    if (npc == null || !npc.IsValid || npc.IsDeath || npc.IsCorpse || npc.IsHide)
                        continue;

                    if (npc.ReduceDamage(damage, null, g_emElementKind.Chaos, g_emDamageSource.Thunder))
                    {
                        //受伤
                        var p = npc.PropertyMgr.BodyData.RandomPart();
                        if (p != null)
                        {
                            npc.AddDamage(p.def.Name, "Jin_ThunderDamage", 1,true).From= "雷击";
                        }

                    }
                }
            }
            var l = Things.GetThingsAtGrid(key);
            if (l != null)
            {
                // The loop runs over a copy, so things leaving the cell's list during damage do
                // not change the collection being enumerated.
                var ll = new List<Thing>();
                ll.AddRange(l);
                foreach (var thing in ll)
                {

                    if (thing == null || !thing.IsValid || thing.IsDeath || thing.IsHide || !thing.CheckWorkingAfterPutdown())
                        continue;
                    if (thing.ReduceDamage(damage, null, g_emElementKind.Chaos, g_emDamageSource.Thunder))
                    {
                        //受损
                    }
                }
            }
            Spread.AddFireAtKey(key, 1, true);
            if(begin!=null)
                MapRender.Instance.Strike(begin, GridMgr.Inst.Grid2Postion(key), 1, complex, true);
            else
                MapRender.Instance.Strike(key, 1, complex);
            
        }
        /// <summary>
        /// With check set, at least two of the four orthogonal neighbours must bound a room or
        /// nothing happens; the local manbuild here is only a counter. Each 8-neighbour is
        /// flood-filled, its cells are taken from any existing Room area into a new Room area, and
        /// each new room is then updated.
        /// </summary>
        public void CheckRoom(int key, bool check = true)
        {
            if (check)
            {
                List<int> four = GridMgr.Inst.GetFourWay(key);
                int manbuild = 0;
                for (int i = 0; i < four.Count; i++)
                {
                    int k = four[i];
                    if (CantMakeRoom(k))
                    {
                        manbuild++;
                    }
                    if (manbuild >= 2)
                        break;
                }
                if (manbuild < 2)
                {
                    return;
                }
            }
            List<int> neighbor = GridMgr.Inst.GetNeighbor(key);
            List<AreaBase> alist = new List<AreaBase>();
            List<AreaRoom> alistAR = new List<AreaRoom>();
            for (int i = 0; i < neighbor.Count; i++)
            {
                int k = neighbor[i];
                var at = AreaMgr.Instance.CheckArea(k, "Room");

                

                // Skips neighbours already inside a room created during this call, so each new
                // enclosed region is filled only once.
                if (at!=null && alist.Contains(at))
                {
                    continue;
                }
                List<int> room = FindRoom(k);
                if (room != null && room.Count > 0)
                {
                    AreaBase area = null;
                    for (int j = 0; j < room.Count; j++)
                    {
                        int r = room[j];
                        var at2 = AreaMgr.Instance.CheckArea(r, "Room");
                        if (at2 != null)
                        {
                            at2.RemoveAllGrid();
                        }
                        if (area == null)
                        {
                            area = AreaMgr.Instance.CreateArea("Room", r, this);

                            alist.Add(area);
                            alistAR.Add(area as AreaRoom);
                        }

                        area.AddGrid(r);
                    }
                    
                }
            }
            for (int i=0;i< alistAR.Count; i++) {
                alistAR[i].UpdateRoom();
            }
        }

        /// <summary>
        /// Four orthogonal steps only, so room cells connect through shared edges and not
        /// diagonally.
        /// </summary>
        private static Vector2[] sFindRoomPoint = new Vector2[4]
{
            new Vector2(0, -1f),
            new Vector2(0, 1f),
            new Vector2(-1f, 0),
            new Vector2(1f, 0),

};
        /// <summary>
        /// Breadth-first fill from gridkey over cells that do not bound a room, staying inside
        /// World.map.Size. It returns null if the start cell bounds, if no built boundary is met,
        /// if fewer than 3 cells are found, or once the fill passes 400 cells.
        /// </summary>
        public List<int> FindRoom(int gridkey)
        {
            manbuild = false;
            int color = 0;
            var map = World.map;
            Queue<int> queue = new Queue<int>();
            bool walkable = !CantMakeRoom(gridkey);
            if (!walkable)
            {
                return null;
            }
            color = 1;
            List<int> ls = new List<int>();
            Dictionary<int, int> gridFill = new Dictionary<int, int>();
            gridFill.Add(gridkey, 0);
            ls.Add(gridkey);
            queue.Enqueue(gridkey);


            while (queue.Count > 0)
            {
                int tmpX, tmpY;
                int tmpId = queue.Dequeue();
                GridMgr.Inst.Key2P(tmpId, out tmpX, out tmpY);
                foreach (Vector2 p in sFindRoomPoint)
                {
                    int nextX = (int)p.x + tmpX;
                    int nextY = (int)p.y + tmpY;
                    int nextK = GridMgr.Inst.P2Key(nextX, nextY);
                    if (!KeyVaild(nextK) )
                    {
                        continue;
                    }
                    bool walkable2 = !CantMakeRoom(nextK);
                    if (nextX >= 0 && nextX < World.map.Size && nextY >= 0 && nextY < World.map.Size && !gridFill.ContainsKey(nextK) && walkable2)
                    {
                        queue.Enqueue(nextK);
                        gridFill.Add(nextK, 0);
                        ls.Add(nextK);
                        // The 401st cell added ends the fill at once with null, so large open
                        // areas never become rooms.
                        if (gridFill.Count > 400)
                        {                          
                            return null;

                        }
                        color++;

                    }
                }
            }
            if (!manbuild || ls.Count<3)
            {
                return null;
            }
           Debug.Log("FindRoom "+ gridFill.Count);
            return ls;

        }

        /// <summary>
        /// Shared by all maps and never filled by this class; PathFind returns it only as a
        /// non-null 'reachable' answer, so callers should test it against null and not change it.
        /// </summary>
        private static List<int> pathtouhrs = new List<int>();
        /// <summary>
        /// One queued arrival. Trigger is an absolute world time and FB holds per-property bonuses
        /// for friendly joiners, while Rich and AtkTime matter only when Enemy is set.
        /// </summary>
        public class AddJoinerData
        {
            public float Trigger;
            public string Race;
            public int Count;
            public int Level;

            public bool Enemy;
            public g_emNpcRichLable Rich;

            public float AtkTime;
            public float[] FB;

        }
        /// <summary>
        /// Saved, so pending joiners and enemies still arrive after a load.
        /// </summary>
        [JsonProperty]
        private List<AddJoinerData> DelayJoiners = new List<AddJoinerData>();
        /// <summary>
        /// Per-key copies of each grid's walkability, kept in step by _Init, AfterLoad,
        /// AddNodeWalkCost and OpenFogPathNode, for direct lookups without touching the A* nodes.
        /// </summary>
        private bool[] m_arrWalkable;
        private bool[] m_arrWalkableFog;
        #endregion
    }

}
