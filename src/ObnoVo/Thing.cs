/*
 * Abstract base for map entities, holding their shared state and lifecycle. Init copies def
 * values, and SetPostion registers the thing in map.Things and calls DoPreWorking, which adds
 * ling, element, light and heat sources and shadows. PickUp undoes this and zeroes the key, and
 * Destroy calls PickUp before marking the thing invalid. Persisted fields are opted in for JSON.
 * LoadSaveData re-inits from def without overwriting saved stats, and AfterLoad re-places the
 * thing so registration and sources are rebuilt. Count changes flow to both locks and to the
 * owning SpaceThing's capacity, and subclasses hook in through the protected On* methods.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 地图上所有实体的基类：Npc，物品，植物，建筑，储位
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Thing : SLClassDataAddion<SL_Thing>, ILockUnit
    {
        [JsonProperty]
        protected g_emThingType m_eThingType;
        [JsonProperty]
        protected ThingDef m_cDef;
        /// <summary>
        /// Grid key; PickUp sets it to 0. Many methods treat Key &lt;= 0 as not placed and do
        /// nothing.
        /// </summary>
        [JsonProperty]
        protected int m_nKey;
        [JsonProperty]
        protected g_emThingDir m_eDir;
        [JsonProperty]
        protected bool m_bAtG;
        /// <summary>
        /// Cleared only by Destroy, which returns early on a second call.
        /// </summary>
        [JsonProperty]
        protected bool m_bValid = true;
        [JsonProperty]
        protected int m_nCount;
        [JsonProperty]
        protected float m_fHp;
        /// <summary>
        /// MaxHp reads this value raised to at least 1.
        /// </summary>
        [JsonProperty]
        protected int m_nMaxHp;
        [JsonProperty]
        protected float m_fLingV;
        [JsonProperty]
        protected int m_nBeauty;
        [JsonProperty]
        protected float m_fFlammability;
        [JsonProperty]
        protected float m_fBurningPoint;
        [JsonProperty]
        protected float m_fQuality;
        /// <summary>
        /// Set by the Quality setter. Without it, GetQuality returns -1 and IsArt is false.
        /// </summary>
        [JsonProperty]
        protected bool m_bQuality;
        [JsonProperty]
        protected string m_szName;
        [JsonProperty]
        protected string m_szDesc;
        [JsonProperty]
        protected string m_szEquptMod;
        /// <summary>
        /// Cells that walk cost was added to, kept so removal hits the same cells. Not serialized.
        /// Non-null means the cost is applied, even when the cost is 0.
        /// </summary>
        protected List<int> m_lisLastObstacle;
        protected int m_nObstacleCost;
        [JsonProperty]
        public int m_SpaceID;
        [JsonProperty]
        public int Rate;
        [JsonProperty]
        public ThingDef StuffDef;
        [JsonProperty]
        public int StuffCount;
        [JsonProperty]
        public float AccommodateAddv;
        [JsonProperty]
        public bool Hide;
        [JsonProperty]
        public bool ActDisable;
        [JsonProperty]
        public int Priority;
        [JsonProperty]
        public string Author;
        [JsonProperty]
        public string RoofDef;
        [JsonProperty]
        public string RoofStuff;
        [JsonProperty]
        public int StoryCMD;
        /// <summary>
        /// Last key this thing stood on that was walkable when it got there.
        /// </summary>
        [JsonProperty]
        public int LastWalkable;
        /// <summary>
        /// Total tracks Count through ChangeCount.
        /// </summary>
        [JsonProperty]
        public LockTool Lock;
        [JsonProperty]
        public LockTool CMDLock;
        [JsonProperty]
        public ThingsBag Bag;
        [JsonProperty]
        public FightBody FightBody;
        [JsonProperty]
        protected g_emFightCamp m_eCamp;
        /// <summary>
        /// Ling source ID returned by map.Ling; 0 means none is registered.
        /// </summary>
        [JsonProperty]
        protected int m_nLingSourceID;

        protected Map m_cMap;
        /// <summary>
        /// Whether the thing has been drawn. OnDraw receives true only on the first draw after a
        /// clear.
        /// </summary>
        protected bool m_bFrishRender;
        /// <summary>
        /// Save data held from LoadSaveData until AfterLoad consumes and clears it.
        /// </summary>
        protected SL_Thing m_cLoadData;
        protected MapEffectSourceData m_cLingAddion;
        protected MapEffectSourceData m_cHeatSource;
        protected LightData m_cLightData;
        /// <summary>
        /// Ling added since the last average, together with its elapsed time. Step turns the pair
        /// into DynamicLing, a per-second rate.
        /// </summary>
        float m_fDynamicAdd;
        float m_fDynamicTime;

        /// <summary>
        /// Receives the change, not the new count.
        /// </summary>
        public Action<Thing, int> EventOnCountChange;
        public Action<Thing> EventOnDestroy;

        /// <summary>
        /// Leaves Lock and CMDLock unset; they are JsonProperty fields.
        /// </summary>
        public Thing()
        {
            TagData = new TagData(null);
        }

        /// <summary>
        /// New things start with a count of 1, priority 1, and both locks at a total of 1.
        /// </summary>
        public Thing(g_emThingType type, Map _map, g_emThingDir dir)
        {
            m_eThingType = type;
            m_cMap = _map;
            m_eDir = dir;
            m_nCount = 1;
            Priority = 1;
            TagData = new TagData(null);
            Lock = new LockTool(1, this);
            CMDLock = new LockTool(1, this);
        }

        #region 状态与位置
        [JsonProperty]
        public int ID { get; set; }
        public g_emThingType ThingType { get { return m_eThingType; } }
        public ThingDef def { get { return m_cDef; } }
        public int Key { get { return m_nKey; } }
        public g_emThingDir Dir { get { return m_eDir; } }
        public bool AtG { get { return m_bAtG; } }
        public bool IsValid { get { return m_bValid; } }
        public Vector3 Pos { get; set; }
        public virtual Vector3 ViewPos { get { return Pos; } }
        public virtual Vector3 ViewHitPos { get { return ViewPos; } }
        public Map map
        {
            get
            {
                // Falls back to the world's current map when no map was given.
                if (m_cMap == null && World.Instance != null)
                {
                    m_cMap = World.Instance.map;
                }
                return m_cMap;
            }
        }
        public World world { get { return map != null && map.World != null ? map.World : World.Instance; } }
        public virtual bool IsHide { get { return Hide; } }
        public virtual bool IsDeath { get { return !IsValid || m_fHp <= 0; } }
        public bool IsSelected { get; set; }
        public bool IsInAreaLife { get; set; }
        public bool IsThingsDataAdd { get; set; }
        public int HotKey { get; set; }
        public int LastRenderKey { get; protected set; }
        public GameObject SelectObj { get; protected set; }
        public AreaRoom AtRoom { get; private set; }
        public TagData TagData { get; protected set; }
        public CollierData ColliderData { get; protected set; }
        public bool InDark { get { return map == null || map.IsInDark(Key); } }
        public bool InLight { get { return map != null && map.IsInLight(Key); } }
        public g_emFightCamp Camp { get { return m_eCamp; } protected set { m_eCamp = value; } }
        /// <summary>
        /// NPCs count only in the Player camp. Any other thing counts in the Player camp or with no
        /// camp.
        /// </summary>
        public bool IsPlayerThing
        {
            get { return Camp == g_emFightCamp.Player || (ThingType != g_emThingType.Npc && Camp == g_emFightCamp.None); }
        }
        public SpaceThing SpaceThing
        {
            get
            {
                // Resolved by ID on every read. It is null unless the ID names a valid SpaceThing.
                // The setter stores only the ID; the slot's own record is set by
                // SpaceThing.PutInThing.
                SpaceThing s = m_SpaceID > 0 ? ThingMgr.Instance.FindThingByID(m_SpaceID) as SpaceThing : null;
                return s != null && s.IsValid ? s : null;
            }
            set { m_SpaceID = value != null ? value.ID : 0; }
        }

        //优先级：命令查找时优先处理，1为普通
        public void SetPriority(int p)
        {
            Priority = p;
        }

        public void SetHide(bool value)
        {
            Hide = value;
            // A hidden thing must not stay selected.
            if (value && IsSelected)
            {
                Selected(false);
            }
        }

        public void SetCamp(g_emFightCamp camp)
        {
            Camp = camp;
            // Keeps the fight body's camp in step with this thing.
            if (FightBody != null)
            {
                FightBody.SetCamp(camp);
            }
        }
        #endregion

        #region 数量与锁定
        public int Count { get { return m_nCount; } set { m_nCount = value; } }
        public virtual bool Actable { get { return !ActDisable && IsValid; } }

        public void SetActable(bool b)
        {
            ActDisable = !b;
            OnSetActable(b);
        }

        public void ChangeCount(int count, bool check = true)
        {
            // Both locks always get the new total. The owning slot's capacity moves opposite to
            // the change: count 30 to 40 gives add 10, so slot capacity 20 becomes 10. Hooks and
            // events fire only when the count really changes.
            int add = count - m_nCount;
            m_nCount = count;
            if (Lock != null) Lock.ChangeTotalCount(count, check);
            if (CMDLock != null) CMDLock.ChangeTotalCount(count, check);
            SpaceThing space = SpaceThing;
            if (space != null && add != 0)
            {
                space.Lock.ChangeTotalCount(space.Lock.ToltalCount - add, false);
            }
            if (add != 0)
            {
                OnChangeCount(add);
                if (EventOnCountChange != null) EventOnCountChange(this, add);
            }
        }

        public void SubCount(int n)
        {
            // Floors at 0 and removes the thing at 0: count 3 minus 5 gives 0, then removal.
            ChangeCount(Mathf.Max(0, m_nCount - n), false);
            if (m_nCount <= 0)
            {
                ThingMgr.Instance.RemoveThing(this, true);
            }
        }
        #endregion

        #region 标识与品质
        public float Quality
        {
            get { return m_fQuality; }
            set { m_fQuality = value; m_bQuality = true; }
        }
        /// <summary>
        /// Counts only when quality was set explicitly.
        /// </summary>
        public bool IsArt { get { return m_bQuality && m_fQuality >= 0.95f; } }

        public float GetQuality()
        {
            return m_bQuality ? m_fQuality : -1f;
        }

        public void SetName(string name = null)
        {
            m_szName = name;
        }

        public virtual string GetName()
        {
            // Explicit name first, then the def's name, and an empty string when there is no def.
            if (!string.IsNullOrEmpty(m_szName)) return m_szName;
            return def != null ? def.ThingName : string.Empty;
        }

        public void SetDesc(string desc)
        {
            m_szDesc = desc;
        }

        public virtual string GetDesc()
        {
            if (!string.IsNullOrEmpty(m_szDesc)) return m_szDesc;
            return def != null ? def.Desc : string.Empty;
        }

        public void SetEquptMod(string mod)
        {
            m_szEquptMod = mod;
        }

        public string GetEquptMod()
        {
            // Override first, then the def's equip mod path, and null when neither is present.
            if (!string.IsNullOrEmpty(m_szEquptMod)) return m_szEquptMod;
            if (def != null && def.Item != null && def.Item.Equip != null) return def.Item.Equip.ModPath;
            return null;
        }

        public string GetModPath()
        {
            return def != null ? def.ModPath : null;
        }

        public void ChangeDef(ThingDef d)
        {
            // Rebuilds tags and collider and calls OnInit with load true. Stats such as hp, beauty
            // and flammability are kept, because Init copies them only on fresh creation.
            m_cDef = d;
            InitDefData();
            OnInit(d, true);
        }
        #endregion

        #region 生命
        /// <summary>
        /// The setter caps at MaxHp but does not floor; AddHealth floors at 0.
        /// </summary>
        public float Hp { get { return m_fHp; } set { m_fHp = Mathf.Min(value, MaxHp); } }
        public virtual float MaxHp { get { return Mathf.Max(1, m_nMaxHp); } }
        public float BurningPoint { get { return m_fBurningPoint; } }

        public void AddHealth(float v, g_emDamageSource source = g_emDamageSource.None)
        {
            // Death is raised only on crossing from positive to 0. Example: hp 5 hit by -8 becomes
            // 0 and calls OnDeath once; further hits at 0 do not.
            if (!IsValid || v == 0) return;
            float old = m_fHp;
            Hp = Mathf.Max(0, m_fHp + v);
            OnAddHp(v);
            if (old > 0 && m_fHp <= 0)
            {
                OnDeath(source);
            }
        }

        public virtual bool ReduceDamage(float v, Npc from = null, g_emElementKind element = g_emElementKind.None, g_emDamageSource source = g_emDamageSource.None, Vector3? hitpos = null)
        {
            // Non-positive damage or an invalid target returns false without touching hp.
            if (v <= 0 || !IsValid) return false;
            if (FightBody != null) FightBody.OnBeReduceDamage(from);
            AddHealth(-v, source);
            return true;
        }

        public bool ReduceDamage(FightSkillDef skill, Npc from)
        {
            return ReduceDamage(skill, from, 0f, null);
        }

        public bool ReduceDamage(FightSkillDef skill, Npc from, float addp, string weapon)
        {
            // Example: skill value 10, addp 0.5 and attacker spell power 0.2 give 10 × 1.5 × 1.2 =
            // 18. Negative skill values count as 0.
            float v = Mathf.Max(0, skill.Value) * (1f + addp) * (from != null ? 1f + from.GetProperty("NpcFight_SpellPowerAddP") : 1f);
            return ReduceDamage(v, from, skill.Element, g_emDamageSource.Attack, null);
        }
        #endregion

        #region 灵气
        public float LingV { get { return m_fLingV; } }
        public float DynamicLing { get; private set; }
        //没有容纳上限的东西为9999999（界面按此显示为不限）
        public virtual float MaxLing { get { return def != null && def.LingMax > 0 ? def.LingMax : 9999999f; } }
        /// <summary>
        /// The def's value plus the runtime bonus AccommodateAddv.
        /// </summary>
        public float Accommodate { get { return (def != null && def.Ling != null ? def.Ling.Accommodate : 0) + AccommodateAddv; } }
        public float Attenuation { get { return def != null && def.Ling != null ? def.Ling.Attenuation : 0; } }
        public float Absorption { get { return def != null && def.Ling != null ? def.Ling.Absorption : 0; } }
        public float TempRate { get { return def != null && def.Ling != null ? def.Ling.LingSource : 0; } }

        public void AddLing(float v)
        {
            // The upper bound is the larger of MaxLing and the current value. With MaxLing 100 and
            // LingV 120, adding 10 keeps 120 and adding -30 gives 90, so a surplus is never cut
            // but cannot grow.
            m_fLingV = Mathf.Clamp(m_fLingV + v, 0, Mathf.Max(MaxLing, m_fLingV));
        }

        public void DynamicAddLing(float v)
        {
            // Only accumulates; Step turns the total into DynamicLing.
            m_fDynamicAdd += v;
        }

        public void SetLing(bool remove)
        {
            // Removal works without a key, but adding needs the thing placed.
            if (def == null || def.Ling == null || map == null || (!remove && Key <= 0)) return;
            if (remove)
            {
                if (m_nLingSourceID > 0) map.Ling.RemoveLingSource(m_nLingSourceID);
                m_nLingSourceID = 0;
                if (m_cLingAddion != null) map.Effect.RemoveEffectSource(m_cLingAddion);
                m_cLingAddion = null;
                return;
            }
            // Each source is added only once, guarded by ID and reference, so repeated calls do
            // not stack. The ling source covers every occupied cell.
            if (def.Ling.LingSource > 0 && m_nLingSourceID == 0)
            {
                m_nLingSourceID = map.Ling.AddLingSource(GetObstacleKeys(), def.Ling.LingSource);
            }
            if (def.Ling.AddionLing != 0 && m_cLingAddion == null)
            {
                m_cLingAddion = map.Effect.AddEffectSource(Key, g_emMapEffectKind.LingAddion, def.Ling.AddionLing, def.Ling.AddionFailing, def.Ling.AddionFailRadius, def.Ling.AddionRadius);
            }
        }
        #endregion

        #region 效果：美观，五行，光，热
        public int Beauty { get { return m_nBeauty; } }
        public float Flammability { get { return m_fFlammability; } }
        public virtual g_emElementKind ElementKind { get { return def != null ? def.ElementKind : g_emElementKind.None; } }
        public MapEffectSourceData ElementSource { get; private set; }
        public MapEffectSourceData LightSource { get; private set; }
        public string LightColor { get; private set; }

        public void ChangeBeauty(int v)
        {
            // Map cells change only while the thing is registered, each occupied cell by v. The
            // stored value always changes.
            if (IsThingsDataAdd)
            {
                foreach (var k in GetObstacleKeys()) map.AddBeauty(k, v);
            }
            m_nBeauty += v;
        }

        public void SetElement(bool remove, float scale = 1f)
        {
            if (map == null) return;
            // The old source is always dropped first, so a call with remove false rebuilds it at
            // the current key.
            if (ElementSource != null)
            {
                map.Effect.RemoveEffectSource(ElementSource);
                ElementSource = null;
            }
            if (remove || def == null || def.Element == null || Key <= 0) return;
            // The def's element kind wins; otherwise ElementKind, which subclasses may override.
            // Kinds outside Jin to Tu add nothing.
            g_emElementKind kind = def.Element.Kind != g_emElementKind.None ? def.Element.Kind : ElementKind;
            if (kind < g_emElementKind.Jin || kind > g_emElementKind.Tu) return;
            float v = def.Element.Value * scale;
            // The main material adds its power, also scaled: value 10, scale 0.5 and material 4
            // give 5 + 2 = 7.
            if (StuffDef != null && StuffDef.Item != null && StuffDef.Item.BeMaterial != null) v += StuffDef.Item.BeMaterial.ElementPowerWhenBeMain * scale;
            ElementSource = map.Effect.AddEffectSource(Key, g_emMapEffectKind.Jin + ((int)kind - 1), v, def.Element.Failing, def.Element.FailRadius, def.Element.Radius);
        }

        public void SetLight(bool remove, LightData data = null)
        {
            if (map == null) return;
            if (LightSource != null)
            {
                map.Effect.RemoveEffectSource(LightSource);
                LightSource = null;
            }
            // Data is remembered in m_cLightData, so later calls without data, such as MoveKey's,
            // reuse it before falling back to def.Light. A value of 0 means no light.
            if (data == null) data = m_cLightData != null ? m_cLightData : (def != null ? def.Light : null);
            if (remove || data == null || data.Value == 0 || Key <= 0) return;
            m_cLightData = data;
            LightColor = data.Color;
            LightSource = map.Effect.AddEffectSource(Key, g_emMapEffectKind.Light, data.Value, data.Failing, data.FailRadius, data.Radius);
        }

        public void SetHeat(bool remove)
        {
            if (map == null) return;
            if (m_cHeatSource != null)
            {
                map.Effect.RemoveEffectSource(m_cHeatSource);
                m_cHeatSource = null;
            }
            if (remove || def == null || def.Heat == null || Key <= 0) return;
            // Like SetElement, the old source goes first, so the method also moves heat to the
            // current key.
            m_cHeatSource = map.Effect.AddEffectSource(Key, g_emMapEffectKind.Tempture, def.Heat.Value, def.Heat.Failing, def.Heat.FailRadius, def.Heat.Radius);
        }
        #endregion

        #region 阻挡
        public List<int> GetObstacle()
        {
            // Null without a collider or when the thing is not placed.
            if (ColliderData == null || Key <= 0) return null;
            return ColliderData.GetObstacle(Key);
        }

        public List<int> GetObstacleKeys()
        {
            var l = GetObstacle();
            // Falls back to the thing's own key, or to an empty list when it is not placed, so
            // callers can always loop.
            if (l == null || l.Count == 0)
            {
                l = new List<int>();
                if (Key > 0) l.Add(Key);
            }
            return l;
        }

        //挡光：所占格子的光照减弱
        public void SetLightObstacle(bool remove)
        {
            // Each occupied cell gets a -1 light effect. The remove flag is passed on to undo it.
            if (def == null || def.BlockLight <= 0 || map == null) return;
            foreach (var k in GetObstacleKeys())
            {
                map.Effect.AddEffect(k, g_emMapEffectKind.Light, 0, -1f, remove);
            }
        }

        //阻挡：按碰撞类型加通行代价（NoPass不可通行，Slow减速），建筑完工后才有
        public void SetMissileObstacle(bool remove)
        {
            if (remove)
            {
                RemoveObstacle();
                return;
            }
            // Already applied means no-op. The cells are recorded at placement even when the cost
            // is 0, which also blocks reapplying.
            if (m_lisLastObstacle != null || def == null || map == null) return;
            // NoPass adds 1000 per cell, Slow adds 10, and other kinds add 0.
            int cost = def.ColliderKind == g_emColliderKind.NoPass ? 1000 : (def.ColliderKind == g_emColliderKind.Slow ? 10 : 0);
            m_lisLastObstacle = GetObstacleKeys();
            m_nObstacleCost = cost;
            if (m_nObstacleCost == 0) return;
            foreach (var k in m_lisLastObstacle)
            {
                map.AddNodeWalkCost(k, m_nObstacleCost);
            }
        }

        //视野：玩家的东西驱散周围的迷雾
        public void SetFogObstacle(bool remove)
        {
            // Only placed player things with a vision radius reveal fog. Removal does nothing, so
            // revealed cells stay revealed. The radius is rounded up: 2.3 gives 3.
            if (remove || def == null || def.VisionRadius <= 0 || !IsPlayerThing || Key <= 0 || MapRender.Instance == null || MapRender.Instance.Fog == null) return;
            GridMgr.Inst.DoAroundKey(Key, Mathf.CeilToInt(def.VisionRadius), (int i, int node) =>
            {
                int x, y;
                GridMgr.Inst.Key2P(node, out x, out y);
                MapRender.Instance.Fog.Unfog(x, y);
                return true;
            });
        }

        public void RemoveObstacle()
        {
            // The same cost is subtracted from the recorded cells rather than the current ones, so
            // a move or rotation after placement is still undone correctly. The walkable cache of
            // each cell is refreshed as well.
            if (m_lisLastObstacle == null) return;
            if (m_nObstacleCost != 0)
            {
                foreach (var k in m_lisLastObstacle)
                {
                    map.AddNodeWalkCost(k, -m_nObstacleCost);
                    map.AddWalkAbleCache(k);
                }
            }
            m_lisLastObstacle = null;
            m_nObstacleCost = 0;
        }

        public virtual void CastOrCleanShadow(bool clean = false)
        {
            if (MapRender.Instance == null || MapRender.Instance.Shadow == null) return;
            // Cleaning uses the recorded obstacle cells when present. Shadows are keyed by this
            // thing's ID.
            var keys = clean && m_lisLastObstacle != null ? m_lisLastObstacle : GetObstacleKeys();
            foreach (var k in keys)
            {
                if (clean) MapRender.Instance.Shadow.RemoveGridShadow(k, ID);
                else MapRender.Instance.Shadow.AddGridShadow(k, ID, def.ShadowSize.x, def.ShadowSize.y);
            }
        }
        #endregion

        #region 房间，命令
        //有顶（墙或屋顶建筑给的RoofDef）且在地图上登记着时画出屋顶
        public void ShowRoof()
        {
            // Shown only with a roof def while on the ground and registered; otherwise tile 0 is
            // written to clear it.
            bool show = !string.IsNullOrEmpty(RoofDef) && AtG && IsThingsDataAdd;
            if (MapRender.Instance != null && Key > 0 && !string.IsNullOrEmpty(RoofDef))
            {
                int tile = 0;
                if (show)
                {
                    ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, RoofDef);
                    ThingDef stuff = string.IsNullOrEmpty(RoofStuff) ? null : ThingMgr.Instance.GetDef(g_emThingType.Item, RoofStuff);
                    // A material's building tile wins over the roof def's tile.
                    tile = stuff != null && stuff.Item.BeMaterial != null && stuff.Item.BeMaterial.BuildingTileIDWhenBeMain > 0 ? stuff.Item.BeMaterial.BuildingTileIDWhenBeMain : roof.TileID;
                }
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingRoof, Key, 0, tile, g_emThingDir.Down);
            }
            OnShowRoof(show);
        }

        public void EnterRoom(AreaRoom room)
        {
            // Entering a new room replaces the old one without calling OnLeaveRoom.
            if (AtRoom == room) return;
            AtRoom = room;
            OnEnterRoom(room);
        }

        public void LeaveRoom()
        {
            if (AtRoom == null) return;
            AtRoom = null;
            OnLeaveRoom();
        }

        public Command AddCommand(string name, params object[] objs)
        {
            return CommandMgr.Instance.AddCommand(name, this, objs);
        }

        public Command AddCommandIfNotExist(string name, params object[] objs)
        {
            // Reuses the first valid command with that name; otherwise adds one.
            Command c = CheckCommandSingle(name);
            if (c != null) return c;
            return AddCommand(name, objs);
        }

        public List<Command> CheckCommand(string name, bool log = true)
        {
            var l = CommandMgr.Instance.CheckCommand(name, this, true);
            if (l == null && log)
            {
                KLog.Dbg("{0} no command {1}", ID, name);
            }
            return l;
        }

        public Command CheckCommandSingle(string name)
        {
            var l = CheckCommand(name, false);
            if (l == null) return null;
            // Returns the first valid command in the list; invalid ones are skipped.
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].IsValid()) return l[i];
            }
            return null;
        }

        public void RemoveCommand(string name, bool log = true)
        {
            // Logs only when a valid command exists. Removal is attempted either way.
            if (log && CheckCommandSingle(name) != null)
            {
                KLog.Dbg("{0} remove command {1}", ID, name);
            }
            CommandMgr.Instance.RemoveCommandByThing(this, name);
        }

        public CommandSimpleAction AddSimpleActionCommand(float dt, string ani, string dec, string flag = null, float keep = 0, Command bingcmd = null, int maxdid = 0, string icon = null, string cmd = "SimpleAction")
        {
            // maxdid is passed as the command argument. The result is null if the created command
            // is not a CommandSimpleAction.
            CommandSimpleAction c = AddCommand(cmd, maxdid) as CommandSimpleAction;
            if (c == null) return null;
            c.Dt = dt;
            c.Ani = ani;
            c.Dec = dec;
            c.Flag = flag;
            // Keep becomes an absolute time: TolSecond 500 plus keep 30 gives 530, while 0 means
            // no limit.
            c.Keep = keep > 0 ? world.TolSecond + keep : 0;
            c.bingcmd = bingcmd != null ? bingcmd.ID : 0;
            if (!string.IsNullOrEmpty(icon)) c.Icon = icon;
            return c;
        }
        #endregion

        #region 生命周期
        public void Init(ThingDef d, bool load)
        {
            m_cDef = d;
            InitDefData();
            // Fresh things copy stats from def and start at full hp, with ling equal to LingNum
            // times Count: 2 × 5 gives 10, within MaxLing. When loading, these come from saved
            // fields instead.
            if (!load)
            {
                Rate = d.Rate;
                m_nMaxHp = d.MaxHitPoints;
                m_nBeauty = d.Beauty;
                m_fFlammability = d.Flammability != null ? d.Flammability.Flammability : 0;
                m_fBurningPoint = d.Flammability != null ? d.Flammability.BurningPoint : 0;
                m_fHp = MaxHp;
                if (d.Ling != null && d.Ling.LingNum > 0) AddLing(d.Ling.LingNum * Count);
            }
            OnInit(d, load);
        }

        void InitDefData()
        {
            // Tags are rebuilt from def. The collider grid is built for the current direction, so
            // Rot rebuilds it.
            TagData = new TagData(null);
            if (def.Tags != null)
            {
                foreach (TagDef tag in def.Tags) TagData.SetTag(tag.Name, tag.Level);
            }
            ColliderData = null;
            if (def.Collider != null)
            {
                def.Collider.Init();
                ColliderData = new CollierData();
                ColliderData.Init(def.Collider.GetGridsData(Dir), def.Collider.Offset);
            }
        }

        public virtual void OnInit(ThingDef def, bool load = false)
        {
        }

        public void SetPostion(int key, bool force = false, bool draw = true)
        {
            // Invalid keys are ignored. A thing already on the ground just moves unless force is
            // set. Otherwise it goes through full placement: register, start working if allowed,
            // then report a changed key.
            if (!GridMgr.Inst.KeyVaild(key)) return;
            int old = m_nKey;
            if (AtG && !force)
            {
                if (key != old)
                {
                    Pos = GridMgr.Inst.Grid2Postion(key);
                    MoveKey(key);
                    OnMoved();
                }
            }
            else
            {
                // Forced re-placement unregisters first, so the thing is not registered twice.
                if (AtG && IsThingsDataAdd) map.Things.RemoveThing(this);
                m_nKey = key;
                m_bAtG = true;
                Pos = GridMgr.Inst.Grid2Postion(key);
                if (map.CheckGridWalkAble(key)) LastWalkable = key;
                //建筑放下即完工时在OnPutToGround里自己登记
                OnPutToGround();
                // Registration comes after OnPutToGround.
                map.Things.AddThing(this);
                // Adds ling, element, light, heat and shadow. Subclasses can delay this by
                // overriding CheckWorkingAfterPutdown.
                if (CheckWorkingAfterPutdown()) DoPreWorking();
                if (FightBody != null && ThingType != g_emThingType.Npc) FightBody.OnPutDown();
                if (old != key) OnChangeKey(old);
            }
            if (draw) Draw();
        }

        public void SetPostion(Vector3 pos, bool changekey = true)
        {
            Pos = pos;
            if (changekey)
            {
                // Free movement. The grid key changes only when the position maps to a different
                // valid key, and a redraw happens only if the thing has been drawn.
                int key = world.Position2GridKey(pos);
                if (key != Key && GridMgr.Inst.KeyVaild(key))
                {
                    MoveKey(key);
                }
            }
            OnMoved();
            if (AtG && m_bFrishRender) OnDraw(false);
        }

        //换格子：重新登记，光和热跟到新格子
        void MoveKey(int key)
        {
            int old = m_nKey;
            // Registered non-NPC things are removed and re-added, since their occupied cells
            // follow the key. NPCs only update their index from the old key.
            if (AtG && IsThingsDataAdd && ThingType != g_emThingType.Npc)
            {
                map.Things.RemoveThing(this);
                m_nKey = key;
                map.Things.AddThing(this);
            }
            else
            {
                m_nKey = key;
                if (AtG && IsThingsDataAdd) map.Things.UpdateThingKey(this, old);
            }
            if (map.CheckGridWalkAble(key)) LastWalkable = key;
            // Light and heat move to the new cell only if they existed before.
            if (LightSource != null) SetLight(false);
            if (m_cHeatSource != null) SetHeat(false);
            if (ThingType == g_emThingType.Npc && AtG)
            {
                //走进走出建筑（门）
                BuildingThing b = old > 0 ? map.Things.GetThingAtGrid(old, g_emThingType.Building) as BuildingThing : null;
                // An NPC crossing building cells triggers the helper's leave for the old cell,
                // then its enter for the new cell.
                if (b != null && b.Helper != null) b.Helper.OnNpcLeave(this as Npc);
                b = map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
                if (b != null && b.Helper != null) b.Helper.OnNpcEnter(this as Npc);
            }
            OnChangeKey(old);
        }

        public void Rot(g_emThingDir dir)
        {
            if (dir == Dir) return;
            var old = GetObstacleKeys();
            m_eDir = dir;
            if (def.Collider != null && ColliderData != null)
            {
                ColliderData.Init(def.Collider.GetGridsData(dir), def.Collider.Offset);
            }
            var now = GetObstacleKeys();
            // Re-registers only when the occupied cells change, compared by count and membership.
            // A 1x2 thing turned a quarter turn occupies different cells.
            if (IsThingsDataAdd && (old.Count != now.Count || !old.TrueForAll(now.Contains)))
            {
                map.Things.RemoveThing(this);
                map.Things.AddThing(this);
            }
            OnRot(dir);
        }

        public void PickUp()
        {
            if (!AtG) return;
            SpaceThing space = SpaceThing;
            if (space != null)
            {
                // Releasing the slot first gives its capacity back before the key is lost.
                space.PickOutThing(Count);
                SpaceThing = null;
            }
            if (FightBody != null && ThingType != g_emThingType.Npc) FightBody.OnPickUp();
            if (def.CastShadow > 0) CastOrCleanShadow(true);
            //先从地图上注销，OnPickUp里重查房间时已不算这面墙
            map.Things.RemoveThing(this);
            // Walk cost is removed from the cells recorded at placement.
            RemoveObstacle();
            // The roof is refreshed after unregistering.
            if (!string.IsNullOrEmpty(RoofDef)) ShowRoof();
            OnPickUp();
            SetLight(true);
            SetHeat(true);
            SetElement(true);
            SetLing(true);
            if (IsSelected) Selected(false);
            ClearDraw();
            LeaveRoom();
            m_bAtG = false;
            // The key is zeroed last, because the steps above still read Key.
            m_nKey = 0;
        }

        public void Destroy(bool npcdestroy = false)
        {
            // Runs only once. PickUp first undoes all map state, and the destroy event fires after
            // OnDestroy. The fight body is destroyed only when npcdestroy is set.
            if (!IsValid) return;
            PickUp();
            m_bValid = false;
            OnDestroy();
            if (EventOnDestroy != null) EventOnDestroy(this);
            if (FightBody != null && npcdestroy)
            {
                FightBody.Destroy();
            }
        }

        public void Step(float dt)
        {
            if (!IsValid) return;
            m_fDynamicTime += dt;
            // Averaged once at least a second has passed: 3 added over steps of 0.6 and 0.6 gives
            // 2.5 per second.
            if (m_fDynamicTime >= 1f)
            {
                DynamicLing = m_fDynamicAdd / m_fDynamicTime;
                m_fDynamicAdd = 0;
                m_fDynamicTime = 0;
            }
            if (FightBody != null && AtG)
            {
                FightBody.Step(dt);
            }
            OnStep(dt);
            //所占格子着了火：可燃的东西按火势被烧（人物的冷热由人物自己算）
            if (AtG && !IsHide && Flammability > 0 && ThingType != g_emThingType.Npc && !GameMain.Instance.NoBurning)
            {
                // Fire power is summed over all occupied cells and scaled by dt: cells with power
                // 3 and 2 at dt 0.5 cost 2.5 hp.
                int fire = 0;
                foreach (var k in GetObstacleKeys()) fire += map.Spread.GetSpreadPower(k, g_emSpreadKind.Fire);
                if (fire > 0) AddHealth(-fire * dt, g_emDamageSource.Fire);
            }
        }

        public virtual void Render(float dt)
        {
        }

        public void Draw()
        {
            // Nothing is drawn off the ground. OnDraw gets true only on the first draw since the
            // last ClearDraw.
            if (!AtG) return;
            OnDraw(!m_bFrishRender);
            m_bFrishRender = true;
            LastRenderKey = Key;
            if (SelectObj != null) SelectObj.transform.position = Pos;
        }

        public void ClearDraw()
        {
            // No-op unless drawn, so OnClearDraw is not called twice.
            if (!m_bFrishRender) return;
            OnClearDraw();
            m_bFrishRender = false;
        }

        public void Selected(bool select)
        {
            OnSelected(select);
        }

        public virtual void OnSelected(bool select = true)
        {
            IsSelected = select;
            // The selection marker is loaded from Resources once, on the first select.
            if (select && SelectObj == null)
            {
                UnityEngine.Object res = Resources.Load("SelectObj");
                if (res != null) SelectObj = UnityEngine.Object.Instantiate(res) as GameObject;
            }
            if (SelectObj != null)
            {
                SelectObj.SetActive(select);
                SelectObj.transform.position = Pos;
            }
        }

        public void AfterLoad()
        {
            if (AtG && Key > 0)
            {
                // Clearing AtG forces full placement, which re-registers the thing and re-adds its
                // sources.
                m_bAtG = false;
                SetPostion(Key, true, ThingType != g_emThingType.Npc); //Npc在OnAfterLoad里InitNpc后自己绘制
            }
            if (Bag != null)
            {
                Bag.AfterLoad(this);
            }
            // The saved room is restored only if no room was entered during placement.
            if (m_cLoadData != null && m_cLoadData.AtRoomID > 0 && AtRoom == null)
            {
                EnterRoom(AreaMgr.Instance.FindAreaByID(m_cLoadData.AtRoomID) as AreaRoom);
            }
            // OnAfterLoad always gets data, even when nothing was loaded.
            OnAfterLoad(m_cLoadData != null ? m_cLoadData : new SL_Thing());
            m_cLoadData = null;
        }

        public override SL_Thing GetSaveData()
        {
            // Base data is only Rate and the room ID; subclasses add theirs in OnGetSaveData.
            SL_Thing rs = new SL_Thing();
            rs.Rate = Rate;
            rs.AtRoomID = AtRoom != null ? AtRoom.ID : 0;
            OnGetSaveData(rs);
            return rs;
        }

        public override void LoadSaveData(SL_Thing data)
        {
            // Kept for AfterLoad. Init with load true rebuilds tags and collider without
            // overwriting saved stats.
            m_cLoadData = data;
            if (def != null)
            {
                Init(def, true);
            }
            OnLoadSaveData(data);
        }

        public void InheritDataFromMade(ThingDef stuff, int n, float ling, List<ItemGroup> cost, float quality = 0)
        {
            StuffDef = stuff;
            StuffCount = n;
            m_nMaxHp = def.MaxHitPoints;
            m_nBeauty = def.Beauty;
            m_fFlammability = def.Flammability != null ? def.Flammability.Flammability : 0;
            m_fBurningPoint = def.Flammability != null ? def.Flammability.BurningPoint : 0;
            if (stuff != null && stuff.Item != null && stuff.Item.BeMaterial != null)
            {
                var m = stuff.Item.BeMaterial;
                // Material hp uses at least 1 unit and rounds up: 2.5 per unit × 3 gives 8.
                m_nMaxHp += Mathf.CeilToInt(m.MaxHitPointsPerNum * Mathf.Max(1, n));
                m_nBeauty += m.BeautyWhenBeMain;
                // Material flammability multiplies, while burning point and beauty add.
                m_fFlammability *= m.FlammabilityWhenBeMain;
                m_fBurningPoint += m.BurningPointWhenBeMain;
                Rate = def.Rate + m.RateWhenBeMain;
            }
            m_fHp = MaxHp;
            AddLing(ling);
            //制作者给出的品质（没有时随机），加上配方的基础品质
            ThingBeMadeData made = def.Item != null ? def.Item.BeMade : (def.Building != null ? def.Building.BeMade : null);
            // A base quality of float.MinValue counts as unset. The given quality, or a random 0.1
            // to 0.9 if none is given, is added and clamped to 0 to 1. Example: base 0.2 plus 0.9
            // gives 1.0, which makes IsArt true.
            float bq = made != null && made.Quality > float.MinValue ? made.Quality : 0f;
            Quality = Mathf.Clamp01(bq + (quality > 0 ? quality : World.RandomRange(0.1f, 0.9f)));
            OnInheritFromStuff(stuff, n, cost, true);
        }

        public virtual bool CheckWorkingAfterPutdown()
        {
            // Subclasses return false to keep a placed thing from working at once.
            return true;
        }

        public void DoPreWorking()
        {
            // Only placed things work; shadows are cast only when def.CastShadow is set.
            if (!AtG) return;
            SetLing(false);
            SetElement(false);
            SetLight(false);
            SetHeat(false);
            if (def.CastShadow > 0) CastOrCleanShadow();
        }

        public void DoStopWorking()
        {
            SetLing(true);
            SetElement(true);
            SetLight(true);
            SetHeat(true);
            // Shadows are always cleaned, whatever CastShadow is.
            CastOrCleanShadow(true);
        }

        public virtual string GetDebugLog()
        {
            return string.Format("{0} ID:{1} Key:{2} Count:{3} Hp:{4}/{5} Ling:{6}/{7} Lock:{8}", def != null ? def.Name : ThingType.ToString(), ID, Key, Count, Hp, MaxHp, LingV, MaxLing, Lock != null ? Lock.LockCount : 0);
        }
        #endregion

        #region 派生类接口
        protected virtual void OnStep(float dt) { }
        protected virtual void OnPutToGround() { }
        protected virtual void OnPickUp() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnMoved() { }
        protected virtual void OnChangeKey(int old) { }
        protected virtual void OnChangeCount(int add) { }
        protected virtual void OnSetActable(bool b) { }
        protected virtual void OnAddHp(float value) { }
        protected virtual void OnEnterRoom(AreaRoom room) { }
        protected virtual void OnLeaveRoom() { }
        protected virtual void OnAfterLoad(SL_Thing data) { }
        protected virtual void OnGetSaveData(SL_Thing rs) { }
        protected virtual void OnLoadSaveData(SL_Thing rs) { }
        protected virtual void OnInheritFromStuff(ThingDef stuff, int stuffcount, List<ItemGroup> costitem, bool makeart = true) { }
        public virtual void OnDraw(bool frist) { }
        public virtual void OnClearDraw() { }
        public virtual void OnRot(g_emThingDir dir) { }
        public virtual void OnShowRoof(bool v) { }

        //生命降到0：默认移除
        protected virtual void OnDeath(g_emDamageSource source)
        {
            // Subclasses override this to survive death or handle it differently.
            ThingMgr.Instance.RemoveThing(this, true);
        }
        #endregion
    }
}
