/*
 * Models a stackable item on the map and its whole life: stack count and reservations, discovery
 * and warehouse registration, rotting, equipment stats derived from def and main material, and
 * optional fabao, esoterica or art data. The map constructor starts an item hidden and not
 * actable. OnInit sets the rot delay and derives stats through OnInheritFromStuff.
 * OnSetActable(true) runs FoundMe, which registers the item with the warehouse once, and
 * OnChangeCount then keeps that tally in step. OnStep decays health while the item lies on the
 * ground, and OnDeath turns the item into residue, fertility or fire debris. Only [JsonProperty]
 * members are saved, so View, RotSpeed, InWhoseBag and Add2Warehouse start fresh after a load.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
namespace ObnoVo
{
    /// <summary>
    /// A plain name and count pair with no validation, so any count, including zero or negative, is
    /// kept as given.
    /// </summary>
    public class ItemUnit
    {
        public string name;
        public int count;

        public ItemUnit(string n, int c)
        {
            this.name = n;
            this.count = c;
        }
    }
    //物品实体
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ItemThing : Thing
    {
        /// <summary>
        /// Stored element, which the ElementKind getter bypasses whenever EsotericaID is set;
        /// InitEsoterica, InitFabao and OnInheritFromStuff each overwrite it.
        /// </summary>
        [JsonProperty]
        protected g_emElementKind m_mElementKind;
        /// <summary>
        /// Stays null until AddEquiptData first runs; entries are appended, so repeated names are
        /// kept side by side.
        /// </summary>
        [JsonProperty]
        public List<ItemEquptData> EquptData = null;
        [JsonProperty]
        public int Bind2Npc;
        /// <summary>
        /// Raised by SoulCrystalYouPowerUp and added to the exponent of the success chance in both
        /// refine methods, so each success makes later refinements harder.
        /// </summary>
        [JsonProperty]
        public int YouPower;
        /// <summary>
        /// Counts successful ling refinements only; unlike YouPower it does not enter the success
        /// chance.
        /// </summary>
        [JsonProperty]
        public int LingPower;
        /// <summary>
        /// Id of the Npc carrying the item; a value above 0 stops rotting in OnStep and gives a
        /// fabao its MaxLing bonus.
        /// </summary>
        public int InWhoseBag;
        public int InWhoseHand;
        public bool IsNormalWeapon;
        /// <summary>
        /// Assigns nothing; count and both locks are set only by the map constructor below.
        /// </summary>
        public ItemThing() { }
        /// <summary>
        /// 加载构造函数
        /// </summary>
        public ItemThing(Map _map, int count = 1)
            : base(g_emThingType.Item, _map, g_emThingDir.Down)
        {
            // New items begin undiscovered and not actable; OnSetActable(true) later runs FoundMe
            // and clears the ban icon.
            this.BeFound = false;
            this.Count = count;
            this.ActDisable = true;
            // Both locks are sized to the initial count; FreeCount reads Lock, and Split and
            // rotting check its LockCount.
            this.Lock = new LockTool(this.Count, this);
            this.CMDLock = new LockTool(this.Count, this);
        }
        /// <summary>
        /// Exists only between OnDraw(first) and OnClearDraw, so every use below checks it for
        /// null.
        /// </summary>
        public ItemView View { get; private set; }
        //是否被找到了
        [JsonProperty]
        public bool BeFound { get; private set; }
        //开始腐烂的时间
        [JsonProperty]
        public float RotStartDay { get; private set; }
        //攻击速度
        [JsonProperty]
        public float AttackSpeed { get; private set; }
        //灵盾
        [JsonProperty]
        public float LingShield { get; private set; }
        //高温耐受性
        [JsonProperty]
        public float TempMaxAdd { get; private set; }
        //低温耐受性
        [JsonProperty]
        public float TempMinAdd { get; private set; }
        //法宝
        [JsonProperty]
        public FabaoData Fabao { get; private set; }
        /// <summary>
        /// 功法Id
        /// </summary>
        [JsonProperty]
        public string EsotericaID { get; private set; }
        //是否是特殊道具 重新随机过的
        [JsonProperty]
        public bool SArt { get; private set; }//神器
        //任务道具标记
        [JsonProperty]
        public int TaskFlag { get; set; }

        /// <summary>
        /// Set when refinement lifts a drawn item to rate 3 or more; OnSelected clears it and hides
        /// the ray.
        /// </summary>
        [JsonProperty]
        public bool NeedClick { get; set; }//表明材料所在区域还有多的材料需要点击

        /// <summary>
        /// Id of a building that OnDestroy removes along with this item; 0 means no link.
        /// </summary>
        [JsonProperty]
        public int PackBuilding { get; set; }
        /// <summary>
        /// 空闲数量
        /// </summary>
        public int FreeCount { get { return this.Lock.FreeCount; } }
        /// <summary>
        /// 腐烂速度
        /// </summary>
        public float RotSpeed { get; private set; }
        /// <summary>
        /// 已经在仓库中
        /// </summary>
        public bool Add2Warehouse { get; set; }
        /// <summary>
        /// 重写可管理
        /// </summary>
        public override bool Actable { get { return base.Actable && this.BeFound; } }
        //是否是法宝
        public bool IsFaBao { get { return Fabao != null; } }
        /// <summary>
        /// When true, ElementKind and GetDesc read from EsotericaMgr instead of the item's own
        /// fields.
        /// </summary>
        public bool IsEsoterica { get { return !string.IsNullOrEmpty(EsotericaID); } }
        //设置元素属性
        public void SetElementKind(g_emElementKind kind)
        {
            m_mElementKind = kind;
        }
        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Thing data)
        {
            //存档读取物品后加载法宝数据
            if (this.Fabao != null)
            {
                // The fabao gets this item passed back after load, because it is saved as separate
                // data.
                this.Fabao.LoadInit(this);
            }
        }
        public void FixItem()
        {
            //地图上 但是没有搬运指令
            if (SpaceThing == null && !WorldMgr.Instance.IsLoading)
            {
                // Queues hauling only for items outside any SpaceThing, and never while the world
                // is loading.
                AddCommandIfNotExist("Carry", new object[0]);
            }
        }
        public override g_emElementKind ElementKind
        {
            get
            {
                if (IsEsoterica)
                {
                    return EsotericaMgr.Instance.GetEsoterica(EsotericaID).Element;
                }
                return m_mElementKind;
            }
        }
        //是否可食用
        public bool EatAble()
        {
            // Food counts as edible when the sum of its four values is positive or when it has a
            // modifier, mood or damage entry; e.g. Nutrition 0, Water -5, FunAddion 10 sums to 5,
            // so the item is edible. Because && binds tighter than ||, each null check pairs only
            // with its own Count test.
            if (def.Item.Food != null)
            {
                if (def.Item.Food.Nutrition + def.Item.Food.Water + def.Item.Food.PracticeNutrition + def.Item.Food.FunAddion > 0
                || !string.IsNullOrEmpty(def.Item.Food.Modifier) || def.Item.Food.Moods != null && def.Item.Food.Moods.Count > 0 || def.Item.Food.Damages != null && def.Item.Food.Damages.Count > 0)
                {
                    return true;
                }
            }
            //灵药
            if (def.Item.Elixir != null)
            {
                // An elixir counts as edible when any listed gain is positive, BodyType is
                // nonzero, or a modifier or recovery entry exists.
                if (def.Item.Elixir.Ling > 0f || def.Item.Elixir.ZhuJi > 0f || def.Item.Elixir.TreeExp > 0
                || def.Item.Elixir.BodyType != 0 || def.Item.Elixir.Reborn > 0 || !string.IsNullOrEmpty(def.Item.Elixir.Modifier) || def.Item.Elixir.RecoveryLable != null && def.Item.Elixir.RecoveryLable.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        //灵石器凝练
        public bool SoulCrystalYouPowerUp(float badd = 0f)
        {
            // Rate 12 is the ceiling for this refinement; the ling refinement below has no such
            // cap.
            if (this.Rate >= 12)
            {
                return false;
            }
            // Success chance is (0.9+badd)^(Rate+YouPower); e.g. Rate 3, YouPower 2, badd 0 gives
            // 0.9^5 ≈ 0.59. A success raises both terms, so the next try uses the exponent 7,
            // about 0.48.
            float num = Mathf.Pow(0.9f + badd, this.Rate + this.YouPower);
            if (World.RandomRate(num))
            {
                ItemThing item = null;
                // Only one unit is upgraded: a stack splits off one piece, drops it at this cell
                // and draws a fly line from the stack to it.
                if (this.Count == 1)
                {
                    item = this;
                }
                else
                {
                    item = this.Split(1);
                    base.map.DropItem(item, this.Key, true, true, true, false, 0f);
                    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Effect/System/FlyLine")) as GameObject;
                    FlyLineRender component = gameObject.GetComponent<FlyLineRender>();
                    component.Begin(this.Pos, item.Pos, 0.2f);
                }
                item.YouPower++;
                item.Rate++;
                if (item.View != null)
                {
                    // The ray and NeedClick are set only for a drawn item reaching rate 3 or more.
                    if (item.Rate >= 3)
                    {
                        item.View.ShowItemRay(new Color?(GameDefine.GetRateColor(item.Rate)));
                        item.NeedClick = true;
                    }
                }
                GameWatch.Instance.PlayUIAudio("Sound/ding");
                return true;
            }
            return false;
        }
        //灵石器凝练
        public bool SoulCrystalLingPowerUp(float badd = 0f)
        {
            // Needs positive Accommodate; the chance uses the same exponent as the you refinement,
            // so earlier YouPower gains lower it.
            if (this.Accommodate <= 0f)
            {
                return false;
            }
            float num = Mathf.Pow(0.9f + badd, this.Rate + this.YouPower);
            if (World.RandomRate(num))
            {
                ItemThing item = null;
                if (this.Count == 1)
                {
                    item = this;
                }
                else
                {
                    item = this.Split(1);
                    base.map.DropItem(item, this.Key, true, true, true, false, 0f);
                    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Effect/System/FlyLine")) as GameObject;
                    FlyLineRender component = gameObject.GetComponent<FlyLineRender>();
                    component.Begin(this.Pos, item.Pos, 0.2f);
                }
                item.LingPower++;
                // A fabao gains 10% MaxLing (e.g. 100 becomes 110); other items get a flat +5
                // AccommodateAddv.
                if (item.IsFaBao)
                {
                    float property = item.Fabao.GetProperty(g_emFaBaoP.MaxLing);
                    item.Fabao.SetProperty(g_emFaBaoP.MaxLing, property * 1.1f);
                }
                else
                {
                    item.AccommodateAddv += 5f;
                }
                GameWatch.Instance.PlayUIAudio("Sound/ding");
                return true;
            }
            return false;
        }
        //跟随此物品的装备
        public void AddEquiptData(string name, float addv, float addp)
        {
            // The list is created on first use.
            if (this.EquptData == null)
            {
                this.EquptData = new List<ItemEquptData>();
            }
            this.EquptData.Add(new ItemEquptData
            {
                name = name,
                addv = addv,
                addp = addp
            });
        }
        protected override void OnChangeCount(int add)
        {
            // The warehouse gets the delta only for found items already registered with it, and
            // not during loading.
            if (this.BeFound && !WorldMgr.Instance.IsLoading && this.Add2Warehouse)
            {
                base.map.World.Warehouse.ChangeItemCount(this, add);
            }
        }
        //如果是装备 获取品阶颜色
        public Color? GetEquptColor()
        {
            // Art items return null. Others use the main material's ColorWhenBeMain when made from
            // stuff, else the def color.
            if (!SArt)
            {
                if (this.StuffDef != null)
                {
                    return new Color?(this.StuffDef.Item.BeMaterial.ColorWhenBeMain);
                }
                return this.def.Color;
            }
            return null;
        }

        protected override void OnPickUp()
        {
            if (View != null) View.PickUp();
        }
        public void SetQuality(float q)
        {
            this.Quality = q;
        }
        public void InitEsoterica(EsotericaData e)
        {
            // Name, element and full quality come from the esoterica record; the rate depends on
            // whether the record is a system one.
            EsotericaID = e.Name;
            m_szName = e.DisplayName;
            m_mElementKind = e.Element;
            Quality = 1f;
            if (e.IsSys)
            {
                // System esoterica get 9 plus the ceiling of a level drawn from GLevel divided by
                // 6.
                Rate = 9 + Mathf.CeilToInt((float)(GameDefine.RandomGLevelFromGongLevel(e.GLevel) / 6));
            }
            else
            {
                // Non-system esoterica get 7 plus LvL; e.g. LvL 3 gives Rate 10.
                Rate = 7 + e.LvL;
            }
        }
        public float GetQualityEquipValue()
        {
            // Art items use a fixed 1.2. Otherwise the value falls by half the quality gap:
            // Quality 0.6 gives 1 - 0.4*0.5 = 0.8, and Quality 0 gives 0.5.
            if (this.IsArt) return 1.2f;
            return 1f - (1f - Quality) * 100 * 0.005f;
        }
        //初始化法宝
        public void InitFabao(ItemThing oitem, g_emItemLable kind, float lingfix = 1f, float Qualityadd = 0f, float godrate = 1f)
        {
            // The rate is the source rate plus a map lookup on the source's ling scaled by
            // lingfix; e.g. Rate 10 plus a lookup of 3 gives 13, and failing the godrate roll
            // clamps it to 11.
            float _v = oitem.LingV * lingfix;
            int _nRate = oitem.Rate + (int)GameDefine.GetValueByMap(GameDefine.Ling2FabaoRate, _v);
            //直接生成法宝 品阶不能大于12 除非创世仙器
            if (_nRate >= 12 && !World.RandomRate(godrate))
            {
                _nRate = 11;
            }
            InitFabao(_nRate, oitem.def, oitem.StuffDef == null ? null : oitem.StuffDef.Name, oitem.GetName(), kind, Qualityadd, oitem.GetEquptMod(), oitem.ElementKind);
            // Set after Init, so the source item's display name wins over anything Init stored.
            this.Fabao.OName = oitem.GetName();
        }

        protected override void OnSetActable(bool b)
        {
            // Becoming actable also marks the item found, which registers it with the warehouse;
            // losing actability shows the ban icon.
            if (b)
            {
                FoundMe();
                if (View != null) View.RemoveIcon();
            }
            else
            {
                if (View != null) View.SetIcon("res/Sprs/ui/icon_ban");
            }
        }
        public void InitFabao(int rate, ThingDef odef, string stuffname, string oname, g_emItemLable kind, float Qualityadd = 0f, string mod = null, g_emElementKind elementkind = g_emElementKind.None)
        {
            ThingDef _stuff = null;
            // The stuff def is looked up by name, and a null or empty name leaves it null.
            if (!string.IsNullOrEmpty(stuffname)) _stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, stuffname);
            InheritDataFromMade(_stuff, 1, 0f, null, Qualityadd);
            // Element and rate are assigned after InheritDataFromMade, so the values passed in
            // here replace whatever inheriting set.
            this.m_mElementKind = elementkind;
            this.Rate = rate;
            this.Fabao = new FabaoData();
            this.Fabao.Init(this, odef, stuffname, kind);
            // With no mod name given, the source def's equip ModPath is used when that def has
            // Equip data.
            if (string.IsNullOrEmpty(mod) && odef.Item != null && odef.Item.Equip != null)
            {
                SetEquptMod(odef.Item.Equip.ModPath);
            }
        }
        protected override void OnInheritFromStuff(ThingDef stuff, int stuffcount, List<ItemGroup> costitem, bool makeart = true)
        {
            // The def's element is the default; a main material whose element is not None replaces
            // it below.
            m_mElementKind = def.ElementKind;
            if (def.Item.Equip != null)
            {
                AttackSpeed = def.Item.Equip.AttackSpeed;
                LingShield = def.Item.Equip.ArmorLingShield;
                TempMaxAdd = def.Item.Equip.TemperatureMaxAdd;
                TempMinAdd = def.Item.Equip.TemperatureMinAdd;
                if (stuff != null && stuff.Item.BeMaterial != null)
                {
                    // Attack speed gains the material bonus only when the base is positive, so
                    // non-attacking gear stays at 0.
                    if (AttackSpeed > 0) AttackSpeed += stuff.Item.BeMaterial.AttackSpeedWhenBeMain;
                    // Material bonuses are scaled by the def's PropertyScaleFromStuff; e.g. base
                    // LingShield 10, material 20, scale 0.5 gives 20.
                    LingShield += stuff.Item.BeMaterial.LingShieldWhenBeMain * def.Item.Equip.PropertyScaleFromStuff;
                    TempMaxAdd += stuff.Item.BeMaterial.TemperatureMaxAddWhenBeMain * def.Item.Equip.PropertyScaleFromStuff;
                    TempMinAdd += stuff.Item.BeMaterial.TemperatureMinAddWhenBeMain * def.Item.Equip.PropertyScaleFromStuff;
                }
            }
            if (stuff != null)
            {
                m_szName = ThingMgr.Instance.GetSpecialRandomName(def, stuff);
                // When no special name exists, the material's NamePrefix is put before the def
                // name.
                if (m_szName == null && stuff.Item.BeMaterial != null)
                {
                    m_szName = stuff.Item.BeMaterial.NamePrefix + def.ThingName;
                }
                if (stuff.ElementKind != g_emElementKind.None)
                {
                    m_mElementKind = stuff.ElementKind;
                }
            }
            //做神器
            if (!WorldMgr.Instance.IsLoading && IsArt && makeart)
            {
                var _artd = ThingMgr.Instance.RandomArtData(def.Name);
                SetArtData(_artd);
            }
        }
        //神器品质
        public void SetArtData(ArtItemDef.ArtItemData artdata)
        {
            if (artdata != null)
            {
                //是否替换道具 替换的道具只有名称描述等信息 基础属性还是原道具的
                if (string.IsNullOrEmpty(artdata.NewItem))
                {
                    // In-place art: the rate gains half the material rate (integer division, e.g.
                    // material Rate 5 adds 2), and non-art items get a random quality from 0.9 to
                    // 1.
                    if (StuffDef != null)
                    {
                        Rate += StuffDef.Rate / 2;
                    }
                    SetName(artdata.Name);
                    SetDesc(artdata.Desc);
                    SetEquptMod(artdata.Mod);
                    if (!IsArt)
                        Quality = World.RandomRange(0.9f, 1f);
                }
                else
                {
                    // Replacement art: the cell is saved, the item is picked up, its def is
                    // swapped and its stats re-derived, and the item is put back only if the saved
                    // key was positive.
                    var gidx = Key;
                    PickUp();
                    ThingDef _def = ThingMgr.Instance.GetDef(g_emThingType.Item, artdata.NewItem);
                    ChangeDef(_def);
                    OnInheritFromStuff(StuffDef, 0, null, false);
                    // The name is cleared first so that re-inheriting leaves no material-based
                    // name behind before the art name is set.
                    SetName(null);
                    SetName(artdata.Name);
                    SetDesc(artdata.Desc);
                    SetEquptMod(artdata.Mod);
                    if (StuffDef != null)
                    {
                        Rate += StuffDef.Rate / 2;
                    }
                    if (gidx > 0)
                    {
                        SetPostion(gidx);
                    }
                }
                // Marked as art on both paths, which makes GetEquptColor return null.
                SArt = true;
            }
        }
        public override string GetDesc()
        {
            if (IsEsoterica)
            {
                // Esoterica descriptions come from their record, not from the def.
                return EsotericaMgr.Instance.GetEsoterica(EsotericaID).Desc;
            }
            if (def.Item.Lable == g_emItemLable.Food || def.Item.Lable == g_emItemLable.Other)
            {
                // Food and Other items can carry a special description looked up by their current
                // name; an empty result falls through to the default.
                var v = ThingMgr.Instance.GetSpecialNameDesc(GetName());
                if (!string.IsNullOrEmpty(v)) return v;
            }
            return base.GetDesc();
        }
        public void FoundMe()
        {
            // Repeated calls do nothing, and the warehouse add is also guarded by Add2Warehouse so
            // it happens at most once.
            if (BeFound) return;
            BeFound = true;
            SetActable(true);
            if (!Add2Warehouse)
            {
                map.World.Warehouse.AddItem(this);
                Add2Warehouse = true;
            }
        }
        protected override void OnStep(float dt)
        {
            // Rotting runs only for items on the ground and outside any bag.
            if (!AtG) return;
            //是否在背包里
            if (this.InWhoseBag > 0)
            {
                return;
            }
            // Reset each step so it reads 0 whenever the item has no rot data or its rot speed is
            // zero.
            RotSpeed = 0;
            //腐烂
            RotData rot = def.Item.Rot;
            if (rot == null) return;
            if (rot.RotSpeed == 0f) return;
            float _tmp = map.GetTemperature(Key);
            float _ling = map.GetLing(Key);
            bool _protected = false;
            // Protection margin: temperature above TempMin, or the ling shortfall below LingMax
            // divided by 10, whichever is larger; a value of 0 or less means the item is
            // protected.
            float _tmp_prote = _tmp - rot.TempMin;
            float _ling_prote = (rot.LingMax - _ling) / 10f;
            float _rot_prote = Mathf.Max(_tmp_prote, _ling_prote);
            if (_rot_prote <= 0) _protected = true;
            // Very cold (at or below min(0, TempMin)) or very high ling (at or above max(500,
            // LingMax)) also protects the item.
            if (_tmp <= Mathf.Min(0, def.Item.Rot.TempMin) || _ling >= Mathf.Max(500f, def.Item.Rot.LingMax)) _protected = true;
            if (RotStartDay > 0)
                RotStartDay -= dt;
            // Rotting waits for the start delay to run out and pauses while any unit is locked.
            if (RotStartDay <= 0 && Lock.LockCount == 0)
            {
                // E.g. RotSpeed 1, TempMin 10, temp 30 gives 20; LingMax 100, ling 50 gives 5. The
                // max is 20, so the speed is 1.2. Protected items still lose 0.001 per unit of
                // time.
                float _speed = rot.RotSpeed * (1f + _rot_prote * 0.01f);
                if (_protected)
                {
                    RotSpeed = 0.001f;
                }
                else
                {
                    RotSpeed = Mathf.Max(_speed, 0.001f);
                }
                AddHealth(-RotSpeed * dt, g_emDamageSource.Rot);
            }
        }
        public override void OnSelected(bool select = true)
        {
            if (View != null)
            {
                if (NeedClick)
                {
                    // The ray is cleared only on the first selection after it was set.
                    NeedClick = false;
                    View.HideItemRay();
                }
            }
            base.OnSelected(select);
        }
        protected override void OnDeath(g_emDamageSource source)
        {
            // The cell key is kept before removal and used for every drop below.
            int _idx = Key;
            ThingMgr.Instance.RemoveThing(this, false);
            if (source == g_emDamageSource.Rot)
            {
                // Rot leaves the DestroyThing items marked with this def as their StuffDef, or
                // else adds 0.2 fertility to the cell.
                var rot = def.Item.Rot;
                if (!string.IsNullOrEmpty(rot.DestroyThing))
                {
                    var l = base.map.DropOriginalItems(rot.DestroyThing, 1, _idx);
                    if (l != null)
                    {
                        foreach (var item in l)
                        {
                            item.StuffDef = def;
                        }
                    }
                }
                else
                {
                    base.map.AddFertilityAddtion(_idx, 0.2f);
                }
            }
            if (!string.IsNullOrEmpty(EsotericaID))
            {
                // The esoterica record is dropped with its item.
                EsotericaMgr.Instance.RemoveEsoterica(EsotericaID);
            }
            //生成垃圾
            if (source == g_emDamageSource.Fire
            && def.Flammability != null && !string.IsNullOrEmpty(def.Flammability.FlameSpawnThingDef) && World.RandomRate(def.Flammability.FlameSpawnChance))
            {
                // Fire may leave debris, rolled with FlameSpawnChance.
                var _item = ItemRandomMachine.RandomItem(def.Flammability.FlameSpawnThingDef);
                if (_item != null)
                {
                    map.DropItem(_item, _idx, true, false, false, false, 0f);
                }
            }
        }

        protected override void OnPutToGround()
        {
            //如果没在仓库里
            if (SpaceThing == null)
            {
                // An item landing on a storage area's space is put into it automatically.
                SpaceThing s = map.Things.GetThingAtGrid(Key, g_emThingType.Space) as SpaceThing;
                if (s != null && s.ParentArea.def.IsStorage > 0)
                {
                    s.PutInThing(this);
                }
            }
            if (BeFound && !Add2Warehouse)
            {
                world.Warehouse.AddItem(this);
                Add2Warehouse = true;
            }
            // Any task mark is cleared once the item is on the ground.
            this.TaskFlag = 0;
        }

        public override float MaxLing
        {
            get
            {
                //道具的灵力以此为准
                if (def.LingMax > 0) return def.LingMax;
                // A def LingMax takes priority. A fabao has ling only while carried: base 100 with
                // an Npc bonus of 0.2 gives 120, and 0 on the ground.
                if (IsFaBao)
                {
                    if (InWhoseBag > 0)
                    {
                        Npc n = ThingMgr.Instance.FindThingByID(InWhoseBag) as Npc;
                        if (n != null)
                            return Fabao.GetProperty(g_emFaBaoP.MaxLing) * (1f + n.GetProperty("NpcFight_FabaoMaxLingAddP"));
                        return Fabao.GetProperty(g_emFaBaoP.MaxLing);
                    }
                    else
                        return 0f;
                }
                return base.MaxLing;
            }
        }
        //道具分割
        public ItemThing Split(int count, bool changecmd = true)
        {
            // Asking for the whole free stack while nothing is locked moves this item itself
            // rather than making a copy.
            GException.G_Assert(count <= FreeCount);
            if (count == FreeCount && Lock.LockCount == 0)
            {
                PickUp();
                return this;
            }
            var newthing = ThingMgr.Instance.AddItemThing(0, def.Name, map, count, false);
            newthing.m_szName = this.m_szName;
            newthing.Rate = this.Rate;
            newthing.m_fFlammability = this.m_fFlammability;
            newthing.m_nBeauty = this.m_nBeauty;
            newthing.m_nMaxHp = this.m_nMaxHp;
            newthing.StuffDef = this.StuffDef;
            // Ling moves in proportion, using Count before ChangeCount lowers it; e.g. LingV 90,
            // Count 3, split 1 moves 30.
            newthing.AddLing(this.LingV * count / this.Count);
            // The new piece gets the original's MaxHp as its Hp, so damage on the stack does not
            // carry over.
            newthing.Hp = this.MaxHp;
            AddLing(-this.LingV * count / this.Count);
            ChangeCount(Count - count, false);
            if (BeFound) newthing.FoundMe();
            //分割后的道具如果已安排了物流 则修改物流的数量
            if (changecmd && IsValid && AtG)
            {
                // A pending Carry on this stack is reduced by the split amount.
                var m_Carry = CheckCommandSingle("Carry") as CommandCarry;
                if (m_Carry != null)
                {
                    m_Carry.AddCount(-count);
                }
            }
            return newthing;
        }
        public override void OnInit(ThingDef def, bool load = false)
        {
            //腐烂开始时间
            RotData rot = def.Item.Rot;
            if (rot != null)
            {
                // DaysToRotStart is scaled by 600 into the units OnStep counts down with dt; e.g.
                // 2 days gives 1200.
                this.RotStartDay = rot.DaysToRotStart * 600f;
            }
            // Fresh items derive their stats without a material; loaded ones keep their saved
            // values.
            if (!WorldMgr.Instance.IsLoading && !load) OnInheritFromStuff(null, 0, null);
            TagData.SetTag("_Lable" + def.Item.Lable.ToString(),1);
        }

        public override void OnDraw(bool frist)
        {
            if (frist)
            {
                // Fabao items use their own template and take their texture from the def of their
                // source item.
                View = ObnoVo.ResourceLoader.Inst.NewGameObject(IsFaBao ? "Item/ItemFabaoTemplate" : "Item/ItemTemplate").GetComponent<ItemView>();
                string s = def.TexPath;
                if (IsFaBao)
                {
                    ThingDef fdef = ThingMgr.Instance.GetDef(g_emThingType.Item, Fabao.Oitem);
                    s = fdef.GetTexPath();
                }
                View.Init(this);
                View.InitItem(this, s);
                if (ActDisable)
                    View.SetIcon("res/Sprs/ui/icon_ban");
            }
            // The position is refreshed on every draw, not only the first.
            View.transform.position = Pos;
        }

        public override void OnClearDraw()
        {
            if (this.View != null)
            {
                // View is set to null so later null checks skip the released view.
                this.View.Leave();
                this.View = null;
            }
        }

        protected override void OnDestroy()
        {
            // A linked building is removed with the item and the link reset to 0.
            if (this.PackBuilding > 0)
            {
                BuildingThing b = ThingMgr.Instance.FindThingByID(this.PackBuilding) as BuildingThing;
                if (b != null)
                {
                    ThingMgr.Instance.RemoveThing(b, true);
                }
                this.PackBuilding = 0;
            }
            // Dropping the count to 0 goes through ChangeCount, so count-change handling such as
            // the warehouse update runs here too.
            ChangeCount(0, true);
        }
        public override string GetDebugLog()
        {
            return base.GetDebugLog() + string.Format("\nRotStart:{0}", RotStartDay);
        }
    }
}
