/*
 * Holds the saved combat stats of one fabao item: a stat table keyed by the integer value of
 * g_emFaBaoP, plus its kind, source item name, trail id and a growth counter. Init builds the
 * table once. It sums percentage and flat bonuses from the stuff's and the item's physical labels
 * and applies them to the kind's base table. It then jitters each stat at random, puts floors on
 * the motion stats and scales the rest by the owning ItemThing's grade, quality and art flag.
 * Owner is not serialized, so LoadInit must set it after loading, before GetBaseValue is used.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Fight;

namespace ObnoVo
{
    /// <summary>
    /// With OptIn, only [JsonProperty] members are written, so _oitemdegf and Owner must be rebuilt
    /// at runtime.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FabaoData
    {
        /// <summary>
        /// Cache for OitemDef, filled on first read.
        /// </summary>
        ThingDef _oitemdegf = null;

        [JsonProperty]
        public Dictionary<int, float> PS = new Dictionary<int, float>();

        [JsonProperty]
        public g_emItemLable Kind
        {
            get;
            private set;
        }

        [JsonProperty]
        public string Oitem
        {
            get;
            private set;
        }

        [JsonProperty]
        public bool IsFighting
        {
            get;
            set;
        }

        [JsonProperty]
        public int TrailID
        {
            get;
            private set;
        }

        [JsonProperty]
        public string OName
        {
            get;
            set;
        }

        [JsonProperty]
        public int GodCount
        {
            get;
            private set;
        }

        public ItemThing Owner
        {
            get;
            private set;
        }

        public ThingDef OitemDef
        {
            get
            {
                // The lookup runs only while the cache is null and Oitem is set, so a null result
                // from GetDef is looked up again on the next read.
                if (_oitemdegf == null && !string.IsNullOrEmpty(Oitem))
                {
                    _oitemdegf = ThingMgr.Instance.GetDef(g_emThingType.Item, Oitem);
                }
                return _oitemdegf;
            }
        }

        public void LoadInit(ItemThing it)
        {
            Owner = it;
        }

        public void AddGodCount(int c = 1)
        {
            // c defaults to 1, and the new total is then passed to the achievement check.
            GodCount += c;
            // 用附加属性进入超级法宝检测
            GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.FabaoGod, GodCount);
        }

        public float GetGodAddtion()
        {
            // Returns a multiplier of 1 for zero or negative counts, otherwise 1 + 0.1 per count;
            // for example, 3 gives 1.3.
            if (GodCount <= 0) return 1;
            return 1 + GodCount * 0.1f;
        }


        /// <summary>
        /// Uses the same floors and multipliers as Init, but always reads FightFaBaoBaseP whatever
        /// Kind is, and adds no label bonuses or random jitter. Owner must be set.
        /// </summary>
        public float GetBaseValue(g_emFaBaoP p)
        {
            // Grade multiplier: Rate 4 gives 0.5 + 0.6 = 1.1, and Rate 12 gives 0.5 + 1.8 + 0.75 =
            // 3.05.
            float fRate = 0.5f + 0.15f * Owner.Rate;
            if (Owner.Rate >= 12)
            {
                fRate += 0.75f;
            }
            // Quality multiplier: quality 1 gives 1.0 and quality 2 gives 1.5.
            float fQRate = 0.5f + Owner.GetQuality() * 0.5f;
            float fArtRate = Owner.IsArt ? 1.2f : 1;
            var raw = FightDefine.FightFaBaoBaseP;
            // The dictionary indexer throws KeyNotFoundException if p has no base entry.
            float defv = raw[p];
            // Scale, AttackRate, RotSpeed and MoveSpeed only get a floor, and TailLenght is
            // returned as is, so none of them scale with grade or quality.
            if (p == g_emFaBaoP.Scale)
            {
                return UnityEngine.Mathf.Max(defv , 0.4f);
            }
            if (p == g_emFaBaoP.AttackRate)
            {
                return UnityEngine.Mathf.Max(defv , 0.2f);
            }
            if (p == g_emFaBaoP.RotSpeed)
            {
                return UnityEngine.Mathf.Max(defv , 80);
            }
            if (p == g_emFaBaoP.MoveSpeed)
            {
                return UnityEngine.Mathf.Max(defv, 10);
            }
            if (p == g_emFaBaoP.TailLenght)
            {
                return defv;
            }
            // Every other stat is scaled by grade × quality × art, with a floor of 0.4. For
            // example, Rate 4, quality 1 and not art give 10 × 1.1 = 11.
            return defv * UnityEngine.Mathf.Max(0.4f,fRate * fQRate * fArtRate);
        }

        // 初始化法宝属性
        public void Init(ItemThing it, ThingDef oitemdef, string oStuffname, g_emItemLable kind)
        {
            Oitem = oitemdef.Name;
            Owner = it;
            Kind = kind;
            Dictionary<g_emFaBaoP, float> raw = null;
            // Only FightFabao and TreasureFabao have base tables; any other kind leaves raw null
            // and fails the assertion.
            switch (kind)
            {
                case g_emItemLable.FightFabao:
                    raw = FightDefine.FightFaBaoBaseP;
                    break;
                case g_emItemLable.TreasureFabao:
                    raw = FightDefine.TreasureFabaoBaseP;
                    break;
            }
            GException.G_Assert(raw != null);
            // Maps a stat id to [sum of Addp, sum of Addv]. Stuff labels and item labels add into
            // the same entry.
            Dictionary<int, float[]> ps = new Dictionary<int, float[]>();
            //附加属性
            //成色
            if (!string.IsNullOrEmpty(oStuffname))
            {
                ThingDef stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, oStuffname);
                if (stuff.Item.PhysicalLables != null)
                {
                    foreach (var pm in stuff.Item.PhysicalLables)
                    {
                        // Label names that resolve to no PhysicalLableDef are skipped.
                        PhysicalLableDef lable = ThingMgr.Instance.GetPhysicalLable(pm);
                        if (lable != null)
                        {
                            if (lable.Effects != null)
                            {
                                foreach (var a in lable.Effects)
                                {
                                    if (!ps.ContainsKey((int)a.Kind))
                                    {
                                        ps[(int)a.Kind] = new float[2];
                                    }
                                    ps[(int)a.Kind][0] += a.Addp;
                                    ps[(int)a.Kind][1] += a.Addv;
                                }
                            }
                        }
                    }
                }
            }
            //自身
            if (oitemdef.Item.PhysicalLables != null)
            {
                foreach (var pm in oitemdef.Item.PhysicalLables)
                {
                    PhysicalLableDef lable = ThingMgr.Instance.GetPhysicalLable(pm);
                    if (lable != null)
                    {
                        if (lable.Effects != null)
                        {
                            foreach (var a in lable.Effects)
                            {
                                if (!ps.ContainsKey((int)a.Kind))
                                {
                                    ps[(int)a.Kind] = new float[2];
                                }
                                ps[(int)a.Kind][0] += a.Addp;
                                ps[(int)a.Kind][1] += a.Addv;
                            }
                        }
                    }
                }
            }
            //气质
            float fRate = 0.5f + 0.15f * Owner.Rate;
            if (Owner.Rate >= 12)
            {
                fRate += 0.75f;
            }
            float fQRate = 0.5f + Owner.GetQuality() * 0.5f;
            float fArtRate = Owner.IsArt ? 1.2f : 1;
            foreach (var kv in raw)
            {
                float t = kv.Value;
                if (ps.ContainsKey((int)kv.Key))
                {
                    // The percentage applies before the flat bonus: base 10, Addp 0.2 and Addv 3
                    // give 10 × 1.2 + 3 = 15.
                    t = t * (1 + ps[(int)kv.Key][0]) +
                               ps[(int)kv.Key][1];
                }
                // A random factor between 0.75 and 1.15 is applied after the bonuses and before
                // the floors, so two items built from the same inputs differ.
                t *= World.RandomRange(0.75f, 1.15f);
                if (kv.Key == g_emFaBaoP.Scale)
                {
                    this.PS[(int)kv.Key] = UnityEngine.Mathf.Max(t , 0.4f);
                    continue;
                }
                else if (kv.Key == g_emFaBaoP.AttackRate)
                {
                    this.PS[(int)kv.Key] = UnityEngine.Mathf.Max(t , 0.2f);
                    continue;
                }
                else if (kv.Key == g_emFaBaoP.RotSpeed)
                {
                    this.PS[(int)kv.Key] = UnityEngine.Mathf.Max(t , 80);
                    continue;
                }
                else if (kv.Key == g_emFaBaoP.MoveSpeed)
                {
                    this.PS[(int)kv.Key] =UnityEngine.Mathf.Max(t , 10);
                    continue;
                }
                else if (kv.Key == g_emFaBaoP.TailLenght)
                {
                    this.PS[(int)kv.Key] = t;
                    continue;
                }
                // Uses the same formula as GetBaseValue, applied to the bonused and jittered
                // value.
                this.PS[(int)kv.Key] = t * UnityEngine.Mathf.Max(0.4f,fRate * fQRate * fArtRate);
            }
            if (kind == g_emItemLable.TreasureFabao)
            {
                //鉴宝术不支持超级法宝，最多只能有两个附加属性

                int cc = 1;
                // The chance of a second extra property grows with quality and with the grade
                // multiplier fRate.
                if (World.RandomRate(Owner.GetQuality() / 3 + fRate-1))
                {
                    cc = 2;
                }
                for (int i = 0; i < cc; i++)
                {
                    // The first roll passes the hash of the item name, and any second roll passes
                    // 0.
                    string propertykind = PropertyMgr.Instance.RandomProperty(i == 0 ? oitemdef.Name.GetHashCode() : 0);
                    // Size of the extra property: (0.01 + quality × 0.1) × art × fRate × a random
                    // factor between 0.7 and 1.3.
                    Owner.AddEquiptData(propertykind, 0, ((0.01f + Owner.GetQuality() * 0.1f)*fArtRate) * fRate * World.RandomRange(0.7f, 1.3f));
                }
            }

            // Only fight fabaos get a trail id; treasure fabaos keep TrailID at its default.
            if (kind == g_emItemLable.FightFabao)
            {
                MakeTrailID();
            }
        }

        /// <summary>
        /// Items with Rate below 8, or with no element, roll World.RandomRange(6, 9); if they have
        /// an element, an 80% roll then sets the id to the element value minus 1. Items with Rate 8
        /// or more and an element get roll × 10 + element; for example, roll 2 and element 3 give
        /// 23.
        /// </summary>
        void MakeTrailID()
        {
            //品级不够就是单色，或者无属性
            if (Owner.Rate < 8 || Owner.ElementKind == g_emElementKind.None)
            {

                this.TrailID = World.RandomRange(6, 9); ;
                if (Owner.ElementKind != g_emElementKind.None && World.RandomRate(0.8f))
                {
                    this.TrailID = (int)Owner.ElementKind - 1;
                }
            }
            else if (Owner.ElementKind != g_emElementKind.None)
            {
                this.TrailID = (World.RandomRange(1, 5) * 10) + (int)Owner.ElementKind;
            }
        }



        /// <summary>
        /// Returns 0 for a stat that is not stored. Only AttackPower gets the GodCount multiplier,
        /// and it is applied on read, so PS keeps the unboosted value.
        /// </summary>
        public float GetProperty(g_emFaBaoP p)
        {
            float v = 0;
            PS.TryGetValue((int)p, out v);
            if(p == g_emFaBaoP.AttackPower)
            {
                v *= GetGodAddtion();
            }
            return v;
        }

        /// <summary>
        /// Overwrites the stored value; for AttackPower, GetProperty still applies the GodCount
        /// multiplier on read.
        /// </summary>
        public void SetProperty(g_emFaBaoP p, float v)
        {
            PS[(int)p] = v;
        }
    }
}
