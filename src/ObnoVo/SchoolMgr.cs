/*
 * Keeps the player's school in one manager: naming, founding and collapse, reputation split into
 * base, good and bad parts, averaged feng shui, unlocked gongs and buildings, a 24-hour schedule,
 * headcounts and relations with other schools. Level, PrestigeRank and FengShui are computed from
 * the stored fields on each read. Save hands this whole object to the save data, and Load copies
 * the JSON-marked members back one by one, replacing missing collections with empty ones. Naming,
 * founding, collapse, recounts and gong unlocks fire the UpdateSchool event.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 玩家的门派：名字、规模、声望、风水、解锁的功法和建筑、作息、弟子与掌门、与其它门派的关系
    /// 整体存入SL_GAME.School
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SchoolMgr : IManagerModule
    {
        /// <summary>
        /// Set by Init and cleared by Destroy.
        /// </summary>
        public static SchoolMgr Instance;

        /// <summary>
        /// The first entry is the fallback suffix that SetName uses for an empty or unknown choice.
        /// </summary>
        static List<string> sSuffixs = new List<string> { "门", "派", "宗", "宫", "阁", "谷", "教", "山庄", "剑派", "书院" };
        /// <summary>
        /// Score thresholds read by Level: below 500 the lowest rank, from 500 the middle rank,
        /// from 2000 the top rank.
        /// </summary>
        static float[] sLevelScore = new float[] { 0f, 500f, 2000f };     //山寨 门派 洞天

        [JsonProperty] public bool Created;
        [JsonProperty] public string Name = string.Empty;
        [JsonProperty] public string Prefix = string.Empty;
        [JsonProperty] public string Suffix = string.Empty;
        [JsonProperty] public string GrandMaster = string.Empty;
        [JsonProperty] public int MasterID;
        [JsonProperty] public int DiscipleCount;
        [JsonProperty] public int ApprenticeLevel;
        [JsonProperty] public float BaseScore;
        [JsonProperty] public float GoodScore;
        [JsonProperty] public float BadScore;
        [JsonProperty] public int FoodIndex = 1;
        [JsonProperty] public bool AutoCook = true;
        [JsonProperty] public List<string> GongList = new List<string>();
        /// <summary>
        /// Set to a copy of GongList when the school collapses. It may be null, since Load copies
        /// it without a fallback.
        /// </summary>
        [JsonProperty] public List<string> GongListBak;
        [JsonProperty] public g_emTimePlanning[] TimePlanning = NewTimePlanning();
        /// <summary>
        /// Keyed by another school's ID; AddSchoolRelation keeps values within -1200 to 1200.
        /// </summary>
        [JsonProperty] public Dictionary<int, float> SchoolRelation = new Dictionary<int, float>();
        [JsonProperty] List<string> m_lisUnLockBuildings = new List<string>();
        [JsonProperty] Dictionary<g_emSchoolData, int> m_mapSchoolData = new Dictionary<g_emSchoolData, int>();
        /// <summary>
        /// Feng shui rank per building or room ID; SetUnitFengshui never stores None.
        /// </summary>
        [JsonProperty] Dictionary<int, g_emFengshuiRank> m_mapUnitFengshui = new Dictionary<int, g_emFengshuiRank>();

        //声望
        public float Score
        {
            get { return BaseScore + GoodScore + BadScore; }
        }

        /// <summary>
        /// An unfounded school is None whatever its score. Example: Score 1999 gives Pai, 2000
        /// gives Dong, and any negative score still gives Zhai.
        /// </summary>
        public g_emSchoolLevel Level
        {
            get
            {
                if (!Created)
                    return g_emSchoolLevel.None;
                if (Score >= sLevelScore[2])
                    return g_emSchoolLevel.Dong;
                if (Score >= sLevelScore[1])
                    return g_emSchoolLevel.Pai;
                return g_emSchoolLevel.Zhai;
            }
        }

        //可以解锁的建筑和功能的等级
        public int UnLockLevel
        {
            get { return (int)Level; }
        }

        //到下一规模所需的声望
        public float UnLockScore
        {
            // Indexes sLevelScore with the level's enum value, and returns 0 once that value is 3
            // or more.
            get
            {
                int l = (int)Level;
                return l < sLevelScore.Length ? sLevelScore[l] : 0f;
            }
        }

        //正邪
        public g_emPrestigeRank PrestigeRank
        {
            get
            {
                // Fewer than 100 combined good and bad points, or no school, count as neutral. r
                // is the good share minus the bad share of that total, and the boundaries are
                // exclusive. Example: Good 80 and Bad 20 give r 0.6, which is not above 0.6, so
                // the result is Rank12.
                float tol = GoodScore + BadScore;
                if (!Created || tol < 100f)
                    return g_emPrestigeRank.Rank0;
                float r = (GoodScore - BadScore) / tol;
                if (r > 0.6f) return g_emPrestigeRank.Rank13;
                if (r > 0.35f) return g_emPrestigeRank.Rank12;
                if (r > 0.1f) return g_emPrestigeRank.Rank11;
                if (r > -0.1f) return g_emPrestigeRank.Rank0;
                if (r > -0.35f) return g_emPrestigeRank.Rank01;
                if (r > -0.6f) return g_emPrestigeRank.Rank21;
                if (r > -0.85f) return g_emPrestigeRank.Rank22;
                return g_emPrestigeRank.Rank23;
            }
        }

        //门派中各建筑和房间风水的平均
        public g_emFengshuiRank FengShui
        {
            get
            {
                // Each rank maps to a value from -3 to 3, and the mean is matched to the nearest
                // rank using half-step boundaries. Example: one Best (3) and one Bad (-1) average
                // 1, giving Good; no entries at all give None.
                if (m_mapUnitFengshui.Count == 0)
                    return g_emFengshuiRank.None;
                float v = 0;
                foreach (var kv in m_mapUnitFengshui)
                    v += Rank2Value(kv.Value);
                v /= m_mapUnitFengshui.Count;
                if (v >= 2.5f) return g_emFengshuiRank.Best;
                if (v >= 1.5f) return g_emFengshuiRank.VeryGood;
                if (v >= 0.5f) return g_emFengshuiRank.Good;
                if (v > -0.5f) return g_emFengshuiRank.Normal;
                if (v > -1.5f) return g_emFengshuiRank.Bad;
                if (v > -2.5f) return g_emFengshuiRank.VeryBad;
                return g_emFengshuiRank.Worst;
            }
        }

        //是否可以修行
        public bool Practice
        {
            get { return Created && GongList.Count > 0; }
        }

        static float Rank2Value(g_emFengshuiRank r)
        {
            switch (r)
            {
                case g_emFengshuiRank.Best: return 3f;
                case g_emFengshuiRank.VeryGood: return 2f;
                case g_emFengshuiRank.Good: return 1f;
                case g_emFengshuiRank.Bad: return -1f;
                case g_emFengshuiRank.VeryBad: return -2f;
                case g_emFengshuiRank.Worst: return -3f;
            }
            // None, Normal and any other rank count as 0.
            return 0f;
        }

        static g_emTimePlanning[] NewTimePlanning()
        {
            // Hours 0-5 and 22-23 are sleep, hours 7, 12 and 18 are meals, hours 19-21 are
            // practice, and the other ten hours are free.
            g_emTimePlanning[] ret = new g_emTimePlanning[24];
            for (int i = 0; i < 24; i++)
            {
                if (i < 6 || i >= 22)
                    ret[i] = g_emTimePlanning.Sleep;
                else if (i == 7 || i == 12 || i == 18)
                    ret[i] = g_emTimePlanning.Eat;
                else if (i >= 19)
                    ret[i] = g_emTimePlanning.Practice;
                else
                    ret[i] = g_emTimePlanning.None;
            }
            return ret;
        }

        public override void Init()
        {
            Instance = this;
        }

        public override void Save(SL_GAME data)
        {
            // Stores a reference to this live object, not a copy, so the save serializer reads
            // current values.
            data.School = this;
        }

        /// <summary>
        /// As an iterator, this method runs nothing until the caller enumerates it. With no school
        /// in the save, the current values are kept.
        /// </summary>
        public override IEnumerator Load(SL_GAME data)
        {
            SchoolMgr o = data.School;
            if (o == null)
                yield break;
            Created = o.Created;
            Name = o.Name;
            Prefix = o.Prefix;
            Suffix = o.Suffix;
            GrandMaster = o.GrandMaster;
            MasterID = o.MasterID;
            DiscipleCount = o.DiscipleCount;
            ApprenticeLevel = o.ApprenticeLevel;
            BaseScore = o.BaseScore;
            GoodScore = o.GoodScore;
            BadScore = o.BadScore;
            FoodIndex = o.FoodIndex;
            AutoCook = o.AutoCook;
            GongList = o.GongList ?? new List<string>();
            GongListBak = o.GongListBak;
            // A schedule of any length other than 24 is ignored and the current one is kept, since
            // every hour 0-23 is indexed directly.
            if (o.TimePlanning != null && o.TimePlanning.Length == 24)
                TimePlanning = o.TimePlanning;
            SchoolRelation = o.SchoolRelation ?? new Dictionary<int, float>();
            m_lisUnLockBuildings = o.m_lisUnLockBuildings ?? new List<string>();
            m_mapSchoolData = o.m_mapSchoolData ?? new Dictionary<g_emSchoolData, int>();
            m_mapUnitFengshui = o.m_mapUnitFengshui ?? new Dictionary<int, g_emFengshuiRank>();
        }

        public override void Destroy()
        {
            Instance = null;
        }

        #region 统计
        public void AddSchoolData(g_emSchoolData kind, int v)
        {
            // A missing kind starts from 0, so the first add stores v itself.
            m_mapSchoolData[kind] = GetSchoolData(kind) + v;
        }

        public int GetSchoolData(g_emSchoolData kind)
        {
            int v = 0;
            m_mapSchoolData.TryGetValue(kind, out v);
            return v;
        }

        public int GetNpcCount()
        {
            // Reads the stored tallies, which are only as fresh as the last UpdateCount or
            // AddSchoolData.
            return GetSchoolData(g_emSchoolData.NumWorker) + GetSchoolData(g_emSchoolData.NumDisciple);
        }

        //内门弟子上限
        public int GetDiscipleMax()
        {
            // Integer division: a school maximum of 10 gives 3.
            return GameDefine.GetSchoolMaxNpc(Level) / 3;
        }

        public void AddDiscipleCount(Npc npc)
        {
            // Only raises the field; UpdateCount later overwrites it with a full recount.
            if (npc.IsPlayerThing && !npc.IsVistor && npc.Rank == g_emNpcRank.Disciple)
                DiscipleCount++;
        }

        //按地图上的人物重新统计
        public void UpdateCount()
        {
            int worker = 0, disciple = 0;
            foreach (Npc npc in World.Instance.map.Things.GetPlayerActiveNpcs())
            {
                // Visitors and the dead are skipped, and ranks other than disciple and worker are
                // not counted.
                if (npc.IsVistor || npc.IsDeath)
                    continue;
                if (npc.Rank == g_emNpcRank.Disciple)
                    disciple++;
                else if (npc.Rank == g_emNpcRank.Worker)
                    worker++;
            }
            m_mapSchoolData[g_emSchoolData.NumWorker] = worker;
            m_mapSchoolData[g_emSchoolData.NumDisciple] = disciple;
            // Both the stored tally and DiscipleCount are overwritten, so increments made since
            // the last recount are discarded.
            DiscipleCount = disciple;
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
        }

        //境界最高的内门弟子为掌门
        public void UpdateMaster()
        {
            Npc master = null;
            foreach (Npc npc in World.Instance.map.Things.GetPlayerActiveNpcs())
            {
                if (npc.IsVistor || npc.IsDeath || npc.Rank != g_emNpcRank.Disciple)
                    continue;
                // The comparison is strictly greater, so among equal stages the first one found
                // stays master.
                if (master == null || npc.PropertyMgr.Practice.LogicStage > master.PropertyMgr.Practice.LogicStage)
                    master = npc;
            }
            MasterID = master == null ? 0 : master.ID;
            // GrandMaster records the first master ever found, and later masters do not replace
            // it.
            if (master != null && string.IsNullOrEmpty(GrandMaster))
                GrandMaster = master.GetName();
        }

        public void NewApprenticeLevel(int level)
        {
            // Only ever rises; a lower level is ignored.
            if (level > ApprenticeLevel)
                ApprenticeLevel = level;
        }

        public void ChangeBaseScoreP(float p)
        {
            // Scales only the base part of the score, e.g. p 0.9 turns 1000 into 900; the good and
            // bad parts are untouched.
            BaseScore *= p;
        }

        //弟子死光了，门派覆灭，功法保存以备重建
        public void CheckSchoolKill()
        {
            if (!Created)
                return;
            UpdateCount();
            // After UpdateCount both checks read fresh tallies, so the school falls only when no
            // worker or disciple remains.
            if (DiscipleCount > 0 || GetNpcCount() > 0)
                return;
            // Name, score, buildings and relations are kept. Clearing GongList makes Practice
            // false until gongs are unlocked again.
            Created = false;
            GongListBak = new List<string>(GongList);
            GongList.Clear();
            MasterID = 0;
            Wnd_Message.Show(string.Format("{0}已经覆灭……", Name));
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
        }

        public void KickNpc(int id)
        {
            Npc npc = ThingMgr.Instance.FindThingByID(id) as Npc;
            if (npc == null || !npc.IsValid)
                return;
            // The recount and master check come after the defection so they see its result.
            npc.NpcDefection();
            UpdateCount();
            if (MasterID == id)
                UpdateMaster();
        }
        #endregion

        #region 门派
        public List<string> GetSuffixs()
        {
            return sSuffixs;
        }

        public void CreateSchool()
        {
            Wnd_Message.ShowSchoolNamed((prefix, suffix) =>
            {
                // An empty prefix from the dialog cancels and leaves the school unfounded.
                if (string.IsNullOrEmpty(prefix))
                    return;
                SetName(prefix, suffix);
                // Created is set before the recount and the event, so anything reacting to them
                // sees a founded school.
                Created = true;
                UpdateCount();
                UpdateMaster();
                GlobleDataMgr.Instance.AddPlayerSchool();
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
            });
        }

        public void SelectSchoolName()
        {
            Wnd_Message.ShowSchoolNamed((prefix, suffix) =>
            {
                if (string.IsNullOrEmpty(prefix))
                    return;
                SetName(prefix, suffix);
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
            }, Created);
        }

        void SetName(string prefix, string suffix)
        {
            // Example: prefix X with an unknown suffix becomes X plus the first suffix in
            // sSuffixs.
            if (string.IsNullOrEmpty(suffix) || !sSuffixs.Contains(suffix))
                suffix = sSuffixs[0];
            Prefix = prefix;
            Suffix = suffix;
            Name = prefix + suffix;
        }

        //选择功法后晋升内门
        public void UpNpc2Disciple(Npc npc)
        {
            Wnd_SelectGongs2.Instance.Select(npc, (gong) =>
            {
                // An empty choice leaves the character unchanged.
                if (!string.IsNullOrEmpty(gong))
                    npc.PropertyMgr.Practice.PreApprentice(gong);
            });
        }

        public bool UnLockGong(string name, bool msg = false)
        {
            // Returns false for an empty or already unlocked name, so duplicates never enter
            // GongList and no event fires.
            if (string.IsNullOrEmpty(name) || GongList.Contains(name))
                return false;
            GongList.Add(name);
            if (msg)
                Wnd_Message.Show(string.Format("门派获得了新的修炼功法：{0}", PracticeMgr.Instance.GetGongDef(name).DisplayName));
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
            return true;
        }

        public void UnLockBuilding(string name)
        {
            // Keeps the list free of duplicates; unlike UnLockGong, it fires no event.
            if (!m_lisUnLockBuildings.Contains(name))
                m_lisUnLockBuildings.Add(name);
        }

        public bool IsBuildingInUnLockList(string name)
        {
            return m_lisUnLockBuildings.Contains(name);
        }

        //无风水(None)的建筑和房间不计入
        public void SetUnitFengshui(int id, g_emFengshuiRank rank)
        {
            // A stored None would count as 0 and pull the average toward Normal, so it is removed
            // instead.
            if (rank == g_emFengshuiRank.None)
                m_mapUnitFengshui.Remove(id);
            else
                m_mapUnitFengshui[id] = rank;
        }

        public void RemoveUnitFengshui(int id)
        {
            m_mapUnitFengshui.Remove(id);
        }
        #endregion

        #region 作息
        public void SetPlan(int hour, g_emTimePlanning plan)
        {
            // hour must be 0 to 23; other values throw IndexOutOfRangeException.
            TimePlanning[hour] = plan;
        }

        public g_emTimePlanning GetTimePlanning()
        {
            // The fractional hour is truncated and clamped, e.g. 23.7 reads hour 23 and a negative
            // value reads hour 0.
            int hour = Mathf.Clamp((int)World.Instance.DayHour, 0, 23);
            return TimePlanning[hour];
        }
        #endregion

        #region 门派关系
        public void AddSchoolRelation(int id, float v)
        {
            // An unknown ID starts from 0, and the sum is clamped, e.g. 1150 plus 100 stores 1200.
            SchoolRelation[id] = Mathf.Clamp(GetSchoolRelation(id) + v, -1200f, 1200f);
        }

        public float GetSchoolRelation(int id)
        {
            float v = 0;
            SchoolRelation.TryGetValue(id, out v);
            return v;
        }

        //随机一个关系好(或坏)的门派，没有则返回0
        public int RandomSchoolRelationExist(int type)
        {
            List<int> ids = new List<int>();
            foreach (var kv in SchoolRelation)
            {
                // Positive selects values above 0, and every other type selects values below 0;
                // entries at exactly 0 are never chosen.
                if (type == (int)g_emNpcRelationType.Positive ? kv.Value > 0 : kv.Value < 0)
                    ids.Add(kv.Key);
            }
            if (ids.Count == 0)
                return 0;
            return ids[World.RandomRange(0, ids.Count)];
        }
        #endregion
    }
}
