/*
 * Keeps one NPC's social state toward other NPCs: named relationships, stacked favour labels,
 * interaction cooldowns with a cached affinity, and a list of relative names, some invented and
 * some bound to real NPCs. Relationship membership lives in two mirrored indexes, by relation name
 * and by NPC, which AddRelationShip and RemoveRelationShip update together; definition links can
 * make these calls recurse into the other NPC's NpcRelation. Favour is held per other NPC as lists
 * of labels; Step ages them about once per game second for player NPCs and folds their values into
 * the displayed favour. InteractiveToNpc rolls an interaction kind from the social level, applies
 * it to both NPCs, and may start a fight, a talk job or a new Fancy relation. GetSaveData writes
 * NPCs as IDs and AfterLoad resolves them back through ThingMgr, while non-Wisdom races skip most
 * relationship work.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ObnoVo
{
    /// <summary>
    /// 关系
    /// </summary>
    public class NpcRelation
    {
        /// <summary>
        /// Favour held toward one other NPC. With opt-in serialization only the JsonProperty fields
        /// are saved, so Value is never stored and is always recomputed from BaseValue and
        /// AddValue.
        /// </summary>
        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        /// <summary>
        /// npc彼此间关系数值
        /// </summary>
        public class NpcRelationData
        {
            /// <summary>
            /// Handle made with ExParam.Create; Step and RemoveFavour resolve it with
            /// Get&lt;Npc&gt;() to reach the other NPC's be-favour records.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute]
            public ExParam npc;
            /// <summary>
            /// Long-term favour. Each Step moves it by the CurValue sum scaled by elapsed time,
            /// clamped to -100..100. CurValue is the summed value of labels with a nonzero
            /// Duration, and AddValue the sum for Duration-0 labels; Step recomputes both from
            /// scratch each run.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute]
            //只有显示的好感
            public float BaseValue;
            /// <summary>
            /// 每秒会下降的好感
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute]
            public float CurValue;
            /// <summary>
            /// 时时 此次交互临时增加的好感度
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute]
            public float AddValue;
            /// <summary>
            /// Keyed by favour definition name; each list is a stack of label instances of that
            /// definition, capped at the definition's MaxStack by AddFavour. A list can stay in the
            /// dictionary after it has been emptied.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute]
            /// <summary>
            /// 数值存储对象
            /// </summary>
            public Dictionary<string, List<FavourLable>> FavourLables = new Dictionary<string, List<FavourLable>>();

            /// <summary>
            /// Displayed favour: long-term part plus the Duration-0 overlay, clamped. For example,
            /// BaseValue 90 and AddValue 25 give 100. GetSocialContactLevel buckets this value, and
            /// Step passes it to GetRealDef.
            /// </summary>
            public float Value
            {
                get
                {
                    return Mathf.Clamp(BaseValue + AddValue, -100, 100);
                }
            }

            /// <summary>
            /// 数值签
            /// </summary>
            public class FavourLable
            {
                //对方实体
                public ExParam npc;

                /// <summary>
                /// 数值定义
                /// </summary>
                public NpcFavourDef def;

                /// <summary>
                /// 已保持时间 s
                /// </summary>
                public float KeepTime;

                /// <summary>
                /// 扩展内容
                /// </summary>
                public string ExTxt;
            }
        }

        /// <summary>
        /// 名字记录
        /// </summary>
        public class NpcRelationCache
        {
            /// <summary>
            /// Relation name of the entry. Lookups compare it with names such as "Spouse", "Child"
            /// and "Parent", and GetRandomRelationName passes it to GetRelationDef.
            /// </summary>
            public string R;
            /// <summary>
            /// Name parts. GetRandomRelationName appends PName and then SName after the relation
            /// title; ChangePName rewrites PName for the father and children entries.
            /// </summary>
            public string PName;
            public string SName;
            /// <summary>
            /// GetNameCacheData matches on this unless it is asked with g_emNpcSex.None.
            /// </summary>
            public g_emNpcSex Sex;
            /// <summary>
            /// 是否是年轻的
            /// </summary>
            public int Y;
            /// <summary>
            /// 与产生种子含义不同 表示是否有人绑定 0无 其他表示有
            /// </summary>
            public int Seed;
            /// <summary>
            /// AddRelationShip stores the bound NPC's ID here. CleanNpcMask resets it to 0 but
            /// keeps the entry's name and Seed. Y is 0 or 1: InitCache rolls it, AddRelationShip
            /// sets it from comparing ages, and GetRandomRelationName passes Y &lt;= 0 as a flag.
            /// </summary>
            public int ID; //真实的npc 指针
        }

        /// <summary>
        /// 关系管理器
        /// </summary>
        private NpcPropertyMgr Mgr;

        /// <summary>
        /// 最后计算时间
        /// </summary>
        float lastupdate;

/// <summary>
/// 交互记录
/// </summary>
    public class NpcInteractiveData
    {
        /// <summary>
        /// 亲和度
        /// </summary>
        public float K;
        /// <summary>
        /// 下次交互时间
        /// </summary>
        public float nexttime;
    }
    /// <summary>
    /// 亲和度计算方式
    ///     1.初始亲和度等于我与他社交倾向均值（第一次*）
    ///     2.双方每项相同技能的【热爱】+0.1亲和度（双方都有的技能）
    ///     3.双方具有的相同性格特质+0.1亲和度
    ///     4.双方具有【对立性格特质】时 每项亲和度-0.2调整
    ///     5.双方具有【亲近特质】时 每项亲和度+0.2调整
    ///
    /// 取值限制在0到1区间
    /// </summary>
        public Dictionary <string, List<Npc>> m_mapRelationShips = new Dictionary<string, List<Npc>>();

        /// <summary>
        /// Reverse index of m_mapRelationShips (NPC to relation names). AddRelationShip,
        /// RemoveRelationShip, AfterLoad, RemoveNpcRelationShip and BeRobBody keep it in step with
        /// the forward map; GetRelationShip and GetMaxRelationLevel read it.
        /// </summary>
        Dictionary<Npc, List<string>> m_mapRelationShipByNpc = new Dictionary<Npc, List<string>>(); //让我对npc的关系列表

        /// <summary>
        /// Favour definition name to the NPCs who hold a label of that definition toward me. Other
        /// NPCs fill it through AddBeFavour and RemoveBeFavour: on their first label of the
        /// definition, and when their stack empties, if the definition's RecordBeFavour is
        /// positive.
        /// </summary>
        Dictionary<string, List<Npc>> m_mapBeFavour = new Dictionary<string, List<Npc>>(); //让我对npc的关系列表
        /// <summary>
        /// 与每个npc的交互表
        /// </summary>
        Dictionary<int, NpcInteractiveData> NpcInteractiveList = new Dictionary<int, NpcInteractiveData>(); //每个人的标签实例
        /// <summary>
        /// 角色好感列表
        /// </summary>
        public Dictionary<int, NpcRelationData> m_mapRelations = new Dictionary<int, NpcRelationData>(); //每个人的标签实例

        /// <summary>
        /// Entries with Seed 0 are free, for example those rolled by InitCache; nonzero Seed marks
        /// one bound to a real NPC by AddRelationShip. AfterLoad swaps in the loaded list.
        /// </summary>
        public List<NpcRelationCache> m_mapNameCache = new List<NpcRelationCache>(); //称呼列表缓存

        /// <summary>
        /// Mgr.me is read everywhere as the NPC that owns this data, so the manager must already
        /// have its NPC before most methods run.
        /// </summary>
        public NpcRelation(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
        }

        /// <summary>
        /// The interaction, favour and name-cache containers are handed to the save object as they
        /// are. The two NPC-valued maps are written as ID lists because AfterLoad must resolve the
        /// Npc objects again. Non-Wisdom NPCs stop after the first three containers, so no ships or
        /// be-favour are saved for them.
        /// </summary>
        public void GetSaveData(SaveLoad.SL_NpcPropertyMgr data)
        {
            SaveLoad.SL_NpcRelatiomData value = new SaveLoad.SL_NpcRelatiomData();
            data.RelationData = value;
            value.Interactive = NpcInteractiveList;
            value.Relation = m_mapRelations;
            value.Cache = m_mapNameCache;
            //非智慧人种关系数据没用
            if (Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                return;
            }
            // Only valid Wisdom-race NPCs are saved as IDs. A stale, no longer valid NPC still
            // left in a list is dropped here instead of being written.
            foreach (var item in m_mapRelationShips)
            {
                value.Ships[item.Key] = new List<int>();
                foreach (var npc in item.Value)
                {
                    if (!npc.IsValid)
                    {
                        // 在删除之前，NPC保存没清理掉里面的关系，清存档时发现了这个问题
                        continue;
                    }
                    //非智慧人种关系数据没用
                    if (npc.Race.RaceType != g_emNpcRaceType.Wisdom)
                    {
                        continue;
                    }
                    value.Ships[item.Key].Add(npc.ID);
                }
            }
            // Same filtering as above for the lists of NPCs who favour me.
            foreach (var item in m_mapBeFavour)
            {
                value.BeFavour[item.Key] = new List<int>();
                foreach (var npc in item.Value)
                {
                    if (!npc.IsValid)
                    {
                        continue;
                    }
                    //非智慧人种关系数据没用
                    if (npc.Race.RaceType != g_emNpcRaceType.Wisdom)
                    {
                        continue;
                    }
                    value.BeFavour[item.Key].Add(npc.ID);
                }
            }
        }

        //所有关系转移到自己身上
        public void Reborn()
        {
            // Wipes my own favour and relationships first. The loop below then calls
            // CleanNpcMask(me) on every active player NPC, so none of them keeps relations, favour
            // or bound name entries pointing at me.
            RemoveAllFavour();
            RemoveAllRelationShip();

            //出生的时候裁剪掉不是自己的世界
            List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            // GetPlayerActiveNpcs may return null; in that case only my own data is cleared.
            if (npcs != null)
            {
                foreach (var npc in npcs)
                {
                    if (npc != Mgr.me)
                    {
                        npc.PropertyMgr.RelationData.CleanNpcMask(Mgr.me);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化各种缓存数据
        /// </summary>
        public void InitCache(bool clear = true)
        {
            //非智慧人种关系数据没用
            if (Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                return;
            }
            // With clear false, new random entries are appended to the existing cache rather than
            // replacing it.
            if (clear)
            {
                m_mapNameCache.Clear();
            }
            float age = Mgr.Age;

            // Set once a Spouse entry has been produced. Child entries are generated only if
            // Spouse was handled earlier in this same loop, so the outcome also depends on the
            // enumeration order of m_mapRelationDefs.
            bool hadSpouse = false;

            // A definition is used only if InCache is positive, my age has reached AgeMin and a
            // roll at rate InCache succeeds. If Opposite is set, the cached entry takes that
            // opposite definition's name and settings from this point on.
            foreach (var item in NpcMgr.Instance.m_mapRelationDefs)
            {
                NpcRelationDef def = NpcMgr.Instance.GetRelationDef(item.Key);

                if (def.InCache <= 0)
                {
                    continue;
                }
                if (age < def.AgeMin)
                {
                    continue;
                }
                if (!World.RandomRate(def.InCache))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(def.Opposite))
                {
                    def = NpcMgr.Instance.GetRelationDef(def.Opposite);
                }
                //如果是性格关系存储的时候就不能取cache了
                if (NpcRandomMechine.CheckFeatureRelation(Mgr.me, def.Name))
                {
                    continue;
                }

                if (def.Name == "Spouse")
                {
                    hadSpouse = true;
                }
                //没有配偶 就不可能有孩子
                if (!hadSpouse && def.Name == "Child")
                {
                    continue;
                }
                //避免最开始的主角有两种辈分的亲人。
                if (Mgr.me.Reaincarnate > 0 && def.Name == "Parent")
                {
                    continue;
                }


                // Parent always yields two entries: a male one with my own prefix and a random
                // male suffix, then a female one with random prefix and suffix. Both keep Y and
                // Seed at 0, so they are unbound.
                if (def.Name == "Parent")
                {
                    //固定先出父亲
                    string suffix = NpcMgr.Instance.GetRandomSuffixName(Mgr.me.RaceDefName, g_emNpcSex.Male);

                    string prefix = Mgr.me.PropertyMgr.PrefixName;

                    m_mapNameCache.Add(new NpcRelationCache() { R = def.Name, PName = prefix, SName = suffix, Sex = g_emNpcSex.Male });

                    //再出母亲
                    suffix = NpcMgr.Instance.GetRandomSuffixName(Mgr.me.RaceDefName, g_emNpcSex.Female);

                    prefix = NpcMgr.Instance.GetRandomPrefixName(Mgr.me.RaceDefName, g_emNpcSex.Female);

                    m_mapNameCache.Add(new NpcRelationCache() { R = def.Name, PName = prefix, SName = suffix, Sex = g_emNpcSex.Female });
                }
                else
                {
                    // The loop bound is re-rolled on every check, because the condition calls
                    // World.RandomRange each time. With InCache 2.3, for example, each check
                    // compares i against RandomRange(1, 4).
                    for (int i = 0; i < World.RandomRange(1, Mathf.CeilToInt(def.InCache) + 1); i++)
                    {
                        g_emNpcSex RandomSex = g_emNpcSex.None;

                        // When OppositeSex is positive, the opposite of my sex is used; otherwise
                        // a sex is cast from World.RandomRange(1, 3).
                        if (def.OppositeSex > 0)
                        {
                            //异性
                            RandomSex = Mgr.me.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male;
                        }

                        if (RandomSex == g_emNpcSex.None)
                        {
                            RandomSex = (g_emNpcSex)World.RandomRange(1, 3);
                        }

                        string suffix = NpcMgr.Instance.GetRandomSuffixName(Mgr.me.RaceDefName, RandomSex);

                        string prefix = NpcMgr.Instance.GetRandomPrefixName(Mgr.me.RaceDefName, RandomSex);

                        if (def.Name == "Child")
                        {
                            //如果是儿子 则名字是我的名字
                            if (Mgr.me.Sex == g_emNpcSex.Male)
                            {
                                prefix = Mgr.me.PropertyMgr.PrefixName;
                            }
                            else
                            {
                                //如果是女子 取配偶的名字
                                var cache = m_mapNameCache.Find((NpcRelationCache c) => { return c.R == "Spouse"; });
                                if (cache != null)
                                {
                                    prefix = cache.PName;
                                }
                            }
                        }
                        else if (World.RandomRate(def.ChangeName))
                        {
                            prefix = Mgr.me.PropertyMgr.PrefixName;
                        }

                        //-1为同年龄 0年轻 1年老
                        int y = 0;

                        // Y is rolled as 0 or 1 only when the definition allows a negative age
                        // offset; otherwise it stays 0.
                        if (def.AgeOffsetMin < 0)
                        {
                            y = World.RandomRange(0, 2);
                        }
                        m_mapNameCache.Add(new NpcRelationCache() { R = def.Name, PName = prefix, SName = suffix, Sex = RandomSex, Y = y });
                    }
                }
            }
        }

        /// <summary>
        /// Non-Wisdom NPCs return at once, keeping their constructed empty containers. Saved IDs
        /// whose thing is gone or is not an Npc are skipped, so a relation list can come back
        /// shorter than it was saved.
        /// </summary>
        public void AfterLoad(SaveLoad.SL_NpcPropertyMgr data)
        {
            //非智慧人种关系数据没用
            if (Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                return;
            }

            SaveLoad.SL_NpcRelatiomData readData = data.RelationData;
            if (readData != null)
            {
                // Each name's forward list is rebuilt and the reverse index is filled in the same
                // pass, so the two indexes agree after loading.
                foreach (var item in readData.Ships)
                {
                    m_mapRelationShips[item.Key] = new List<Npc>();
                    foreach (var tid in item.Value)
                    {
                        Npc other = ThingMgr.Instance.FindThingByID(tid) as Npc;
                        if (other == null)
                        {
                            continue;
                        }
                        m_mapRelationShips[item.Key].Add(other);
                        if (!m_mapRelationShipByNpc.ContainsKey(other))
                        {
                            m_mapRelationShipByNpc[other] = new List<string>();
                        }
                        m_mapRelationShipByNpc[other].Add(item.Key);
                    }
                }
                foreach (var item in readData.BeFavour)
                {
                    m_mapBeFavour[item.Key] = new List<Npc>();
                    foreach (var tid in item.Value)
                    {
                        Npc other = ThingMgr.Instance.FindThingByID(tid) as Npc;
                        if (other == null)
                        {
                            continue;
                        }
                        m_mapBeFavour[item.Key].Add(other);
                    }
                }

                // Interaction, favour and name-cache data are taken from the save object directly,
                // replacing whatever these fields held.
                NpcInteractiveList = readData.Interactive;
                m_mapRelations = readData.Relation;
                m_mapNameCache = readData.Cache;
            }
            // Covers saves without a cache and the case of no relation data at all, so later Find
            // and Add calls on the cache never meet null.
            if (m_mapNameCache == null)
            {
                m_mapNameCache = new List<NpcRelationCache>();
            }
        }

        /// <summary>
        /// 移除所有好感度
        /// </summary>
        public void RemoveAllFavour()
        {
            // Clears only my side. Be-favour lists that other NPCs hold about me are left alone.
            m_mapRelations.Clear();
            m_mapBeFavour.Clear();
        }

        /// <summary>
        /// 移除所有关系
        /// </summary>
        public void RemoveAllRelationShip()
        {
            // Both indexes are cleared together so GetRelationShip and GetRelationShipNpcs stay
            // consistent.
            m_mapRelationShips.Clear();
            m_mapRelationShipByNpc.Clear();
        }

        /// <summary>
        /// 移除关系
        /// </summary>
        /// <param name="npc"></param>
        /// <returns></returns>
        public void RemoveNpcRelationShip(Npc npc)
        {
            // Removes the NPC from every relation list, leaving empty lists in place. Unlike
            // RemoveRelationShip, it does not remove favour or name-cache entries and does not
            // follow definition links.
            foreach (var item in m_mapRelationShips)
            {
                item.Value.Remove(npc);
            }
            m_mapRelationShipByNpc.Remove(npc);
        }

        /// <summary>
        /// 移除好感
        /// </summary>
        /// <param name="npc"></param>
        public void RemoveNpcFavour(Npc npc)
        {
            // Drops my whole favour entry for him and removes him from every list of NPCs who
            // favour me.
            m_mapRelations.Remove(npc.ID);
            foreach (var item in m_mapBeFavour)
            {
                item.Value.Remove(npc);
            }
        }

        /// <summary>
        /// 指定关系的人
        /// </summary>
        /// <param name="r">关系</param>
        /// <returns></returns>
        public List<Npc> GetRelationShipNpcs(string r)
        {
            // "SELF" is a pseudo-relation that always returns a new one-element list holding me.
            // Any other name returns the stored list itself, so a caller that changes it changes
            // this map. A name never added returns null.
            if (r == "SELF")
            {
                return new List<Npc>() { Mgr.me };
            }
            List<Npc> lis = null;
            m_mapRelationShips.TryGetValue(r, out lis);
            return lis;
        }

        /// <summary>
        /// 我对目标的最大的关系 15个属性取最大，父子母子优先于爱情
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public g_emRelationLevel GetMaxRelationLevel(Npc target, out string relationname)
        {
            // Each name in the switch can raise the result, and levels are compared by their enum
            // order. relationname keeps the first name that reached the final level; for
            // ["Spouse","Lover"] both map to Lover and relationname stays "Spouse". Names outside
            // the switch are ignored.
            relationname = null;
            //与对方的关系列表
            List<string> relation = GetRelationShip(target);

            // With no relation list at all, None is returned without the camp check below. The
            // School fallback applies only when a list exists but none of its names matched, for
            // example a list left empty by removals.
            if (relation == null)
            {
                return g_emRelationLevel.None;
            }

            g_emRelationLevel result = g_emRelationLevel.None;

            foreach (var item in relation)
            {
                switch (item)
                {
                    //亲密关系
                    case "Spouse":
                    case "Lover":
                        if (result < g_emRelationLevel.Lover)
                        {
                            result = g_emRelationLevel.Lover;
                            relationname = item;
                        }
                        break;
                    //亲密关系
                    case "Fancy":
                        if (result < g_emRelationLevel.Fancy)
                        {
                            result = g_emRelationLevel.Fancy;
                            relationname = item;
                        }
                        break;
                    //亲缘
                    case "Child":
                    case "Brother":
                    case "Parent":
                        if (result < g_emRelationLevel.Family1)
                        {
                            result = g_emRelationLevel.Family1;
                            relationname = item;
                        }
                        break;
                    //概念上的亲缘
                    case "GodChild":
                    case "GodParent":
                    case "BiaoBrother":
                        if (result < g_emRelationLevel.Family2)
                        {
                            result = g_emRelationLevel.Family2;
                            relationname = item;
                        }
                        break;
                    //朋友
                    case "Friend":
                        if (result < g_emRelationLevel.Friend)
                        {
                            result = g_emRelationLevel.Friend;
                            relationname = item;
                        }
                        break;
                    //师徒
                    case "PracticeMaster":
                    case "PracticeChild":
                    case "PracticeMasterMaster":
                    case "PracticeBrother":
                        if (result < g_emRelationLevel.Practice1)
                        {
                            result = g_emRelationLevel.Practice1;
                            relationname = item;
                        }
                        break;
                    case "PracticeChildChild":
                    case "PracticeOtherMaster":
                    case "PracticeOtherChild":
                    case "PracticeOtherMasterMaster":
                    case "PracticeOtherChildChild":
                        if (result < g_emRelationLevel.Practice2)
                        {
                            result = g_emRelationLevel.Practice2;
                            relationname = item;
                        }
                        break;
                    case "PersonalEnemy":
                        if (result < g_emRelationLevel.Enemy)
                        {
                            result = g_emRelationLevel.Enemy;
                            relationname = item;
                        }
                        break;
                }
            }
            // A result still equal to zero falls back to School when both NPCs share the same
            // Camp.
            if (result == 0)
            {
                //同门则增长关系
                if (target.Camp == Mgr.me.Camp)
                {
                    result = g_emRelationLevel.School;
                }
            }
            return result;
        }

        /// <summary>
        /// 判断指定关系
        /// </summary>
        /// <param name="type"></param>
        /// <param name="npc"></param>
        /// <returns></returns>
        public bool IsRelationShipWith(string r, Npc npc)
        {
            // "SELF" is true only for me, via GetRelationShipNpcs.
            List<Npc> list = GetRelationShipNpcs(r);
            if (list == null)
            {
                return false;
            }
            return list.Contains(npc);
        }

        /// <summary>
        /// 获取亲和度
        /// </summary>
        public float GetRelationK(Npc him)
        {
            // K is computed only when no interaction entry exists for him. Any existing entry,
            // including an empty one created by the interaction methods, is returned as it is.
            // Example: inclinations 0.4 and 0.6 give 0.5; two equally loved shared skills give
            // 0.7; one shared feature gives 0.8; one opposing feature brings it to 0.6; the clamp
            // keeps 0.6.
            NpcInteractiveData data;
            if (!NpcInteractiveList.TryGetValue(him.ID, out data))
            {
                data = new NpcInteractiveData();
                //1.初始亲和度等于我与他社交倾向均值
                data.K = (Mgr.GetProperty("SocialInclination", false) + him.GetProperty("SocialInclination")) / 2;

                //2.双方每项相同技能的热爱+0.1亲和度（双方都有的技能）
                for (g_emNpcSkillType t = g_emNpcSkillType.Fight; t < g_emNpcSkillType._Count; t++)
                {
                    NpcSkillData.NpcSkillUnit myskill = Mgr.me.PropertyMgr.SkillData.GetSkill(t);
                    NpcSkillData.NpcSkillUnit hisskill = him.PropertyMgr.SkillData.GetSkill(t);

                    if (myskill == null || hisskill == null)
                    {
                        continue;
                    }

                    // A skill counts only when my Love for it is positive and both Love values are
                    // exactly equal.
                    if (myskill.Love <= 0 || myskill.Love != hisskill.Love)
                    {
                        continue;
                    }
                    data.K += 0.1f;

                }
                //性格特质
                foreach (NpcFeatureDef feature in Mgr.me.PropertyMgr.FeatureList)
                {
                    //3.双方具有的相同性格特质+0.1亲和度
                    if (him.PropertyMgr.FeatureList.Contains(feature))
                    {
                        data.K += 0.1f;
                    }
                }
                //性格特质
                //4.双方具有【对立性格特质】时 每项亲和度-0.2调整
                //5.双方具有【亲近特质】时 每项亲和度+0.2调整
                foreach (NpcFeatureDef feature in Mgr.me.PropertyMgr.FeatureList)
                {
                    // Opposition and Close hold feature names resolved through FeatureMgr. Only my
                    // features are walked, so K computed by him toward me can differ from mine
                    // toward him.
                    if(feature.Opposition!=null)
                    {
                        for (int i = 0; i < feature.Opposition.Count; i++)
                        {
                            NpcFeatureDef def= NpcMgr.Instance.FeatureMgr.GetDef(feature.Opposition[i]);
                            if (him.PropertyMgr.FeatureList.Contains(def))
                            {
                                //4.双方具有【对立性格特质】时 每项亲和度-0.2调整
                                data.K -= 0.2f;

                            }
                        }
                    }
                    if (feature.Close != null)
                    {
                        for (int i = 0; i < feature.Close.Count; i++)
                        {
                            NpcFeatureDef def = NpcMgr.Instance.FeatureMgr.GetDef(feature.Close[i]);
                            if (him.PropertyMgr.FeatureList.Contains(def))
                            {
                                //5.双方具有【亲近特质】时 每项
                                data.K += 0.2f;
                            }
                        }
                    }
                }

                //取值限制在0到1区间
                data.K = Mathf.Clamp(data.K, 0, 1);

                // Stored so that later calls return this value without recomputing it.
                NpcInteractiveList[him.ID] = data;
            }
            return data.K;
        }

        /// <summary>
        /// 删除一条名字缓存
        /// </summary>
        public void RemoveNameCacheData(string name, string pname, string sname)
        {
            // Only the first entry matching relation, prefix and suffix is removed; any duplicates
            // stay.
            NpcRelationCache data = m_mapNameCache.Find((NpcRelationCache item) => { return item.R == name && item.PName == pname && item.SName == sname; });

            if (data != null)
            {
                m_mapNameCache.Remove(data);
            }
        }

        /// <summary>
        /// 增加或编辑名字缓存数据 (关联npc的数据自由随机出来的特殊关系)
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="pname">pname</param>
        /// <param name="sname">sname</param>
        /// <param name="seed">随机种子  对于角色关系数据就代表 已有使用者</param>
        public void AddOrEditorNameCacheData(g_emNpcSex sex, string name, string pname, string sname, int seed = 0, int id = 0, bool young = false, bool free = false)
        {
            // With free true, bound entries (Seed not 0) are skipped, so a free entry of the same
            // relation and sex, such as one rolled by InitCache, is taken over and renamed.
            // Otherwise a new entry is appended. R and Sex of a found entry are never changed.
            NpcRelationCache data = GetNameCacheData(sex, name, free);

            if (data == null)
            {
                m_mapNameCache.Add(new NpcRelationCache() { Sex = sex, R = name, PName = pname, SName = sname, ID = id, Seed = seed, Y = young ? 1 : 0 });
            }
            else
            {
                data.PName = pname;
                data.SName = sname;
                data.ID = id;
                data.Seed = seed;
                data.Y = young ? 1 : 0;
            }
        }

        /// <summary>
        /// 获取名字缓存 （关联npc的数据自由随机出来的特殊关系）
        /// </summary>
        public NpcRelationCache GetNameCacheData(g_emNpcSex sex, string name, bool free = false)
        {
            // Returns the first match. Sex None matches any sex, and free restricts the search to
            // unbound entries.
            return m_mapNameCache.Find((NpcRelationCache data) => { return (sex == g_emNpcSex.None || data.Sex == sex) && data.R == name && (!free || data.Seed == 0); });
        }

        /// <summary>
        /// 改名后 同步父亲与孩子的姓
        /// </summary>
        public void ChangePName()
        {
            NpcRelationCache cache = GetNameCacheData(g_emNpcSex.Male, "Parent");
            if (cache != null)
            {
                cache.PName = Mgr.PrefixName;
            }
            if (Mgr.me.Sex == g_emNpcSex.Male)
            {
                cache = GetNameCacheData(g_emNpcSex.Female, "Child");
                if (cache != null)
                {
                    cache.PName = Mgr.PrefixName;
                }
                cache = GetNameCacheData(g_emNpcSex.Male, "Child");
                if (cache != null)
                {
                    cache.PName = Mgr.PrefixName;
                }
            }
        }

        /// <summary>
        /// 添加一个角色类型到关系
        /// </summary>
        /// <param name="him"></param>
        /// <param name="name">NpcRelationDef</param>
        public void AddRelationShip(Npc npc, string name)
        {
            // Refuses self, the SELF pseudo-relation, an empty name, and any pair where either NPC
            // is not of the Wisdom race.
            if (npc == Mgr.me || name == "SELF" || Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom || string.IsNullOrEmpty(name))
            {
                return;
            }
            if (npc.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                return;
            }

            // Forward lists are keyed by the definition's Name; a list is created on first use
            // even if the add is then refused.
            NpcRelationDef def = NpcMgr.Instance.GetRelationDef(name);

            List<Npc> list = null;
            if (!m_mapRelationShips.TryGetValue(def.Name, out list))
            {
                list = new List<Npc>();
                m_mapRelationShips[def.Name] = list;
            }

            //判重
            if (list.Contains(npc))
            {
                return;
            }
            //同性关系 如果已有则不能再加了
            if (def.SingleType == NpcRelationDef.em_RelationSingleType.SexOnly)
            {
                // For SexOnly relations, a cache entry of this relation and the NPC's sex that is
                // already bound blocks a second NPC of that sex.
                NpcRelationCache data = GetNameCacheData(npc.Sex, name);
                if (data != null && data.Seed != 0)
                {
                    return;
                }
            }

            // Visible relations bind the NPC into the name cache with free true, reusing a free
            // entry of the same relation and sex when there is one. The young flag is set when he
            // is younger than me.
            if (def.Hide <= 0)
            {
                AddOrEditorNameCacheData(npc.Sex, name, npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName, npc.Seed, npc.ID, npc.Age < Mgr.Age, true);
            }

            if (name == "Parent")
            {
                NpcRelationCache cache = GetNameCacheData(npc.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male, "Parent");

                if (cache != null)
                {
                    NpcRelationCache sp = npc.PropertyMgr.RelationData.GetNameCacheData(npc.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male, "Spouse");
                    if (sp != null)
                    {
                        cache = sp;
                    }
                    else
                    {
                        npc.PropertyMgr.RelationData.AddOrEditorNameCacheData(npc.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male, "Spouse", cache.PName, cache.SName, cache.Seed, cache.ID, false);
                    }
                }
            }
            if (name == "Lover" || name == "Spouse" || name == "Fancy")
            {
                MakeRivalInLove(npc);
            }

            // The reverse index is updated before list.Add below, and both hold the pair once this
            // method finishes.
            if (!m_mapRelationShipByNpc.ContainsKey(npc))
            {
                m_mapRelationShipByNpc[npc] = new List<string>();
            }

            m_mapRelationShipByNpc[npc].Add(name);

            if (def.ChangeName > 0)
            {
                //如果我是男的 对方改姓
                if (World.RandomRate(def.ChangeName) && Mgr.me.Sex == g_emNpcSex.Male && !npc.ComeNpc && !npc.AtG)
                {
                    npc.PropertyMgr.ChangeName(Mgr.me.PropertyMgr.PrefixName);
                }
            }

            //添加到容器中
            list.Add(npc);

            //特殊关系这里添加好感
            if (!string.IsNullOrEmpty(def.Favour))
            {
                //添加好感 和亲似关系出现在同一时间 将生死关系写入描述
                AddFavour(npc, def.Favour, def.GetRelationName(Mgr.me, npc));
            }

            //与新关系人的朋友也打交道
            if (def.Links != null)
            {
                for (int i = 0; i < def.Links.Count; i++)
                {
                    NpcRelationLinkData link = def.Links[i];

                    List<Npc> rs = GetRelationShipNpcs(link.From);

                    if (rs != null)
                    {
                        for (int j = 0; j < rs.Count; j++)
                        {
                            npc.PropertyMgr.RelationData.AddRelationShip(rs[j], link.To);
                        }
                    }

                    rs = npc.PropertyMgr.RelationData.GetRelationShipNpcs(link.To);

                    if (rs != null)
                    {
                        for (int j = 0; j < rs.Count; j++)
                        {
                            AddRelationShip(rs[j], link.From);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 如果对方有我的人 那么会爱上我
        /// </summary>
        private void MakeRivalInLove(Npc him)
        {
            // Only other NPCs' data changes here: each valid, living NPC in his FancyFlag list
            // records me as RivalInlove.
            List<Npc> npcs = him.PropertyMgr.RelationData.GetRelationShipNpcs("FancyFlag");
            if (npcs == null)
            {
                return;
            }
            foreach (Npc other in npcs)
            {
                if (other.IsValid && !other.IsDeath)
                {
                    other.PropertyMgr.RelationData.AddRelationShip(Mgr.me, "RivalInlove");
                }
            }
        }

        /// <summary>
        /// 指定关系
        /// </summary>
        /// <param name="npc"></param>
        /// <returns></returns>
        public List<string> GetRelationShip(Npc npc)
        {
            // Returns the stored list or null; the list may be empty after removals.
            List<string> result = null;
            m_mapRelationShipByNpc.TryGetValue(npc, out result);
            return result;
        }

        /// <summary>
        /// 告白失败产生倾慕
        /// </summary>
        public void FailinLove(Npc target)
        {
            // Goes through AddRelationShip, so all its guards, name-cache binding and links apply.
            AddRelationShip(target, "Fancy");
        }

        /// <summary>
        /// Mirrors AddRelationShip but has no race guard. It returns when the NPC is not in the
        /// relation's list, removes one label of the relation's Favour definition, the matching
        /// name-cache entry if visible, and then both index entries.
        /// </summary>
        public void RemoveRelationShip(Npc npc, string name)
        {
            if (npc == Mgr.me || name == "SELF")
            {
                return;
            }

            NpcRelationDef def = NpcMgr.Instance.GetRelationDef(name);

            List<Npc> list = null;
            if (!m_mapRelationShips.TryGetValue(def.Name, out list))
            {
                list = new List<Npc>();
                m_mapRelationShips[def.Name] = list;
            }

            if (!list.Contains(npc))
            {
                return;
            }

            if (!string.IsNullOrEmpty(def.Favour))
            {
                RemoveFavour(npc, def.Favour);
            }

            //清除名字缓存
            if (def.Hide <= 0)
            {
                RemoveNameCacheData(name, npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName);
            }
            // The indexer expects a reverse-index entry to exist whenever the forward list holds
            // the NPC, an invariant AddRelationShip and AfterLoad keep.
            m_mapRelationShipByNpc[npc].Remove(name);

            list.Remove(npc);

            if (def.Links != null)
            {
                for (int i = 0; i < def.Links.Count; i++)
                {
                    NpcRelationLinkData link = def.Links[i];

                    if (link.RemoveWay == 0)
                    {
                        continue;
                    }

                    List<Npc> rs = GetRelationShipNpcs(link.From);

                    if (rs != null)
                    {
                        for (int j = 0; j < rs.Count; j++)
                        {
                            npc.PropertyMgr.RelationData.RemoveRelationShip(rs[j], link.To);
                        }
                    }
                    //生死关系
                    if (link.RemoveWay == 2)
                    {
                        rs = npc.PropertyMgr.RelationData.GetRelationShipNpcs(link.To);

                        if (rs != null)
                        {
                            for (int j = 0; j < rs.Count; j++)
                            {
                                RemoveRelationShip(rs[j], link.From);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scratch lists reused across Step calls; entries are collected here because labels and
        /// dictionary keys cannot be removed while they are being enumerated.
        /// </summary>
        private List<NpcRelationData.FavourLable> lisRemove = new List<NpcRelationData.FavourLable>();

        private List<int> lisNpcRemove = new List<int>();

        /// <summary>
        /// Only player NPCs update. A run needs at least one game second since lastupdate, and dt
        /// is replaced by the real elapsed time. lastupdate is pushed 0..1 s ahead so NPCs update
        /// at different moments: at 100 with jitter 0.4, the next run comes at 101.4 or later, and
        /// at 101.5 dt is 1.1.
        /// </summary>
        public void Step(float dt)
        {
            if (!Mgr.me.IsPlayerThing)
            {
                //只有玩家的关系才计算
                return;
            }

            if ((World.Instance.TolSecond - lastupdate)<1)
            {
                return;
            }
            dt = World.Instance.TolSecond - lastupdate;
            //打乱更新时间
            lastupdate = World.Instance.TolSecond+ World.RandomRange(0f, 1f);

            // Entries whose NPC no longer exists as a thing, or whose data is null, are queued and
            // removed after the loop.
            foreach (var item in m_mapRelations)
            {
                //清理与我之间无效的亲密关系
                if (ThingMgr.Instance.FindThingByID(item.Key) == null || item.Value == null)
                {
                    //将其暂时记录起来
                    lisNpcRemove.Add(item.Key);
                    continue;
                }


                //好感清零
                float tmpAddValue = 0;
                float tmpCurValue = 0;
                // Each label ages by dt. A label with positive Duration expires once KeepTime
                // reaches Duration * 600; Duration 2, for example, expires at 1200. Its value
                // comes from the definition GetRealDef returns for the current displayed favour.
                foreach (var labels in item.Value.FavourLables)
                {
                    for (int i = 0; i < labels.Value.Count; i++)
                    {
                        NpcRelationData.FavourLable sig = labels.Value[i];
                        if (sig == null)
                        {
                            continue;
                        }
                        sig.KeepTime += dt;

                        if (sig.def.Duration > 0 && sig.KeepTime >= sig.def.Duration * 600)
                        {
                            //保存备移除
                            lisRemove.Add(sig);
                            continue;
                        }


                        //每秒下降的好感度
                        NpcFavourDef def = sig.def.GetRealDef(item.Value.Value);

                        // Duration-0 labels feed AddValue, an overlay counted in Value but never
                        // accumulated; all others feed CurValue, which drifts BaseValue.
                        if (sig.def.Duration == 0)
                        {
                            tmpAddValue += def.Value;
                        }
                        else
                        {
                            tmpCurValue += def.Value;
                        }
                    }
                    // lisRemove is applied to this definition's list after its loop, then cleared
                    // below, so removal never happens during indexing.
                    for (int i = 0; i < lisRemove.Count; i++)
                    {
                        labels.Value.Remove(lisRemove[i]);
                    }
                    //移除空的列表
                    if (labels.Value.Count == 0)
                    {
                        //记录被好感
                        NpcFavourDef def = NpcMgr.Instance.GetFavourDef(labels.Key);
                        // An emptied stack clears my entry in the other NPC's be-favour list when
                        // the definition records it. This repeats every Step while the list stays
                        // empty, and removing a missing entry changes nothing.
                        if (def != null)
                        {
                            if (def.RecordBeFavour > 0)
                            {
                                item.Value.npc.Get<Npc>().PropertyMgr.RelationData.RemoveBeFavour(Mgr.me, def.Name);
                            }
                        }
                    }
                    // Listeners are told only when at least one label of this definition expired.
                    if (lisRemove.Count > 0)
                    {
                        EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);

                        lisRemove.Clear();
                    }
                }
                // BaseValue grows by CurValue * 0.0012 * FavourChangeSpeedRate * dt, clamped to
                // -100..100. For example, CurValue 5, rate 1 and dt 1.1 add 0.0066.
                item.Value.AddValue = tmpAddValue;
                item.Value.CurValue = tmpCurValue;

                //秒更新
                item.Value.BaseValue = Mathf.Clamp(item.Value.BaseValue + tmpCurValue * 0.0012f * Mgr.me.GetProperty("FavourChangeSpeedRate") * dt, -100, 100);
            }
            // Deferred removal, because m_mapRelations was being enumerated above.
            if (lisNpcRemove.Count > 0)
            {
                foreach (var key in lisNpcRemove)
                {
                    m_mapRelations.Remove(key);
                }
                lisNpcRemove.Clear();
            }
        }




        /// <summary>
        /// 获取好感
        /// </summary>
        /// <param name="npc"></param>
        /// <returns></returns>
        public NpcRelationData GetRelationData(Npc npc)
        {
            // Null for myself or for anyone without a favour entry; it never creates one.
            if (npc == Mgr.me)
            {
                return null;
            }

            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(npc.ID, out data))
            {
                return null;
            }
            return data;
        }

        /// <summary>
        /// Idempotent: an NPC appears at most once per favour name.
        /// </summary>
        public void AddBeFavour(Npc him, string name)
        {
            List<Npc> list;
            if (!m_mapBeFavour.TryGetValue(name, out list))
            {
                list = new List<Npc>();
                m_mapBeFavour[name] = list;
            }
            if (!list.Contains(him))
            {
                list.Add(him);
            }
        }

        /// <summary>
        /// Does nothing when no list exists for the name.
        /// </summary>
        public void RemoveBeFavour(Npc him, string name)
        {
            List<Npc> list;
            if (!m_mapBeFavour.TryGetValue(name, out list))
            {
                return;
            }
            list.Remove(him);
        }

        /// <summary>
        /// 移除一个数值标签
        /// </summary>
        public void RemoveFavour(Npc him, string name)
        {
            // Removes the oldest label (index 0) of that definition. When the stack becomes empty,
            // the other NPC's be-favour record is cleared if the definition records it; the event
            // fires whenever a label was removed.
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                return;
            }

            List<NpcRelationData.FavourLable> labels = null;

            if (!data.FavourLables.TryGetValue(name, out labels))
            {
                return;
            }

            if (labels.Count == 0)
            {
                return;
            }
            labels.RemoveAt(0);
            //记录被好感
            if (labels.Count == 0)
            {
                NpcFavourDef def = NpcMgr.Instance.GetFavourDef(name);
                if (def.RecordBeFavour > 0)
                {
                    data.npc.Get<Npc>().PropertyMgr.RelationData.RemoveBeFavour(Mgr.me, def.Name);
                }
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
        }

        /// <summary>
        /// Removes one specific label instance from the list keyed by its definition's name, then
        /// applies the same be-favour cleanup and event as the name-based overload.
        /// </summary>
        public void RemoveFavour(Npc him, NpcRelationData.FavourLable lable)
        {
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                return;
            }

            List<NpcRelationData.FavourLable> labels = null;

            if (!data.FavourLables.TryGetValue(lable.def.Name, out labels))
            {
                return;
            }
            labels.Remove(lable);
            //记录被好感
            if (labels.Count == 0)
            {
                NpcFavourDef def = lable.def;
                if (def.RecordBeFavour > 0)
                {
                    data.npc.Get<Npc>().PropertyMgr.RelationData.RemoveBeFavour(Mgr.me, def.Name);
                }
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
        }

        /// <summary>
        /// 获取社交层级  返回  -2至2
        /// </summary>
        public int GetSocialContactLevel(Npc him)
        {
            // Buckets: 50 and up gives 2; 20 to under 50 gives 1; -20 to under 20 gives 0; -50 to
            // under -20 gives -1; below -50 gives -2. No favour entry counts as 0. Adding
            // SocialContactLevelAddValue, clamping to -3..3 and truncating widens the range: value
            // 35 with +1.5 gives 2.5, then 2.
            int level = 0;
            float value = 0;
            NpcRelationData data = GetRelationData(him);
            if (data != null)
            {
                value = data.Value;
            }

            if (value >= 50)
            {
                level = 2;
            }
            else if (value < 50 && value >= 20)
            {
                level = 1;
            }
            else if (value < 20 && value >= -20)
            {
                level = 0; ;
            }
            else if (value < -20 && value >= -50)
            {
                level = -1;
            }
            else
            {
                level = -2;
            }

            level = (int)Mathf.Clamp(level + Mgr.GetProperty("SocialContactLevelAddValue", false), -3, 3);
            return level;
        }

        /// <summary>
        /// 与目标交互
        /// 触发故事NpcStoryDef Social_
        /// </summary>
        /// <param name="him"></param>
        public void InteractiveToNpc(Npc him, int happenlevel = 0)
        {
            // Everything is inside a try/catch that only logs through KLog. The cooldown check
            // applies only when happenlevel is 0, and it creates an empty interaction entry on
            // first contact; nexttime itself is set by the kind overload below.
            try
            {
                if (him == null) return;
            //交互冷却
            if (happenlevel == 0)
            {
                NpcInteractiveData nitData;
                if (!NpcInteractiveList.TryGetValue(him.ID, out nitData))
                {
                    nitData = new NpcInteractiveData();
                    NpcInteractiveList[him.ID] = nitData;
                }
                if (him.world.TolSecond < nitData.nexttime)
                {
                    return;
                }
            }
            //根据社交等级触发不同的累计概率
            int level = GetSocialContactLevel(him);

            List<string> relation = GetRelationShip(him);

            // Becomes false once a Fancy, Lover or Spouse relation exists, even when the special
            // interaction did not fire. It later blocks any new Fancy.
            bool likenormal = true;

            if (relation != null)
            {
                if (relation.Contains("Fancy"))
                {
                    likenormal = false;
                        //喜欢对象用喜欢对象的交互
                        if (LikeInteractive(level, him))
                    {
                        return;
                    }
                }
                if (relation.Contains("Lover") || relation.Contains("Spouse"))
                {
                    likenormal = false;
                    //喜欢对象用喜欢对象的交互
                    if (LoverInteractive(level, him))
                    {
                        return;
                    }
                }
            }

                // Weighted pick: weights add up until they reach a roll in 0..100, and index i
                // maps to kind i + 1. Weights {30, 20, ...} with roll 42 pick i = 1, kind 2. If
                // all weights sum below the roll, nothing happens. A nonzero happenlevel picks its
                // own row instead of the social level.
                float[] rate = GameDefine.SocialContactRate[(happenlevel == 0) ? level : happenlevel];
                float value = World.RandomRange(0, 100);
                float tmprate = 0;
                g_emNpcInteractiveKind k = g_emNpcInteractiveKind.None;
                for (int i = 0; i < rate.Length; i++)
                {
                    tmprate += rate[i];
                    if (tmprate >= value)
                    {
                        k = (g_emNpcInteractiveKind)(i + 1);
                        break;
                    }
                }
                if (k == g_emNpcInteractiveKind.None)
                {
                    return;
                }

                // Both sides record the interaction; his side passes be = true.
                InteractiveToNpc(him, k);

                him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, k, null, true);

                //打架概率增幅
                float[] fightrate = new float[] { 0, 0, 0, 0, 0, 0.3f / 100, 1f / 100, 0 };
                // The table is indexed by (int)k. Only indexes 5 and 6 have a base chance (0.003
                // and 0.01); the larger of the two NPCs' FightingProbabilityAddValue is added for
                // every kind.
                bool isfight = false;
                if (World.RandomRate(fightrate[(int)k] + Mathf.Max(Mgr.GetProperty("FightingProbabilityAddValue", false), him.GetProperty("FightingProbabilityAddValue"))))
                {
                    // A fight runs on both sides, each adding its own fight favour and mood.
                    FightToNpc(him, k);
                    him.PropertyMgr.RelationData.FightToNpc(Mgr.me, k);
                    isfight = true;
                }

                //空闲无聊的时候才会发起交互闲聊
                if (him.JobEngine.CurJob == null || (him.JobEngine.CurJob.jobdef != null && him.JobEngine.CurJob.jobdef.Name == "JobFree"))
                {
                    // A talk job starts only when both NPCs are idle (no job, or JobFree) and are
                    // different things. isfight is passed into both jobs.
                    if (Mgr.me.JobEngine.CurJob == null || (Mgr.me.JobEngine.CurJob.jobdef != null && Mgr.me.JobEngine.CurJob.jobdef.Name == "JobFree"))
                    {
                        if (Mgr.me.Key != him.Key)
                        {
                            //移除原有工作
                            Mgr.me.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobTalk", null, him, isfight));
                            him.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobTalk", null, Mgr.me, isfight));
                        }
                        }
                    }
                //同性之间大概率不产生倾慕
                if (Mgr.me.Sex == him.Sex && World.RandomRate(0.99f) || !likenormal)
                {
                    // Parsed as (same sex and a 0.99 roll) or !likenormal. Same-sex pairs go on
                    // only when the 0.99 roll fails, and anyone already in a romance relation with
                    // him stops here.
                    return;
                }
                //两人都要大于14岁
                if (Mgr.me.Age < 14 || him.Age < 14)
                {
                    // Both NPCs must be at least 14 for a new Fancy.
                    return;
                }
                //如果双方有不成双的关系 则名字相同时不会产生倾慕
                if (relation != null)
                {
                    // Any existing relation whose definition has FailInLove <= 0 blocks a new
                    // Fancy.
                    foreach (var item in relation)
                    {
                        NpcRelationDef ship = NpcMgr.Instance.GetRelationDef(item);

                        if (ship.FailInLove <= 0)
                        {
                            return;
                        }
                    }
                }


                //社交等级越高 产生倾慕的概率越高
                float rate2 = Mathf.Lerp(0f, 0.0005f, (float)level / 3f) + World.Instance.map.GetWorldProperty(g_emMapProperty.LoveRate);
                //对方的个人魅力加成
                rate2 += him.PropertyMgr.Charisma * 0.1f / 100;
                //已有喜欢的概率降低1000倍
                if (m_mapRelationShips.Any(p => (p.Key == "Fancy" || p.Key == "Spouse" || p.Key == "Lover") && p.Value != null && p.Value.Count > 0))
                {
                    // Chance is Lerp(0, 0.0005, level/3) plus the map's LoveRate plus Charisma *
                    // 0.001. Lerp clamps t, so levels of 0 or below add nothing from the first
                    // term. Having any non-empty Fancy, Spouse or Lover list divides the chance by
                    // 1000.
                    rate2 /= 1000;
                }
                if (World.RandomRate(rate2))
                {
                    AddRelationShip(him, "Fancy");

                    Mgr.me.AddMood("FailInLove", him.GetName());

                    GameWatch.Instance.Achievement.UnLockAchievement(2013);
                    MsgMgr.Instance.AddMsg(18, Mgr.me, him.GetName());
                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
            }
        }

        /// <summary>
        /// 亲密关系的人交互
        /// </summary>
        /// <param name="level"></param>
        public bool LoverInteractive(int level, Npc him)
        {
            // Same cumulative roll as the general table, but over LoverSocialContactRate, with
            // index i mapped to Intimacy + i. It returns false when the roll falls past all
            // weights, so the caller falls back to the general table.
            float value = World.RandomRange(0, 100);
            float[] rate = GameDefine.LoverSocialContactRate[level];
            float tmprate = 0;
            g_emNpcInteractiveKind k = g_emNpcInteractiveKind.None;
            for (int i = 0; i < rate.Length; i++)
            {
                tmprate += rate[i];
                if (tmprate >= value)
                {
                    k = (g_emNpcInteractiveKind)(i + 1 + (int)g_emNpcInteractiveKind.Intimacy - 1);
                    break;
                }
            }
            if (k == g_emNpcInteractiveKind.None)
            {
                return false;
            }
            InteractiveToNpc(him, k);

            him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, k, null, true);

            return true;
        }

        /// <summary>
        /// 与异性交互
        /// </summary>
        /// <param name="level"></param>
        public bool LikeInteractive(int level, Npc him)
        {
            // Index i maps to Declaration + i. It returns false past all weights so the caller can
            // try the other tables.
            float value = World.RandomRange(0, 100);
            float[] rate = GameDefine.LikeSocialContactRate[level];
            float tmprate = 0;
            g_emNpcInteractiveKind k = g_emNpcInteractiveKind.None;
            for (int i = 0; i < rate.Length; i++)
            {
                tmprate += rate[i];
                if (tmprate >= value)
                {
                    k = (g_emNpcInteractiveKind)(i + 1 + (int)g_emNpcInteractiveKind.Declaration - 1);
                    break;
                }
            }
            if (k == g_emNpcInteractiveKind.None)
            {
                return false;
            }
            // Acceptance chance is Lerp(0, 0.1, (my level + his level toward me) / 6) plus
            // LoveRate; levels 2 and 1 give 0.05 plus LoveRate. It becomes 1 when he already has
            // me as Fancy, and 0 when either side fails the Lover feature check, which is tested
            // last and therefore wins.
            if (k == g_emNpcInteractiveKind.Declaration)
            {
                string betxt = string.Empty;

                float rate2 = Mathf.Lerp(0f, 0.1f, (float)(level + him.PropertyMgr.RelationData.GetSocialContactLevel(Mgr.me)) / 6f) + World.Instance.map.GetWorldProperty(g_emMapProperty.LoveRate);

                List<string> hisRelation = him.PropertyMgr.RelationData.GetRelationShip(Mgr.me);
                if (hisRelation != null && hisRelation.Contains("Fancy"))
                {
                    rate2 = 1;
                }

                if (NpcRandomMechine.CheckFeatureRelation(Mgr.me, "Lover") || NpcRandomMechine.CheckFeatureRelation(him, "Lover"))
                {
                    rate2 = 0;
                }
                GameWatch.Instance.Achievement.UnLockAchievement(2014);

                // On acceptance, both sides drop Fancy and my side records Lover; stories, a
                // message and an achievement follow.
                if (World.RandomRate(rate2))
                {
                    //我 %t了%s，%s 接受了我的示爱，%s与%s从此成为了恋人。
                    Mgr.me.AddMood("SocialContact15", him.GetName());

                    //接受告白的人有心情变化
                    him.AddMood("SocialContact15", Mgr.me.GetName());

                    //恋人的关系 要允许可以有多个
                    RemoveRelationShip(him, "Fancy");
                    him.PropertyMgr.RelationData.RemoveRelationShip(Mgr.me, "Fancy");
                    AddRelationShip(him, "Lover");

                    NpcMgr.Instance.TriggerNpcStory("Social_DeclarationSucceed", Mgr.me, him);
                    NpcMgr.Instance.TriggerNpcStory("Social_BeDeclarationSucceed", him, Mgr.me);

                    MsgMgr.Instance.AddMsg(19, Mgr.me, him.GetName());
                    GameWatch.Instance.Achievement.UnLockAchievement(2015);

                    betxt = "同意";
                }
                else
                {
                    //比较失败了和拒绝了
                    NpcMgr.Instance.TriggerNpcStory("Social_DeclarationFailed", Mgr.me, him);
                    NpcMgr.Instance.TriggerNpcStory("Social_BeDeclarationFailed", him, Mgr.me);

                    GameWatch.Instance.Achievement.UnLockAchievement(2016);
                    MsgMgr.Instance.AddMsg(27, Mgr.me, him.GetName());

                    //回绝了你 %本能的感觉到,%s 不是我想要的，我本能的拒绝了他。
                    Mgr.me.AddMood("SocialContact14", him.GetName());
                    // A refusal ends my Fancy with probability 0.2.
                    betxt = "拒绝";
                    //20概率结束倾慕关系
                    if (World.RandomRate(0.2f))
                    {
                        // 倾慕关系自然以失败告终
                        RemoveRelationShip(him, "Fancy");
                        // [提示ID52] 在路上相见， %s 爱慕之情好像减弱了。
                        MsgMgr.Instance.AddMsg(52, Mgr.me, him.GetName());
                    }

                }
                
                // Both sides record the result text; his side uses the BeDeclaration kind, which
                // adds the BeDeclaration favour label.
                InteractiveToNpc(him, k, betxt);
                him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, g_emNpcInteractiveKind.BeDeclaration, betxt, true);
            }
            else
            {
                InteractiveToNpc(him, k, null);
                him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, k, "1", true);
            }

            return true;
        }

        /// <summary>
        /// 随机选择一个称呼
        /// </summary>
        /// <returns></returns>
        public string GetRandomRelationName()
        {
            // Uses UnityEngine.Random rather than the World random helpers. The title comes from
            // the entry's relation definition with the Y <= 0 flag, followed by PName and SName;
            // null when the cache is empty.
            if (m_mapNameCache.Count == 0)
            {
                return null;
            }
            NpcRelationCache cache = m_mapNameCache[UnityEngine.Random.Range(0, m_mapNameCache.Count)];

            //选择一个关系
            NpcRelationDef def = NpcMgr.Instance.GetRelationDef(cache.R);

            string relationName = def.GetRelationName(Mgr.me, cache.Sex, cache.Y <= 0) + cache.PName + cache.SName;

            return relationName;
        }

        /// <summary>
        /// 打架
        /// </summary>
        public void FightToNpc(Npc him, g_emNpcInteractiveKind fromkind)
        {
            // Expects an interaction entry for him, since the indexer throws otherwise;
            // InteractiveToNpc creates one before any fight roll. The triggering kind picks the
            // matching fight favour and mood name, and only six kinds are mapped.
            NpcInteractiveData me = NpcInteractiveList[him.ID];
            NpcInteractiveData he = NpcInteractiveList[him.ID];

            NpcMgr.Instance.TriggerNpcStory("Social_Fight", Mgr.me, him, null, false, false);

            string addfavourname = string.Empty;
            string moodname = string.Empty;
            //怎么来的打架记录什么
            switch (fromkind)
            {
                case g_emNpcInteractiveKind.Talk:
                    addfavourname = "AfterTalkFight";
                    moodname = "AfterTalkFight";
                    break;
                case g_emNpcInteractiveKind.SayHello:
                    addfavourname = "SayHiFight";
                    moodname = "SayHiFight";
                    break;
                case g_emNpcInteractiveKind.Quarrel:
                    addfavourname = "QuarrelFight";
                    moodname = "QuarrelFight";
                    break;
                case g_emNpcInteractiveKind.Neglect:
                    addfavourname = "NeglectFight";
                    moodname = "NeglectFight";
                    break;
                case g_emNpcInteractiveKind.Insult:
                    addfavourname = "InsultFight";
                    moodname = "InsultFight";
                    break;
                case g_emNpcInteractiveKind.DeepTalk:
                    addfavourname = "DeepTalkFight";
                    moodname = "DeepTalkFight";
                    break;
            }
            AddFavour(him, addfavourname);

            Mgr.MoodData.AddMood(moodname, him.Name);
        }

        /// <summary>
        /// 与某人交互了
        /// </summary>
        /// <param name="npc"></param>
        /// <param name="kind"></param>
        public void InteractiveToNpc(Npc him, g_emNpcInteractiveKind kind, string ex = null, bool be = false)
        {
            // None is ignored. On the first contact (nexttime 0), only a random 0..100 s cooldown
            // is set and nothing else happens.
            if (kind == g_emNpcInteractiveKind.None)
            {
                return;
            }
            NpcInteractiveData myNpcData;
            if (!NpcInteractiveList.TryGetValue(him.ID, out myNpcData))
            {
                myNpcData = new NpcInteractiveData();
                NpcInteractiveList[him.ID] = myNpcData;
            }

            //查找交互缓存
            NpcInteractiveData data = NpcInteractiveList[him.ID];

            if (data.nexttime == 0)
            {
                //第一次遇到直接随机冷却
                data.nexttime = him.world.TolSecond + World.RandomRange(0f, 100f);
                return;
            }

            //亲和度越高交互时间越短
            float cd = (0.02f + 0.1667f * (1 - GetRelationK(him))) * World.RandomRange(0.5f, 1.5f);

            // Cooldown in seconds is (0.02 + 0.1667 * (1 - K)) * rand(0.5, 1.5) * 600. K 0.6 with
            // factor 1 gives about 52 s; K 1 gives 6..18 s; K 0 gives about 56..168 s.
            data.nexttime = him.world.TolSecond + cd * 600;

            string definename = string.Empty;
            string definename2 = string.Empty;
            float exp = 0;
            switch (kind)
            {
                case g_emNpcInteractiveKind.Talk:
                    definename = "AfterTalk";
                    definename2 = "AfterTalk";
                    exp = Mgr.GetProperty("WorkKindEXPValue_Talk", false);
                    break;
                case g_emNpcInteractiveKind.SayHello:
                    definename = "SayHi";
                    definename2 = "SayHi";
                    exp = Mgr.GetProperty("WorkKindEXPValue_SayHi", false);
                    break;
                case g_emNpcInteractiveKind.Quarrel:
                    definename = "Quarrel";
                    definename2 = "Quarrel";
                    break;
                case g_emNpcInteractiveKind.Neglect:
                    definename = "Neglect";
                    definename2 = "Neglect";
                    break;
                case g_emNpcInteractiveKind.Insult:
                    definename = "Insult";
                    definename2 = "Insult";
                    break;
                case g_emNpcInteractiveKind.DeepTalk:
                    //加交流心情
                    definename = "DeepTalk";
                    definename2 = "DeepTalk";
                    exp = Mgr.GetProperty("WorkKindEXPValue_DeepTalk", false);
                    break;
                case g_emNpcInteractiveKind.Declaration:
                    exp = Mgr.GetProperty("WorkKindEXPValue_Love", false);
                    break;
                case g_emNpcInteractiveKind.BeDeclaration:
                    definename = "BeDeclaration";
                    break;
                case g_emNpcInteractiveKind.Amuse:
                    if (be)
                    {
                        definename = "AmuseME";
                    }
                    break;
                case g_emNpcInteractiveKind.Intimacy:
                    definename2 = "SocialContact9";
                    break;
                case g_emNpcInteractiveKind.Tenderness:
                    definename2 = "SocialContact9";
                    break;
            }

            // Declaration kinds are left out because LikeInteractive triggers its own success and
            // failure stories.
            if (kind != g_emNpcInteractiveKind.Declaration && kind != g_emNpcInteractiveKind.BeDeclaration)
            {
                //专门处理交互事件的特殊情况
                NpcMgr.Instance.TriggerNpcStory("Social_" + kind.ToString(), Mgr.me, him);
            }


            if (!string.IsNullOrEmpty(definename))
            {
                //添加好感标签
                AddFavour(him, definename);
            }
            if (!string.IsNullOrEmpty(definename2))
            {
                //添加心情
                Mgr.MoodData.AddMood(definename2, him.Name);
            }

            //社交技能增加
            Mgr.SkillData.AddSkillExp(g_emNpcSkillType.SocialContact, exp);
            // Experience is added even when exp stayed 0; the talk display only runs when the NPC
            // has a view.
            if (Mgr.me.view != null)
            {
                Mgr.me.view.AddTalk();
            }
        }

        /// <summary>
        /// Returns null when no interaction entry exists; it never creates one.
        /// </summary>
        public NpcInteractiveData GetInteractiveData(int id)
        {
            NpcInteractiveData nitData;
            NpcInteractiveList.TryGetValue(id, out nitData);
            return nitData;
        }

        /// <summary>
        /// 初始化来访者关系数据
        /// </summary>
        /// <param name="him"></param>
        public void InitRelationData(Npc him)
        {
            // Makes sure a favour entry exists with no labels, leaving an existing entry
            // untouched.
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                data = new NpcRelationData();
                data.npc = ExParam.Create(him);
                m_mapRelations[him.ID] = data;
            }
        }



        /// <summary>
        /// 给一个角色添加一个好感度标签
        /// </summary>
        /// <param name="him"></param>
        /// <param name="name"></param>
        /// <param name="extxt">说明注释</param>
        public NpcRelationData.FavourLable AddFavour(Npc him, string name, string extxt = null)
        {
            // Returns null for myself, when he has a feature named in the definition's
            // MutexFeatures, or when the stack has reached MaxStack (a fourth label with MaxStack
            // 3). Otherwise a fresh label with KeepTime 0 is stacked. Only the first label of a
            // definition records me in his be-favour list.
            if (him == Mgr.me)
            {
                return null;
            }
            NpcFavourDef def = NpcMgr.Instance.GetFavourDef(name);


            //互斥性格检查
            if (def.MutexFeatures != null && def.MutexFeatures.Count > 0 && him.PropertyMgr.FeatureList.Exists((NpcFeatureDef deff) => { return def.MutexFeatures.Contains(deff.Name); }))
            {
                return null;
            }

            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                data = new NpcRelationData();
                data.npc = ExParam.Create(him);
                m_mapRelations[him.ID] = data;
            }
            List<NpcRelationData.FavourLable> labels = null;
            if (!data.FavourLables.TryGetValue(name, out labels))
            {
                labels = new List<NpcRelationData.FavourLable>();
                data.FavourLables[name] = labels;
            }

            if (labels.Count >= def.MaxStack)
            {
                return null;
            }
            NpcRelationData.FavourLable lable = new NpcRelationData.FavourLable();
            lable.def = def;
            lable.KeepTime = 0;
            lable.npc = ExParam.Create(him);
            lable.ExTxt = extxt;
            labels.Add(lable);

            if (labels.Count == 1)
            {
                if (def.RecordBeFavour > 0)
                {
                    him.PropertyMgr.RelationData.AddBeFavour(Mgr.me, name);
                }
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
            return lable;
        }

        /// <summary>
        /// 新生儿被别人顶替了 接手别人的属性
        /// </summary>
        public void BeRobBody(NpcRelation from)
        {
            ///删除自己的更新自己的
            foreach (var item in m_mapRelationShips)
            {
                // First removes the favour labels my own relations granted. Then it takes over the
                // source's two relation dictionaries (the same objects, now shared with from) and
                // grants favour for each adopted relation again. Favour entries, interactions and
                // the name cache are not taken from the source.
                NpcRelationDef def = NpcMgr.Instance.GetRelationDef(item.Key);
                if (!string.IsNullOrEmpty(def.Favour))
                {
                    foreach (Npc npc in item.Value)
                    {
                        //移除与他们的好感
                        RemoveFavour(npc, def.Favour);
                    }
                }
            }
            m_mapRelationShips.Clear();
            m_mapRelationShipByNpc.Clear();

            m_mapRelationShips = from.m_mapRelationShips;
            m_mapRelationShipByNpc = from.m_mapRelationShipByNpc;

            //让给属性的人填补属性 并且增加好感    因为 加好感的时候 依赖 关系加好感所以保存不了
            foreach (var item in m_mapRelationShips)
            {
                //设置好感
                NpcRelationDef def = NpcMgr.Instance.GetRelationDef(item.Key);
                if (!string.IsNullOrEmpty(def.Favour))
                {
                    foreach (Npc npc in item.Value)
                    {
                        AddFavour(npc, def.Favour, def.GetRelationName(Mgr.me, npc));
                    }
                }
            }
        }

        /// <summary>
        /// Removes every trace of the NPC from my relations, my favour entry and my be-favour
        /// lists. Name-cache entries bound to his ID are unlinked by setting ID to 0, but keep
        /// their names and Seed.
        /// </summary>
        public void CleanNpcMask(Npc npc)
        {
            RemoveNpcRelationShip(npc);
            m_mapRelations.Remove(npc.ID);
            foreach (var item in m_mapBeFavour)
            {
                item.Value.Remove(npc);
            }

            foreach (var item in m_mapNameCache)
            {
                if (item.ID == npc.ID)
                {
                    item.ID = 0;
                }
            }
        }

        /// <summary>
        /// Returns the decaying-label sum from the last Step, not the displayed Value; 0 when there
        /// is no entry.
        /// </summary>
        public float GetCurFavour(Npc him)
        {
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                return 0;
            }
            return data.CurValue;
        }
    }
}
