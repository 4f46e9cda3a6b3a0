/*
 * Holds one Npc's practice progress and saves it through Json.NET opt-in serialization. The
 * progress covers its Gong and stage, bottleneck (neck) state, tree experience and learned tree
 * nodes, esoterica, spells, and its master/apprentice links. Init must run first, because almost
 * every member dereferences the owning Npc it stores. DoPractice and AddResource feed AddPractice,
 * which raises StageValue until the next neck's location is reached and then sets TouchNeck. Step
 * counts the neck down and starts a break-through, which resolves through TryBrokenNeck,
 * BrokenNeck or BrokenNeckFailed. A successful break can call UpgradeStage, which moves to the
 * next stage and resets the neck state. A parallel path spends TreeExp on skill-tree nodes and
 * esoterica, checked by CheckTreeUnitCanLearn and applied by LearnTreeNode or LearnEsotericaEx.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// With opt-in serialization only [JsonProperty] members are saved. The owner reference, the
    /// master cache, AddSkills, TreeActived and FiveBaseTol are rebuilt at runtime and start at
    /// their defaults after a load.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NpcPractice
    {
        /// <summary>
        /// Cap for ZhuJiValue. IsZhuJi is true once the cap is reached, AddZhuJi clamps to it and
        /// stops positive gains there, and Up2Disciple adds the whole amount when the cap has not
        /// been reached yet.
        /// </summary>
        private const float ZHUJI_MAGIC = 25000f;

        /// <summary>
        /// Threshold for UnderstandV: AddResource(Understand) calls BrokenNeck(false) as soon as
        /// the accumulated value reaches it.
        /// </summary>
        private const float UNDERSTAND_MAGIC = 500f;

        /// <summary>
        /// A value of -1 means no stage is selected; LogicStage, GongStateLevel and CurStage treat
        /// it as "none". ChangeGong resets it to -1 and immediately calls UpgradeStage, which lands
        /// on stage 0.
        /// </summary>
        [JsonProperty]
        private int StageIndex = -1;

        /// <summary>
        /// Zero means no master. The Master getter also writes zero here when the stored master is
        /// no longer a disciple.
        /// </summary>
        [JsonProperty]
        public int MasterID;

        /// <summary>
        /// IDs of Npcs accepted as apprentices. It stays null until ReceiveApprentice or a load
        /// creates it, so readers null-check it. Its count becomes the leading digit of a new
        /// apprentice's MasterFlag.
        /// </summary>
        [JsonProperty]
        public List<int> ApprenticeList;

        [JsonProperty]
        public List<string> EsotericaList;

        /// <summary>
        /// Index, within the current stage's Necks, of the last neck reached, or -1 before the
        /// first one. NextNeck reads NeckIndex + 1, AddPractice increments it on reaching a neck,
        /// and BrokenNeckFailed can step it back by one.
        /// </summary>
        [JsonProperty]
        public int NeckIndex = -1;

        [JsonProperty]
        public List<string> DanFormulas = new List<string>();

        [JsonProperty]
        public List<string> Magics = new List<string>();

        [JsonProperty]
        public List<string> Spells = new List<string>();

        /// <summary>
        /// Names of skill-tree node definitions already learned. Init recreates the list if a load
        /// leaves it null, so later code iterates it without a null check.
        /// </summary>
        [JsonProperty]
        public List<string> LearnedTree = new List<string>();

        /// <summary>
        /// Skills that CheckTreeActive inspects to decide whether a tree level-up is currently
        /// affordable; skills at level 20 or above are skipped there.
        /// </summary>
        private List<g_emNpcSkillType> AddSkills = new List<g_emNpcSkillType>
        {
            g_emNpcSkillType.Medicine,
            g_emNpcSkillType.Manual,
            g_emNpcSkillType.Fabao,
            g_emNpcSkillType.FightSkill,
            g_emNpcSkillType.Barrier,
        };


        /// <summary>
        /// Chosen at random in Up2Disciple; no other member here reads it.
        /// </summary>
        [JsonProperty]
        public int ShieldID;

        /// <summary>
        /// Grows only through AddZhuJi while LogicStage is 0, and is clamped between 0 and
        /// ZHUJI_MAGIC.
        /// </summary>
        [JsonProperty]
        public float ZhuJiValue { get; private set; }

        [JsonProperty]
        public GongDef Gong { get; private set; }

        /// <summary>
        /// Absolute progress inside CurStage. Only SetStageValue writes it during play, which keeps
        /// StageValueP in step.
        /// </summary>
        [JsonProperty]
        public float StageValue { get; private set; }

        /// <summary>
        /// StageValue as a fraction of CurStage.Value. Init uses it to rebuild StageValue after a
        /// load, so saved progress keeps its proportion even if the stage's Value differs.
        /// </summary>
        [JsonProperty]
        public float StageValueP { get; private set; }

        /// <summary>
        /// True while the Npc sits at a neck. AddPractice ignores positive gains while it is set,
        /// and CurNeck returns null while it is clear.
        /// </summary>
        [JsonProperty]
        public bool TouchNeck { get; private set; }

        /// <summary>
        /// Count of failed break attempts at the current neck. FailedEffectBroken multiplies it
        /// into the break rate, and it is reset by a successful break, UpgradeStage and ChangeGong.
        /// </summary>
        [JsonProperty]
        public int NeckTryCount { get; private set; }

        [JsonProperty]
        public g_emPracticeBehaviourKind BehaviourKind { get; private set; }

        /// <summary>
        /// Set together with GoldLevel by MakeGold; GoldLevel is derived from this value through
        /// the GoldDanLevel map.
        /// </summary>
        [JsonProperty]
        public float GoldLing { get; private set; }

        [JsonProperty]
        public float UnderstandV { get; private set; }

        [JsonProperty]
        public float ExperiencV { get; private set; }

        [JsonProperty]
        public g_emPracticeBehaviourKind PracticeMode { get; private set; }

        [JsonProperty]
        public int MasterRank { get; private set; }

        [JsonProperty]
        public string MasterFlag { get; private set; }


        /// <summary>
        /// Set on entering an Explore neck to ExploreValue * 600 *
        /// ExperienceNeckTimeCostCoefficient, and zeroed whenever a neck is broken.
        /// </summary>
        [JsonProperty]
        public float StoryBroken;

        /// <summary>
        /// Fabao ID of the active cloud, or 0 when there is none. AddJieCloud sets it; KillCloud,
        /// UpgradeStage, BrokenNeckFailed and RefushAfterBeRobBody call CloudKillSelf on the fabao
        /// and zero it. Step zeroes it when the fabao can no longer be found.
        /// </summary>
        [JsonProperty]
        public int JieCloudID;

        [JsonProperty]
        public int GoldLevel { get; private set; }

        /// <summary>
        /// World TolSecond recorded on entering a neck; the neck countdown is measured from it.
        /// Step pushes it forward while the Npc cannot act, so the countdown holds still during
        /// that time.
        /// </summary>
        [JsonProperty]
        public float TimeEnterNeck { get; private set; }

        /// <summary>
        /// Incremented by AddEsotericaList only for new entries whose template has Hide &lt;= 0, so
        /// hidden esoterica are in EsotericaList but not counted here.
        /// </summary>
        [JsonProperty]
        public int EsotercaCount { get; private set; }

        /// <summary>
        /// Spendable tree experience. AddTreeExp scales gains, and costs from tree learning
        /// subtract through the same method, which floors the total at 0.
        /// </summary>
        [JsonProperty]
        public float TreeExp { get; private set; }

        /// <summary>
        /// Raw total of difficulties and levels learned; GetDaoHang adds the AbilityLvAddV property
        /// and floors the result at 0.
        /// </summary>
        [JsonProperty]
        public int DaoHang { get; private set; }

        /// <summary>
        /// Last bracket (0, 1 or 2) applied by AddZhuJi. It lets that method swap the
        /// BasePracticeAchievements modifiers only when the bracket actually changes.
        /// </summary>
        [JsonProperty]
        private int ZhujiLevel;

        [JsonProperty]
        public float GodPenalty;

        /// <summary>
        /// Number of God necks passed without the ascension branch. Any positive value forces
        /// GongStateLevel to God2, and reaching exactly 1 clears all moods in AddGodCount.
        /// </summary>
        [JsonProperty]
        public int GodCount;

        /// <summary>
        /// Element given to the next cloud by AddJieCloud, which prefers it over the Gong's reverse
        /// element whenever it is not None.
        /// </summary>
        [JsonProperty]
        public g_emElementKind GodElement;

        /// <summary>
        /// Not serialized; RefuseTreeActive recomputes it and raises EsotericaChanged only when it
        /// flips.
        /// </summary>
        public bool TreeActived { get; private set; }


        /// <summary>
        /// Buffer for small AddPractice amounts. Changes are held here until their running sum
        /// reaches 0.1 in magnitude, and it is saved so the partial sum survives a reload.
        /// </summary>
        [JsonProperty]
        private float addptemp;

        /// <summary>
        /// Accumulates dt while the Npc is blocked and is moved into TimeEnterNeck in chunks of at
        /// least 0.1 seconds.
        /// </summary>
        [JsonProperty]
        private float addNeckTtemp;



        /// <summary>
        /// Cached sum of the five base attributes; Potential fills it on the first read while it is
        /// still 0. It is not saved, so it is recomputed after each load.
        /// </summary>
        private float FiveBaseTol;


        /// <summary>
        /// Resolves MasterID lazily through ThingMgr and caches the Npc. If the found master is no
        /// longer a disciple, it drops both the ID and the cache and returns null, so callers must
        /// handle a null master even when MasterID was set.
        /// </summary>
        public Npc Master
        {
            get
            {
                if (MasterID == 0)
                {
                    return null;
                }
                if (null == _Master)
                {
                    _Master = ThingMgr.Instance.FindThingByID(MasterID) as Npc;
                }
                if (null != _Master && !_Master.IsDisciple)
                {
                    MasterID = 0;
                    _Master = null;
                }

                return _Master;
            }
        }

        /// <summary>
        /// Cache behind Master. Reborn clears it on each disciple directly, because the getter only
        /// re-resolves it while it is null.
        /// </summary>
        private Npc _Master;

        /// <summary>
        /// The Npc this state belongs to, set by Init and dereferenced by nearly every method.
        /// </summary>
        private Npc me;


        /// <summary>
        /// Level of the current stage's definition; it is 0 when no Gong is set or StageIndex is
        /// -1.
        /// </summary>
        public int LogicStage
        {
            get
            {
                if (null == Gong || StageIndex == -1)
                {
                    return 0;
                }
                return Gong.Stages[StageIndex].Level;
            }
        }

        /// <summary>
        /// Points Gong at the named definition without touching StageIndex or NeckIndex, sets
        /// TreeExp to 9999999 and clears DaoHang and the learned nodes. EsotericaList and any skill
        /// levels gained before are left as they are.
        /// </summary>
        public void TEST_ResetTree(string gong)
        {
            Gong = PracticeMgr.Instance.GetGongDef(gong);
            TreeExp = 9999999;
            DaoHang = 0;
            LearnedTree.Clear();
        }
        /// <summary>
        /// Clears this Npc's own master link and detaches every known disciple by zeroing its
        /// MasterID and master cache, then destroys any active cloud. ApprenticeList itself is
        /// kept.
        /// </summary>
        public void Reborn()
        {
            MasterID = 0;

            if (null != ApprenticeList)
            {
                foreach (var item in ApprenticeList)
                {
                    var disciple = ThingMgr.Instance.FindThingByID(item) as Npc;
                    if (null != disciple)
                    {
                        disciple.PropertyMgr.Practice.MasterID = 0;
                        disciple.PropertyMgr.Practice._Master = null;
                    }
                }
            }


            KillCloud();
        }

        /// <summary>
        /// True if either the neck being held or the next one to be reached is a God or Thunder
        /// neck, the kinds that come with a cloud.
        /// </summary>
        public bool HaveCloud()
        {
            var neck = CurNeck;
            var nextneck = NextNeck;
            if (neck != null && (neck.Kind == g_emGongBottleNeckType.God || neck.Kind == g_emGongBottleNeckType.Thunder))
            {
                return true;
            }
            if (nextneck != null && (nextneck.Kind == g_emGongBottleNeckType.God || nextneck.Kind == g_emGongBottleNeckType.Thunder))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: DaoHang 10 with AbilityLvAddV -15 gives Max(0, -5) = 0; with +3 it gives 13.
        /// </summary>
        public int GetDaoHang()
        {
            return (int)Mathf.Max(0f, DaoHang + me.GetProperty("AbilityLvAddV"));
        }

        /// <summary>
        /// Returns false if the esoterica is already known, either directly in EsotericaList or
        /// through a learned tree node whose Esoteriac matches. It is the exact negation of
        /// CheckIsLearnedEsoteric, except that it assumes LearnedTree is not null.
        /// </summary>
        public bool CanBeTeach(string name)
        {
            if (null != EsotericaList && EsotericaList.Contains(name))
            {
                return false;
            }

            foreach (var item in LearnedTree)
            {
                var def = PracticeMgr.Instance.SkillTree.GetDef(item);
                if (null != def && def.Esoteriac == name)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the direct list first and then every learned tree node's Esoteriac, tolerating a
        /// null list in either place.
        /// </summary>
        public bool CheckIsLearnedEsoteric(string name)
        {
            if (null != EsotericaList)
            {
                bool isLearned = EsotericaList.Contains(name);
                if (isLearned) { return true; }
            }
            if (null != LearnedTree)
            {
                foreach (var item in LearnedTree)
                {
                    var def = PracticeMgr.Instance.SkillTree.GetDef(item);
                    if (null != def && def.Esoteriac == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks from EsotericaList with a 0.6 chance when it is non-empty. Otherwise it takes the
        /// Esoteriac of a random learned tree node, which can be empty for nodes without one, and
        /// returns null if neither source yields a result.
        /// </summary>
        public string RandomLearnedEsoteric()
        {

            if (null != EsotericaList && EsotericaList.Count > 0 && World.RandomRate(0.6f))
            {
                return EsotericaList[World.RandomRange(0, EsotericaList.Count)];
            }

            if (null != LearnedTree && LearnedTree.Count > 0)
            {
                var def = PracticeMgr.Instance.SkillTree.GetDef(LearnedTree[World.RandomRange(0, LearnedTree.Count)]);
                if (def != null)
                {
                    return def.Esoteriac;
                }
            }

            return null;
        }

        /// <summary>
        /// Positive gains are multiplied by the mind-state table entry and the
        /// IntelligenceSkillEXPConstant property unless immediate is set. Negative amounts, used
        /// for every tree cost, are applied unscaled. The total is floored at 0, and the method
        /// returns the amount after scaling.
        /// </summary>
        public float AddTreeExp(float v, bool immediate = false)
        {
            if (v > 0 && !immediate)
            {
                v *= GameDefine.MindState2TreeExp[me.Needs.GetNeedLevel(g_emNeedType.MindState)] * me.GetProperty("IntelligenceSkillEXPConstant");
            }
            TreeExp += v;
            if (TreeExp < 0)
            {
                TreeExp = 0;
            }
            // Finishes tutorial task 22 for a player-owned, non-visitor Npc once TreeExp reaches
            // 2000 while the world's NewBee flag is set.
            if (World.Instance.NewBee && me.IsPlayerThing && !me.IsVistor && TreeExp >= 2000)
            {
                TeachMgr.Instance.FinishTask(22);
            }
            return v;
        }

        /// <summary>
        /// Cost grows with difficulty and with the square of GetDaoHang. Example: dif 2 and DaoHang
        /// 10 give 2 * (400 + 2 * 100) = 1200, then scaled by (1 + TreeExpAddtion) of the current
        /// event driver.
        /// </summary>
        public float GetTreeExpNeed(int dif)
        {
            int daohang = GetDaoHang();
            return 1f * dif * (400 + 2 * daohang * daohang) * (1f + GameEventMgr.Instance.GetCurDriver().TreeExpAddtion);
        }

        /// <summary>
        /// Charges the node's cost times expp (0 makes it free, as RandomTree uses), raises DaoHang
        /// by the esoterica's Difficulty, records the node, then applies the esoterica through
        /// EsotericaFinish. The node's esoterica is not added to EsotericaList;
        /// CheckIsLearnedEsoteric finds it through LearnedTree instead.
        /// </summary>
        public void LearnTreeNode(NpcSkillTreeDef def, float expp = 1f, bool msg = true)
        {
            AddTreeExp(-GetTreeExpNeed(def) * expp, false);

            var ed = EsotericaMgr.Instance.GetSysEsoterica(def.Esoteriac);
            DaoHang += ed.Difficulty;

            LearnedTree.Add(def.Name);

            EsotericaMgr.Instance.EsotericaFinish(me, def.Esoteriac, msg, true);
        }
        /// <summary>
        /// Unlike RandomLearnedEsoteric, this only draws from EsotericaList and ignores learned
        /// tree nodes.
        /// </summary>
        public string GetRandomLearnedEsoterica()
        {
            if (null == EsotericaList || EsotericaList.Count == 0) { return null; }
            return EsotericaList[World.RandomRange(0, EsotericaList.Count)];
        }
        /// <summary>
        /// The tier is ceil((level + 1) / 5): skill level 4 gives tier 1 and level 5 gives tier 2.
        /// The tier is both the difficulty passed to GetTreeExpNeed and the amount added to
        /// DaoHang, and the skill gains one base level.
        /// </summary>
        public void LearnTreeSkillNode(g_emNpcSkillType skill, float expfix = 1f)
        {
            int sklv = me.PropertyMgr.SkillData.GetSkillLevel(skill);
            int lv = Mathf.CeilToInt((sklv + 1) / 5f);
            float expu = GetTreeExpNeed(lv);

            int love = me.PropertyMgr.SkillData.GetSkillLove(skill);
            // Skill love 1 cuts the cost to 71% and love 2 to 33%; any other value pays full
            // price. Example: a base cost of 1200 becomes 852 or 396.
            if (love == 1) { expu = expu * 0.71f; }
            if (love == 2) { expu = expu * 0.33f; }

            AddTreeExp(-expu * expfix, false);
            DaoHang += lv;

            me.PropertyMgr.SkillData.AddSkillBaseLevel(skill, 1, false);

            // Only player-owned, non-visitor disciples report the new skill level to the
            // achievement tracker.
            if (me.IsDisciple && me.IsPlayerThing && !me.IsVistor)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.DSkillLevel, me.PropertyMgr.SkillData.GetSkillLevel(skill), skill.ToString());
            }

        }
        /// <summary>
        /// Learning a tree entry that comes from an equipped item goes through LearnEsoterica,
        /// which also consumes the item.
        /// </summary>
        public void LearnTreeEquptNode(ItemThing item)
        {
            LearnEsoterica(item);
        }

        /// <summary>
        /// Nodes without an esoterica cost 0; otherwise the cost comes from the esoterica's
        /// Difficulty.
        /// </summary>
        public float GetTreeExpNeed(NpcSkillTreeDef def)
        {
            if (string.IsNullOrEmpty(def.Esoteriac))
            {
                return 0;
            }
            var ed = EsotericaMgr.Instance.GetSysEsoterica(def.Esoteriac);
            return GetTreeExpNeed(ed.Difficulty);
        }

        public bool IsLearnedTreeUnit(string name)
        {
            return LearnedTree.Contains(name);
        }

        /// <summary>
        /// Gives an Npc a random set of tree progress for its current state at no experience cost.
        /// First it adds random skill levels from UpdateSill based on GongStateLevel. Then it
        /// learns a random number of nodes from the given Gong's tree, or the Npc's own Gong when
        /// gongname is null. Nodes of a foreign tree go through LearnEsotericaEx instead of
        /// LearnTreeNode.
        /// </summary>
        public void RandomTree(bool skill = true, string gongname = null)
        {
            if (skill)
            {
                var level = GongStateLevel;
                if (level > g_emGongStageLevel.None)
                {
                    // The table row for the stage level supplies the lower and upper bounds handed
                    // to RandomRange for the number of skill levels.
                    var cfgs = GameDefine.StageLevel2RandomSkillPoint[(int)level];
                    var learnskill = World.RandomRange(cfgs[0], cfgs[1]);

                    if (learnskill > 0)
                    {
                        while (learnskill > 0)
                        {
                            learnskill--;
                            // The expfix of 0 makes each skill level free, while DaoHang still
                            // rises by the tier.
                            LearnTreeSkillNode(UpdateSill[World.RandomRange(0, UpdateSill.Length)], 0);
                        }
                    }
                }
            }

            gongname = gongname == null ? Gong.Name : gongname;

            var tree = PracticeMgr.Instance.SkillTree.GetGongTree(gongname);
            // Counts the nodes whose Level the Npc's GongStateLevel already meets; other
            // requirements are not considered for this count.
            int canleanTol = 0;
            foreach (var item in tree)
            {
                var def = PracticeMgr.Instance.SkillTree.GetDef(item);
                if (def.Level <= GongStateLevel)
                {
                    canleanTol++;
                }
            }

            // The count is drawn between a third of the eligible nodes and one past their total,
            // then truncated. Example: 6 eligible nodes give RandomRange(2, 7), so 2 to 6 nodes
            // are attempted.
            int learnCount = (int)World.RandomRange(canleanTol / 3f, canleanTol + 1);

            for (int i = 0; i < learnCount; i++)
            {
                var node = GetRandomTreeLearnAble(gongname);
                if (string.IsNullOrEmpty(node))
                {
                    // Stops the whole method as soon as no node in the tree passes the
                    // learnability check.
                    return;
                }

                // Nodes of the Npc's own Gong are learned as tree nodes with expp 0. For another
                // Gong only the node's esoterica is learned, also at factor 0.
                if (gongname == Gong.Name)
                {
                    LearnTreeNode(PracticeMgr.Instance.SkillTree.GetDef(node), 0, true);
                }
                else
                {
                    var def = PracticeMgr.Instance.SkillTree.GetDef(node);

                    LearnEsotericaEx(def.Esoteriac, 0, false);
                }
            }
        }

        /// <summary>
        /// Returns a learnable node from a random starting point, checking with add = true so the
        /// TreeExp requirement is ignored. It returns null when no node qualifies.
        /// </summary>
        private string GetRandomTreeLearnAble(string gongname = null)
        {

            gongname = gongname == null ? Gong.Name : gongname;

            var tree = PracticeMgr.Instance.SkillTree.GetGongTree(gongname);

            var iter = tree.GetEnumerator();

            // The enumerator is advanced 1 to Count times, so iteration starts on a random entry.
            // Example: Count 4 and index 3 check entries 3, 4, 1, 2 in that order.
            int index = World.RandomRange(1, tree.Count + 1);
            for (int i = 0; i < index; i++)
            {
                iter.MoveNext();
            }

            for (int i = 0; i < tree.Count; i++)
            {
                var cur = iter.Current;

                if (CheckTreeUnitCanLearn(cur, true) > 0)
                {
                    return cur;
                }

                // When the enumerator runs off the end it restarts at the first entry, so each
                // entry is checked once over Count steps.
                if (!iter.MoveNext())
                {
                    iter = tree.GetEnumerator();
                    iter.MoveNext();
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the text that explains why a tree node cannot be learned. Every failing
        /// requirement appends its own line starting with a newline, so an empty result means
        /// nothing is blocking. It follows the checks of CheckTreeUnitCanLearn, but lists all
        /// failures instead of stopping at the first one.
        /// </summary>
        public string GetTreeUnitCanLearnString(string name)
        {
            var result = string.Empty;

            // For a dead Npc or a corpse it returns only this message and skips the requirement
            // lines.
            if (me.IsDeath || me.IsCorpse)
            {
                result = "角色已死亡";
                return result;
            }

            var def = PracticeMgr.Instance.SkillTree.GetDef(name);

            if (GongStateLevel < def.Level)
            {
                result += string.Format("\n境界不够：{0}", GameDefine.GongStageLevelTxt[def.Level]);
            }

            if (null != def.MutexUnit)
            {
                foreach (var item in def.MutexUnit)
                {
                    if (IsLearnedTreeUnit(item))
                    {
                        result += string.Format("\n与{0}不能共存", PracticeMgr.Instance.SkillTree.GetDef(item).DisplayName);
                    }
                }
            }

            if (!string.IsNullOrEmpty(def.FiveBase))
            {
                var needBase = def.GetFiveBaseNeed();
                // Each index of the need array is cast to g_emNpcBasePropertyType, so the array's
                // order must match that enum.
                for (int i = 0; i < needBase.Length; i++)
                {
                    var bt = (g_emNpcBasePropertyType)i;
                    var v = me.PropertyMgr.BaseData.GetValue(bt);

                    if (v < needBase[i])
                    {
                        result += string.Format("\n{0}：{1:F0}/{2:F0}", GameDefine.GetBasePropertyName(bt), v, needBase[i]);
                    }
                }
            }

            if (def.GoldLevel != 0 && GoldLevel < def.GoldLevel)
            {
                result += string.Format("\n金丹品级不够：{0}品", GameUlt.Num2Chinese(def.GoldLevel));
            }

            if (me.MaxLing < def.LingMax)
            {
                result += string.Format("\n灵气最大值不够：{0:F0}/{1:F0}", me.MaxLing, def.LingMax);
            }

            if (GodCount < def.GodCount)
            {
                result += string.Format("\n天劫洗礼次数不够：{0:N0}/{1:N0}", GodCount, def.GodCount);
            }

            if (TreeExp < GetTreeExpNeed(def))
            {
                result += string.Format("\n所需经验不足：{0:F0}/{1:F0}", GetTreeExpNeed(def), TreeExp);
            }

            if (!string.IsNullOrEmpty(def.Esoteriac))
            {
                var ed = EsotericaMgr.Instance.GetSysEsoterica(def.Esoteriac);
                if (!CheckDaoHang(ed.Difficulty))
                {
                    result += string.Format("\n已达到道行上限");
                }
            }

            if (null != def.PreUnit)
            {
                foreach (var item in def.PreUnit)
                {
                    if (!IsLearnedTreeUnit(item))
                    {
                        result += string.Format("\n需要前置条件：{0}", PracticeMgr.Instance.SkillTree.GetDef(item).DisplayName);
                    }
                }
            }

            if (null != def.Skills)
            {
                foreach (var item in def.Skills)
                {
                    if (me.PropertyMgr.SkillData.GetSkillLevel(item.Name) < item.Level)
                    {
                        result += string.Format("\n{0}等级：{1}/{2}", GameDefine.GetSkillName(item.Name, me.IsDisciple), me.PropertyMgr.SkillData.GetSkillLevel(item.Name), item.Level);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The tree counts as active only for a living, player-owned, non-visitor Npc and only if
        /// something is affordable. That can be a level-up of an AddSkills skill below 20, an
        /// equipped esoterica item whose cost and GLevel are met, or any node of the own Gong's
        /// tree that passes the full check.
        /// </summary>
        private bool CheckTreeActive()
        {
            if (me.IsDeath || me.IsCorpse)
            {
                return false;
            }

            if (!me.IsPlayerThing || me.IsVistor)
            {
                return false;
            }

            foreach (var item in AddSkills)
            {
                var lv = me.PropertyMgr.SkillData.GetSkillLevel(item);

                if (lv >= 20)
                {
                    continue;
                }

                // Uses the same tier formula as LearnTreeSkillNode, so the affordability shown
                // here matches the price charged there.
                var need = GetTreeExpNeed(Mathf.CeilToInt((lv + 1) / 5f));

                if (need <= TreeExp)
                {
                    return true;
                }
            }

            var stateLevel = GongStateLevel;
            // Walks equipment slots from Tool1 up to, but not including, Other, looking only at
            // items that are esoterica.
            for (var i = g_emEquipType.Tool1; i < g_emEquipType.Other; i++)
            {
                var equip = me.GetEquip(i);
                if (equip == null || !equip.IsEsoterica) { continue; }
                var ed = EsotericaMgr.Instance.GetEsoterica(equip.EsotericaID);
                var need = GetTreeExpNeed(ed.Difficulty);
                if (need <= TreeExp && stateLevel >= ed.GLevel) { return true; }
            }

            var gongTree = PracticeMgr.Instance.SkillTree.GetGongTree(Gong.Name);

            if (null != gongTree)
            {
                foreach (var item in gongTree)
                {
                    if (CheckTreeUnitCanLearn(item, false) > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Recomputes TreeActived and raises EsotericaChanged only when the value actually changes.
        /// </summary>
        public void RefuseTreeActive()
        {
            var old = TreeActived;
            TreeActived = CheckTreeActive();

            if (old != TreeActived)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.EsotericaChanged, me);
            }
        }

        /// <summary>
        /// Returns 1 when learnable and 0 when already learned; the other values are negative codes
        /// for the first failing check in order. These are -9 for a dead Npc, -11 for a node
        /// without an esoterica, -1 for stage level, -8 for experience, -6 for gold level, -5 for
        /// ling, -7 for GodCount, -10 for DaoHang, -9 again for base attributes, -2 for a mutex, -3
        /// for a prerequisite and -4 for a skill level. Callers test for a result &gt; 0.
        /// </summary>
        public int CheckTreeUnitCanLearn(string name, bool add = false)
        {
            if (me.IsDeath || me.IsCorpse)
            {
                return -9;
            }

            if (IsLearnedTreeUnit(name))
            {
                return 0;
            }

            var def = PracticeMgr.Instance.SkillTree.GetDef(name);
            if (string.IsNullOrEmpty(def.Esoteriac))
            {
                return -11;
            }

            if (GongStateLevel < def.Level)
            {
                return -1;
            }

            // With add set, the experience check is skipped; GetRandomTreeLearnAble uses this for
            // free random learning.
            if (!add && TreeExp < GetTreeExpNeed(def))
            {
                return -8;
            }

            if (def.GoldLevel != 0 && GoldLevel < def.GoldLevel)
            {
                return -6;
            }

            if (me.MaxLing < def.LingMax)
            {
                return -5;
            }

            if (GodCount < def.GodCount)
            {
                return -7;
            }

            if (!string.IsNullOrEmpty(def.Esoteriac))
            {
                var ed = EsotericaMgr.Instance.GetSysEsoterica(def.Esoteriac);
                if (!CheckDaoHang(ed.Difficulty))
                {
                    return -10;
                }
            }

            if (!string.IsNullOrEmpty(def.FiveBase))
            {
                var needBase = def.GetFiveBaseNeed();
                for (int i = 0; i < needBase.Length; i++)
                {
                    var bt = (g_emNpcBasePropertyType)i;
                    var v = me.PropertyMgr.BaseData.GetValue(bt);

                    if (v < needBase[i])
                    {
                        return -9;
                    }
                }
            }

            if (null != def.MutexUnit)
            {
                foreach (var item in def.MutexUnit)
                {
                    if (IsLearnedTreeUnit(item))
                    {
                        return -2;
                    }
                }
            }

            if (null != def.PreUnit)
            {
                foreach (var item in def.PreUnit)
                {
                    if (!IsLearnedTreeUnit(item))
                    {
                        return -3;
                    }
                }
            }

            if (null != def.Skills)
            {
                foreach (var item in def.Skills)
                {
                    if (me.PropertyMgr.SkillData.GetSkillLevel(item.Name) < item.Level)
                    {
                        return -4;
                    }
                }
            }

            return 1;
        }

        public bool LearnedEsoterical(string id)
        {
            if (null == EsotericaList)
            {
                return false;
            }

            return EsotericaList.Contains(id);
        }

        /// <summary>
        /// A positive GodCount overrides the stage table and reports God2. Otherwise the level
        /// comes from LogicStage through GameDefine.GetGongStageLevel, and it is None without a
        /// Gong or stage.
        /// </summary>
        public g_emGongStageLevel GongStateLevel
        {
            get
            {
                if (null == Gong || StageIndex == -1)
                {
                    return g_emGongStageLevel.None;
                }

                if (GodCount > 0)
                {
                    return g_emGongStageLevel.God2;
                }
                return GameDefine.GetGongStageLevel(LogicStage);
            }
        }

        public bool CheckMagic(string name)
        {
            return Magics.Contains(name);
        }

        /// <summary>
        /// Only the first addition of a magic shows the magic mini-help, and only for a
        /// player-owned, non-visitor Npc.
        /// </summary>
        public void AddMagic(string name)
        {
            if (!Magics.Contains(name))
            {
                Magics.Add(name);

                if (me.IsPlayerThing && !me.IsVistor)
                {
                    UILogicMgr.Instance.ShowMiniHelp((int)UIMiniHelpKind.Magic);
                }
            }
        }

        /// <summary>
        /// The stored penalty plus the GodPenaltyAddV property; AddPenalty changes only the stored
        /// part.
        /// </summary>
        public float GetPenalty()
        {
            return GodPenalty + me.GetProperty("GodPenaltyAddV");
        }

        public void AddPenalty(float v)
        {
            GodPenalty += v;
        }

        /// <summary>
        /// Multiplier applied to practice speed in DoPractice. It stays at 1 without a usable
        /// master, when the master's stage is lower, or at an equal stage with less StageValue.
        /// Otherwise it is 1.5 when master and Npc share the same Gong object and 1.2 when they do
        /// not.
        /// </summary>
        public float GetMasterEffect()
        {
            var m = Master;
            if (m == null || m.IsDeath || m.IsCorpse || m.IsPuppet || m.IsZombie)
            {
                return 1;
            }

            if (m.PropertyMgr.Practice.LogicStage < LogicStage)
            {
                return 1;
            }

            if (m.PropertyMgr.Practice.LogicStage == LogicStage && m.PropertyMgr.Practice.StageValue < StageValue)
            {
                return 1;
            }

            if (m.PropertyMgr.Practice.Gong == Gong)
            {
                return 1.5f;
            }

            return 1.2f;
        }

        /// <summary>
        /// Returns true only when the formula was newly added.
        /// </summary>
        public bool LearnDanFormulas(string name)
        {
            if (!DanFormulas.Contains(name))
            {
                DanFormulas.Add(name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the spell was newly added.
        /// </summary>
        public bool LearnSpell(string name)
        {
            if (!Spells.Contains(name))
            {
                Spells.Add(name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null without a Gong or before the first stage. Otherwise it indexes Stages directly, so
        /// StageIndex must be below the stage count.
        /// </summary>
        public GongStage CurStage
        {
            get
            {
                if (Gong == null || StageIndex < 0)
                {
                    return null;
                }
                return Gong.Stages[StageIndex];
            }
        }

        public float GetDaoHangMax()
        {
            return me.GetProperty("MaxAbilityLv");
        }

        public bool CheckDaoHang(float v)
        {
            return true;
        }

        /// <summary>
        /// Learns an esoterica by id unless it is already known. If the current Gong's tree has a
        /// node for it, the node path is used, so DaoHang and LearnedTree stay consistent.
        /// Otherwise it is applied directly, charged by Difficulty times expp, added to DaoHang and
        /// recorded in EsotericaList.
        /// </summary>
        public void LearnEsotericaEx(string id, float expp = 1, bool msg = true)
        {
            if (!CanBeTeach(id))
            {
                return;
            }
            var gongTree = PracticeMgr.Instance.SkillTree.GetGongTree(Gong.Name);

            foreach (var item in gongTree)
            {
                var itemDef = PracticeMgr.Instance.SkillTree.GetDef(item);

                if (itemDef.Esoteriac == id)
                {
                    if (!IsLearnedTreeUnit(item))
                    {
                        LearnTreeNode(itemDef, expp, msg);
                    }
                    // Returns after the first matching node whether or not it was learned, so the
                    // direct path below never runs for an esoterica that belongs to the tree.
                    return;
                }
            }

            var esoteData = EsotericaMgr.Instance.GetSysEsoterica(id);

            EsotericaMgr.Instance.EsotericaFinish(me, id, msg, true);
            var cost = GetTreeExpNeed(esoteData.Difficulty) * expp;
            AddTreeExp(-cost, false);
            DaoHang += esoteData.Difficulty;

            me.PropertyMgr.Practice.AddEsotericaList(id);
        }

        /// <summary>
        /// Creates the list if needed and ignores duplicates. The first addition of an esoterica
        /// whose template is not hidden also raises EsotercaCount.
        /// </summary>
        public void AddEsotericaList(string id)
        {
            if (null == EsotericaList)
            {
                EsotericaList = new List<string>();
            }
            if (!EsotericaList.Contains(id))
            {
                var SysData = EsotericaMgr.Instance.GetEsoterica(id);
                var SysDef = EsotericaMgr.Instance.GetEsotericaTemplate(SysData.TID);
                if (SysDef.Hide <= 0)
                {
                    EsotercaCount++;
                }
                EsotericaList.Add(id);
            }
        }

        /// <summary>
        /// Feeds experience to the esoterica item in the Esoterica equip slot and returns true when
        /// there is nothing to learn or when learning completes. With a teaching npc, the amount is
        /// checked against the npc's stage and scaled first. Completion applies the esoterica,
        /// records it, removes the item from equipment, bag and world, posts a message, and ends
        /// Skill practice mode.
        /// </summary>
        public bool AddEsotericaExp(float exp, Npc npc = null, g_emEsotericaType type = g_emEsotericaType.None)
        {
            var mjitem = me.Equip.GetEquip(g_emEquipType.Esoterica);
            if (null == mjitem)
            {
                return true;
            }
            var data = EsotericaMgr.Instance.GetEsoterica(mjitem.EsotericaID);
            var def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);

            if (null != npc)
            {
                // A teacher whose GongStateLevel is below the esoterica's GLevel cannot teach it,
                // and the call returns false without adding anything.
                if (npc.PropertyMgr.Practice.GongStateLevel < data.GLevel)
                {
                    return false;
                }

                // Example: a teacher with Intelligence 8 doubles the amount (8 * 0.25). If the
                // item is bound to that teacher, a further 2.4 gives 4.8 times the original.
                exp *= npc.PropertyMgr.Intelligence * 0.25f;

                if (mjitem.Bind2Npc == npc.ID)
                {
                    exp *= 2.4f;
                }

            }
            // Completion is decided by comparing the value returned by NpcLearnIt for this Npc
            // against the esoterica's Exp.
            exp = data.NpcLearnIt(me.ID, exp);

            if (exp >= data.Exp)
            {
                if (null != npc && npc.IsPlayerThing && !npc.IsVistor)
                {
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Esoterica_Count, 1f);
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Esoterica, 1);
                }
                EsotericaMgr.Instance.EsotericaFinish(me, mjitem.EsotericaID);
                AddEsotericaList(mjitem.EsotericaID);
                me.Equip.UnEquipItem(g_emEquipType.Esoterica, false);
                me.Bag.RemoveItem(mjitem);

                ThingMgr.Instance.RemoveThing(mjitem);

                MsgMgr.Instance.AddMsg(20, me);

                if (me.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Skill)
                {
                    me.PropertyMgr.Practice.ChangeMode(g_emPracticeBehaviourKind.None);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Learns the item's esoterica at full cost through LearnEsotericaEx and then removes the
        /// item from equipment, bag and world. The achievement and tracking counts are added before
        /// learning, even when LearnEsotericaEx skips an already known esoterica.
        /// </summary>
        public void LearnEsoterica(ItemThing mjitem)
        {
            var data = EsotericaMgr.Instance.GetEsoterica(mjitem.EsotericaID);

            var def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);

            if (me.IsPlayerThing && !me.IsVistor)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Esoterica_Count, 1f);
                GameWatch.Instance.BuryingPoint(BuryingPointType.Esoterica, 1);
            }

            LearnEsotericaEx(mjitem.EsotericaID);
            me.Equip.UnEquipItem(mjitem);
            me.Bag.RemoveItem(mjitem);
            ThingMgr.Instance.RemoveThing(mjitem);
        }

        /// <summary>
        /// Reapplies every effect earned so far to the Npc, for example after it has been taken
        /// over. This includes rewards of each neck passed, tree node esoterica and listed
        /// esoterica, all without messages. It then settles the cloud.
        /// </summary>
        public void RefushAfterBeRobBody(bool rob = false)
        {
            GongStage curStage = CurStage;
            GongStageNeck curNeck = CurNeck;

            for (int i = 0; i <= StageIndex; i++)
            {
                GongStage stage = Gong.Stages[i];
                // In the current stage only necks up to NeckIndex are counted, and the neck still
                // being held (TouchNeck) is skipped because it has not been broken. Every earlier
                // stage replays all of its necks.
                if (curStage == stage && stage.Necks != null)
                {
                    for (int j = 0; j <= NeckIndex; j++)
                    {
                        GongStageNeck gongStageNeck = stage.Necks[j];
                        if (!TouchNeck || gongStageNeck != curNeck)
                        {
                            GetBronkenNeckRewards(gongStageNeck, false);
                        }
                    }
                    continue;
                }
                if (stage.Necks != null)
                {
                    foreach (GongStageNeck neck in stage.Necks)
                    {
                        GetBronkenNeckRewards(neck, false);
                    }
                }
            }
            
            // EsotericaFinish is called with false for both flags here, so effects are reapplied
            // without the messages and extras a first-time learn passes.
            if (null != LearnedTree)
            {
                foreach (var item in LearnedTree)
                {
                    var def = PracticeMgr.Instance.SkillTree.GetDef(item);
                    if (null != def && !string.IsNullOrEmpty(def.Esoteriac))
                    {
                        EsotericaMgr.Instance.EsotericaFinish(me, def.Esoteriac, false, false);
                    }
                }
            }

            if (null != EsotericaList)
            {
                foreach (var item in EsotericaList)
                {
                    EsotericaMgr.Instance.EsotericaFinish(me, item, false, false);
                }
            }

            // A cloud is kept only while the current neck is a God or Thunder neck; otherwise it
            // is destroyed and the ID cleared.
            if (JieCloudID != 0)
            {
                if (curNeck == null || (curNeck.Kind != g_emGongBottleNeckType.God && curNeck.Kind != g_emGongBottleNeckType.Thunder))
                {
                    var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);
                    if (fb != null)
                    {
                        fb.CloudKillSelf();
                    }
                    JieCloudID = 0;
                }
            }

            // With rob set and a cloud still recorded, a new cloud is created for the Npc, and
            // JieCloudID is overwritten with the new fabao's ID.
            if (rob && JieCloudID != 0)
            {
                AddJieCloud();
            }
        }

        /// <summary>
        /// Null without a Gong or on the last stage; otherwise the stage after StageIndex (stage 0
        /// when StageIndex is -1).
        /// </summary>
        public GongStage NextStage
        {
            get
            {
                if (null == Gong)
                {
                    return null;
                }

                if (StageIndex == Gong.Stages.Count - 1)
                {
                    return null;
                }
                return Gong.Stages[StageIndex + 1];
            }
        }

        /// <summary>
        /// Returns the neck being held. It is null without a Gong, before any neck, while TouchNeck
        /// is clear, or when NeckIndex is past the stage's neck list.
        /// </summary>
        public GongStageNeck CurNeck
        {
            get
            {
                if (Gong == null || NeckIndex < 0 || !TouchNeck)
                {
                    return null;
                }

                var necks = Gong.Stages[StageIndex].Necks;
                if (NeckIndex >= necks.Count)
                {
                    return null;
                }
                return necks[NeckIndex];
            }
        }

        /// <summary>
        /// Returns the next neck to reach in the current stage, the first one while NeckIndex is
        /// -1, or null when the stage has no further necks.
        /// </summary>
        public GongStageNeck NextNeck
        {
            get
            {
                if (null == Gong)
                {
                    return null;
                }

                var necks = Gong.Stages[StageIndex].Necks;
                if (NeckIndex >= necks.Count - 1)
                {
                    return null;
                }

                return necks[NeckIndex + 1];
            }
        }

        public bool IsZhuJi { get { return ZhuJiValue >= ZHUJI_MAGIC; } }

        /// <summary>
        /// Example: Age 20, a base-attribute sum of 30 and no bonus property give 40/20 + 30/10 =
        /// 5. The sum is cached in FiveBaseTol the first time, so later attribute changes are not
        /// reflected.
        /// </summary>
        public float Potential
        {
            get
            {
                if (FiveBaseTol == 0)
                {
                    FiveBaseTol = me.PropertyMgr.Perception + me.PropertyMgr.Physique + me.PropertyMgr.Charisma + me.PropertyMgr.Intelligence + me.PropertyMgr.Luck;
                }

                return 40f / me.Age + FiveBaseTol / 10f + me.GetProperty("PotentialOfBasepracticeAddValue");
            }
        }

        /// <summary>
        /// Binds the owner and repairs state after loading. When loading with a Gong and a current
        /// stage, it rebuilds either the ratio or the absolute stage value, depending on the save's
        /// LoadVersion. If the Npc is at a neck, StageValue is pinned back to that neck's location.
        /// </summary>
        public void Init(Npc n)
        {
            me = n;

            if (null == LearnedTree)
            {
                LearnedTree = new List<string>();
            }

            if (WorldMgr.Instance.IsLoading && Gong != null)
            {
                if (CurStage != null)
                {
                    // Saves at or below this LoadVersion derive StageValueP from StageValue; newer
                    // saves rebuild StageValue from the stored ratio and the stage's current
                    // Value.
                    if (GameWatch.Instance.LoadVersion <= 0.9419f)
                    {
                        StageValueP = StageValue / CurStage.Value;
                    }
                    else
                    {
                        StageValue = StageValueP * CurStage.Value;
                    }
                }

                var neckc = CurNeck;
                if (neckc != null && TouchNeck)
                {
                    // Example: a neck Location of 0.5 and a stage Value of 1000 set StageValue to
                    // 500, the point where the neck was entered.
                    StageValue = neckc.Location * CurStage.Value;
                }
            }
        }

        /// <summary>
        /// Destroys the cloud fabao if it still exists and always clears the ID once one was
        /// recorded.
        /// </summary>
        public void KillCloud()
        {
            if (JieCloudID != 0)
            {
                var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);
                if (fb != null)
                {
                    fb.CloudKillSelf();
                }
                JieCloudID = 0;
            }
        }

        /// <summary>
        /// Remaining seconds of the current neck's countdown, floored at 0. The remainder is the
        /// countdown plus NeckCountdownAddV minus the world time since TimeEnterNeck. It returns -1
        /// when no neck is held or the neck has no countdown.
        /// </summary>
        public float GetNeckCountdown()
        {
            if (TouchNeck)
            {
                var neckc = CurNeck;
                if (neckc.NeckCountdown > 0)
                {
                    return Mathf.Max(0, neckc.NeckCountdown + me.GetProperty("NeckCountdownAddV") - (World.Instance.TolSecond - TimeEnterNeck));
                }
            }
            return -1;
        }

        /// <summary>
        /// Per-tick driver for neck countdowns. It does nothing for dead Npcs or those flagged
        /// FLAG_PRACTICEDIE, and nothing while the Npc is flagged BrokenNeck, which keeps it from
        /// starting a second break.
        /// </summary>
        public void Step(float dt)
        {
            if (me.IsDeath || me.IsCorpse || me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
            {
                return;
            }


            // While the Npc cannot act, or is flagged FLAG_PRACTIVING after a God break, elapsed
            // time is added to TimeEnterNeck, so the countdown does not advance during that time.
            if (!me.CanDoAction || ( GodCount > 0 && me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTIVING)))
            {
                addNeckTtemp += dt;
                if (addNeckTtemp >= 0.1f)
                {
                    TimeEnterNeck += addNeckTtemp;
                    addNeckTtemp = 0;
                }
            }

            if (TouchNeck && !me.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
            {
                var neckc = CurNeck;
                if (neckc != null)
                {
                    if (neckc.NeckCountdown > 0)
                    {
                        var need = neckc.NeckCountdown + me.GetProperty("NeckCountdownAddV");
                        var countdown = need - (World.Instance.TolSecond - TimeEnterNeck);

                        ObnoVo.Fight.FabaoBase fb = null;

                        if (JieCloudID != 0)
                        {
                            fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);

                            if (fb != null)
                            {
                                // Cloud progress runs from 0 up to 1 over the last 600 seconds, or
                                // over the whole countdown when it is shorter. Example: need 1200
                                // and 300 left give 1 - 300/600 = 0.5; need 400 and 100 left give
                                // 0.75.
                                if (countdown < 600f)
                                {
                                    fb.SetJieCloudProgress(Mathf.Lerp(1f, 0f, countdown / Mathf.Min(600f,need)));
                                }
                                else
                                {
                                    fb.SetJieCloudProgress(0);
                                }
                            }
                            else
                            {
                                // A recorded cloud that the fabao manager no longer knows is
                                // forgotten.
                                JieCloudID = 0;
                            }
                        }

                        // When time runs out, an Npc able to act gets a BrokenNeck command and job
                        // on its current tile, together with a message and a change event. An Npc
                        // that cannot act starts the break immediately through BeginBroken.
                        if (countdown <= 0 && !me.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
                        {
                            if (me.CanDoAction)
                            {
                                var building = me.map.Things.GetThingAtGrid(me.Key, g_emThingType.Building);

                                var cmd = me.AddCommand("BrokenNeck", me.Key, building);
                                var brokenjob = JobMgr.Instance.CreateJob("JobBrokenNeck", cmd);
                                me.JobEngine.BeginJob(brokenjob);

                                MsgMgr.Instance.AddMsg(21, me);

                                EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);
                            }
                            else
                            {
                                BeginBroken();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a cloud item with a very large MaxLing, gives it an element, spawns the cloud
        /// fabao for this Npc and stores its ID. It does not check or remove an existing cloud
        /// first.
        /// </summary>
        public void AddJieCloud()
        {
            if (me.IsDeath || me.IsCorpse)
            {
                return;
            }

            var itemat = ItemRandomMachine.CreateJieCloud();
            itemat.Fabao.SetProperty(ObnoVo.Fight.g_emFaBaoP.MaxLing, 9999999);


            // The element defaults to the reverse of the Gong's element from
            // ReverseElementContraryMap, and any GodElement other than None takes precedence.
            g_emElementKind elementKind = g_emElementKind.None;
            if (Gong.ElementKind != g_emElementKind.None)
            {
                elementKind = (g_emElementKind)GameDefine.ReverseElementContraryMap[(int)Gong.ElementKind];
            }

            if (GodElement != g_emElementKind.None)
            {
                elementKind = GodElement;
            }
            itemat.SetElementKind(elementKind);


            var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.CreateJieCloud(itemat, me);

            JieCloudID = fb.ID;
        }

        public bool IsWaitReceive()
        {
            return me.HasSpecialFlag(g_emNpcSpecailFlag.WaitReceive);
        }

        /// <summary>
        /// Withdraws a pending apprenticeship by finishing the master's ReceiveApprentice command
        /// addressed to this Npc. If the master is missing, dead or invalid, it returns before
        /// clearing MasterID.
        /// </summary>
        public void CancelApprentice()
        {
            if (null == Master)
            {
                return;
            }

            if (Master.IsDeath)
            {
                return;
            }

            if (!Master.IsValid)
            {
                return;
            }
            var cmds = Master.CheckCommand("ReceiveApprentice");

            if (null == cmds)
            {
                return;
            }

            var cmdr = cmds.Find(c =>
            {
                var cmdrr = c as CommandReceiveApprentice;
                return cmdrr != null && cmdrr.NpcID == me.ID;
            });

            if (null != cmdr)
            {
                cmdr.FinishCommand(true);
            }


            MasterID = 0;
        }

        public void SetBehavourKind(g_emPracticeBehaviourKind k)
        {
            BehaviourKind = k;
        }

        /// <summary>
        /// Adds an amount of one resource kind. Ling and Age go to the Npc, Experience and
        /// Understand are stored here, and Stage goes through AddPractice. Reaching
        /// UNDERSTAND_MAGIC breaks the neck at once, and an unknown kind triggers an assertion.
        /// </summary>
        public void AddResource(g_emPracticeResourceType t, float v)
        {
            switch (t)
            {
                case g_emPracticeResourceType.Ling:
                    me.AddLing(v);
                    break;
                case g_emPracticeResourceType.Age:
                    me.AddMaxAge(v);
                    break;
                case g_emPracticeResourceType.Experience:
                    ExperiencV += v;
                    break;
                case g_emPracticeResourceType.Understand:
                    UnderstandV += v;
                    if (UnderstandV >= UNDERSTAND_MAGIC)
                    {
                        BrokenNeck(false);
                    }
                    break;
                case g_emPracticeResourceType.Stage:
                    AddPractice(v);
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Tests whether v of a resource is available. Age requires strictly more remaining
        /// lifespan than v, while every other kind accepts equality.
        /// </summary>
        public bool CheckResource(g_emPracticeResourceType t, float v)
        {
            switch (t)
            {
                case g_emPracticeResourceType.Ling:
                    return me.LingV >= v;
                case g_emPracticeResourceType.Age:
                    return me.MaxAge - me.Age > v;
                case g_emPracticeResourceType.Experience:
                    return ExperiencV >= v;
                case g_emPracticeResourceType.Understand:
                    return UnderstandV >= v;
                case g_emPracticeResourceType.Stage:
                    return StageValue >= v;
                default:
                    GException.G_Assert(false);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Mirror of AddResource for paying a cost, except that Understand never triggers a break.
        /// A Stage cost lowers StageValue through SetStageValue, which floors it at 0.
        /// </summary>
        private void CostResource(g_emPracticeResourceType t, float v)
        {
            switch (t)
            {
                case g_emPracticeResourceType.Ling:
                    me.AddLing(-v);
                    break;
                case g_emPracticeResourceType.Age:
                    me.AddMaxAge(-v);
                    break;
                case g_emPracticeResourceType.Experience:
                    ExperiencV -= v;
                    break;
                case g_emPracticeResourceType.Understand:
                    UnderstandV -= v;
                    break;
                case g_emPracticeResourceType.Stage:
                    SetStageValue(StageValue - v);
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Pays the held neck's resource costs and one of each required item from the bag; without
        /// a held neck it does nothing.
        /// </summary>
        public void BrokenNeckCost()
        {
            var neck = CurNeck;
            if (neck == null)
            {
                return;
            }

            if (null != neck.ResourceCost)
            {
                foreach (var item in neck.ResourceCost)
                {
                    CostResource(item.kind, item.value);
                }
            }

            if (null != neck.ItemCost)
            {
                foreach (var item in neck.ItemCost)
                {
                    me.Bag.CostItem(item.name, 1, item.tag, item.minlevel, item.maxlevel);
                }
            }
        }

        /// <summary>
        /// True when a neck is held and all its resource costs can be paid. Each item cost must be
        /// in the bag, or else FindItems must locate it on the map, with null meaning it is not
        /// available.
        /// </summary>
        public bool CheckNeckCondition()
        {
            var neck = CurNeck;
            if (neck == null)
            {
                return false;
            }

            if (null != neck.ResourceCost)
            {
                foreach (var item in neck.ResourceCost)
                {
                    if (!CheckResource(item.kind, item.value))
                    {
                        return false;
                    }
                }
            }

            if (null != neck.ItemCost)
            {
                foreach (var item in neck.ItemCost)
                {
                    int Index;
                    if (me.Bag.FindItem(item.name, 1, out Index, false, item.tag, item.minlevel, item.maxlevel) == null)
                    {
                        var items = me.map.Things.FindItems(me, 9999, item.count, item.name, 0, item.tag, item.minlevel, item.maxlevel);
                        if (null == items)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// With a master, the Npc is flagged WaitReceive, a ReceiveApprentice command is queued on
        /// the master, and MasterID and, optionally, the Gong are set ahead of acceptance. Without
        /// a master, the Npc becomes a root apprentice, takes the named Gong and starts the
        /// JobPracticeFeeling job.
        /// </summary>
        public void PreApprentice(string gongname, Npc master = null)
        {
            if (master != null)
            {
                me.SetSpecialFlag(g_emNpcSpecailFlag.WaitReceive, 1);
                var cmd = master.AddCommand("ReceiveApprentice", me);
                MasterID = master.ID;
                if (!string.IsNullOrEmpty(gongname))
                {
                    Gong = PracticeMgr.Instance.GetGongDef(gongname);
                }

            }
            else
            {
                Apprentice(null);
                Gong = PracticeMgr.Instance.GetGongDef(gongname);
                Up2DiscipleBefore();
            }
        }

        /// <summary>
        /// Works out a relation name from the two MasterFlag strings. Each flag is the Npc's
        /// apprentice index prepended to its master's flag, so a length difference is a difference
        /// in generations. A gap of more than two generations returns a fixed name, and different
        /// last characters (different root) return null.
        /// </summary>
        public string GetApprenticeRelation(Npc to)
        {
            var other = to.PropertyMgr.Practice.MasterFlag;

            if (MasterFlag == null || other == null) { return null; }
            int dif = MasterFlag.Length - other.Length;
            if (dif > 2)
            {
                return "PracticeOtherChildChild";
            }
            if (dif < -2)
            {
                return "PracticeOtherMasterMaster";
            }

            if (MasterFlag[MasterFlag.Length - 1] != other[other.Length - 1])
            {
                return null;
            }

            int sameTol = 0;

            int min = Mathf.Min(MasterFlag.Length, other.Length);
            int minI = min;

            // The loop compares characters from the end of both flags. sameTol becomes 1 if any
            // position matches, and minI ends as the offset of the last mismatching position, or
            // the shorter length if none mismatch.
            for (int i = 0; i < min; i++)
            {
                if (MasterFlag[MasterFlag.Length - i - 1] == other[other.Length - i - 1])
                {
                    sameTol = 1;
                }
                else
                {
                    minI = i;
                }
            }
            // The longer length minus minI is added and the result clamped to 0..4; the length
            // difference and this value index the ApprenticeRelations table.
            sameTol = sameTol + Mathf.Max(MasterFlag.Length, other.Length) - minI;

            sameTol = Mathf.Clamp(sameTol, 0, 4);

            return GameDefine.ApprenticeRelations[dif][sameTol];
        }

        /// <summary>
        /// Refreshes relations in both directions between this Npc and every other valid,
        /// non-visitor disciple of the player, skipping root Npcs whose flag is "0". It then
        /// repeats the update for the master, which recurses up the chain of masters.
        /// </summary>
        public void UpdateApprenticeFlag()
        {
            var list = me.map.Things.GetPlayerActiveNpcs();
            foreach (var item in list)
            {
                if (item == me || !item.IsValid || !item.IsDisciple || !me.IsDisciple || item.IsVistor || item.PropertyMgr.Practice.MasterFlag == "0")
                {
                    continue;
                }

                me.PropertyMgr.RelationData.AddRelationShip(item, item.PropertyMgr.Practice.GetApprenticeRelation(me));
                item.PropertyMgr.RelationData.AddRelationShip(me, GetApprenticeRelation(item));
            }

            if (Master != null)
            {
                Master.PropertyMgr.Practice.UpdateApprenticeFlag();
            }
        }

        /// <summary>
        /// Reads the first character of MasterFlag as a digit, or returns 9 when there is no flag.
        /// Example: "20" gives 2.
        /// </summary>
        public int GetApprenticeIndex()
        {
            if (string.IsNullOrEmpty(MasterFlag))
            {
                return 9;
            }
            return int.Parse(MasterFlag[0].ToString());
        }

        /// <summary>
        /// With a master, links to it, caps MasterRank at one more than the master's rank, builds
        /// MasterFlag and refreshes relations with disciples and this Npc's own apprentices.
        /// Without a master, the Npc becomes a root with the next school apprentice level and flag
        /// "0". Both cases raise NpcPracticeChange.
        /// </summary>
        public void Apprentice(Npc master)
        {
            if (master != null)
            {
                MasterID = master.ID;
                // The master's rank is read through Master, after MasterID has just been set to
                // the new master.
                MasterRank = Mathf.Min(MasterRank, Master.PropertyMgr.Practice.MasterRank + 1);

                SchoolMgr.Instance.NewApprenticeLevel(MasterRank);

                var len = master.PropertyMgr.Practice.ApprenticeList == null ? 0 : master.PropertyMgr.Practice.ApprenticeList.Count;
                // Example: a master with flag "0" and two entries in ApprenticeList gives this Npc
                // the flag "20".
                MasterFlag = len + master.PropertyMgr.Practice.MasterFlag;
                var list = me.map.Things.GetPlayerActiveNpcs();
                foreach (var item in list)
                {
                    if (item == me || !item.IsValid || (item.Rank != g_emNpcRank.Disciple) || item.IsVistor)
                    {
                        continue;
                    }
                    if (item != master && item.PropertyMgr.Practice.MasterFlag == "0")
                    {
                        continue;
                    }
                    me.PropertyMgr.RelationData.AddRelationShip(item, item.PropertyMgr.Practice.GetApprenticeRelation(me));
                    item.PropertyMgr.RelationData.AddRelationShip(me, GetApprenticeRelation(item));
                }

                // Existing apprentices of this Npc also get their relations recomputed, because
                // their own relation strings depend on this Npc's new flag.
                if (null != ApprenticeList && ApprenticeList.Count > 0)
                {
                    foreach (var item in ApprenticeList)
                    {
                        var disciple = ThingMgr.Instance.FindThingByID(item) as Npc;
                        if (null != disciple)
                        {
                            foreach (var nitem in list)
                            {
                                if (nitem == disciple || !nitem.IsValid || !nitem.IsDisciple || nitem.IsVistor)
                                {
                                    continue;
                                }
                                disciple.PropertyMgr.RelationData.AddRelationShip(nitem, nitem.PropertyMgr.Practice.GetApprenticeRelation(disciple));
                                nitem.PropertyMgr.RelationData.AddRelationShip(disciple, GetApprenticeRelation(nitem));
                            }
                        }
                    }
                }

                UpdateApprenticeFlag();
            }
            else
            {
                MasterRank = SchoolMgr.Instance.ApprenticeLevel + 1;
                SchoolMgr.Instance.NewApprenticeLevel(MasterRank);
                MasterFlag = "0";
            }

            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);

            if (master != null)
            {
                MsgMgr.Instance.AddMsg(22, me, master.GetName());
            }
        }

        /// <summary>
        /// Appends without a duplicate check, creating the list on first use.
        /// </summary>
        public void ReceiveApprentice(Npc npc)
        {
            if (null == ApprenticeList)
            {
                ApprenticeList = new List<int>();
            }
            ApprenticeList.Add(npc.ID);
        }

        /// <summary>
        /// Interrupts any Up2Disciple job and begins the JobPracticeFeeling job.
        /// </summary>
        public void Up2DiscipleBefore()
        {
            me.JobEngine.InterruptJob("Up2Disciple", true);
            me.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobPracticeFeeling"));
        }

        /// <summary>
        /// Turns the Npc into a disciple of the named Gong. It fills ZhuJi if needed, changes rank
        /// and Gong, rescales the Medicine and Manual skills, converts DouFa levels into random
        /// skill levels, and applies llevel silent stage upgrades. It then picks a ShieldID and
        /// resets the BasePracticeAchievements modifiers, moods and messages.
        /// </summary>
        public void Up2Disciple(string gongname, int llevel = 0)
        {
            if (!IsZhuJi)
            {
                AddZhuJi(ZHUJI_MAGIC);
            }

            if (me.Rank != g_emNpcRank.Disciple)
            {
                me.ChangeRank(g_emNpcRank.Disciple, true, false, true);
            }
            ChangeGong(gongname);

            if (me.IsPlayerThing && !me.IsVistor)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.SelectGong, GetFiveBaseEfficiency(), Gong.Name);
                GameWatch.Instance.BuryingPoint(BuryingPointType.Up2Disciple, gongname);
            }
            if (me.IsPlayerThing)
            {
                SchoolMgr.Instance.AddDiscipleCount(me);
                   
            }


            // Medicine and Manual lose their experience and keep a share of their level set by
            // DanQi. Example: DanQi 10 gives 0.4, so Medicine 12 becomes (int)(4.8 + 0.5) = 5.
            var dqf = me.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.DanQi) * 0.04f;
            var ol = me.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Medicine);
            ol =(int)(ol * dqf + 0.5f);
            var sk = me.PropertyMgr.SkillData.GetSkill(g_emNpcSkillType.Medicine);
            sk.Exp = 0;
            sk.BaseLevel = ol; 

            ol = me.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual);
            ol = (int)(ol * dqf + 0.5f);
            sk = me.PropertyMgr.SkillData.GetSkill(g_emNpcSkillType.Manual);
            sk.Exp = 0;
            sk.BaseLevel = ol;

            // Each DouFa level grants one base level to a skill type picked at random from the
            // three enum values starting at 13.
            var dsll = me.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.DouFa);
            while (dsll > 0)
            {
                dsll--;
                me.PropertyMgr.SkillData.AddSkillBaseLevel((g_emNpcSkillType)(13+World.RandomRange(0,3)), 1, true);
            }

            for (int i = 0; i < llevel; i++)
            {
                UpgradeStage(true);
            }

            // Later rolls override earlier ones. The first roll picks 90011 with a 0.3 chance,
            // otherwise RandomRange(90007, 90011). A 0.5 roll switches to an element-based ID when
            // the Gong has an element, and a sex-dependent roll, 0.3 for female and 0.01 for male,
            // can switch to 90012.
            if (World.RandomRate(0.3f))
            {
                ShieldID = 90011;
            }
            else
            {
                ShieldID = World.RandomRange(90007, 90011);
            }

            if (Gong.ElementKind != g_emElementKind.None && World.RandomRate(0.5f))
            {
                ShieldID = 90000 + (int)Gong.ElementKind;
            }

            if (me.Sex == g_emNpcSex.Female && World.RandomRate(0.3f) || me.Sex == g_emNpcSex.Male && World.RandomRate(0.01f))
            {
                ShieldID = 90012;
            }

            if (SchoolMgr.Instance.Created && SchoolMgr.Instance.MasterID == 0)
            {
                SchoolMgr.Instance.UpdateMaster();
            }
            me.RemoveModifier("BasePracticeAchievements1");
            me.RemoveModifier("BasePracticeAchievements2");
            me.RemoveModifier("BasePracticeAchievements3");

            me.AddMood("BecomeDisciple");

            if (World.Instance.NewBee && me.IsPlayerThing && !me.IsVistor)
            {
                TeachMgr.Instance.FinishTask(6);
            }

            MsgMgr.Instance.RemoveMsgByThing(me);

            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);
        }


        /// <summary>
        /// Switches to the named Gong and restarts progress at stage 0 with no neck and no value.
        /// Passing the current Gong's name does nothing, while a null or empty name keeps the Gong
        /// but still resets progress.
        /// </summary>
        public void ChangeGong(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (null != Gong && Gong.Name == name)
                {
                    return;
                }
                Gong = PracticeMgr.Instance.GetGongDef(name);
            }

            StageIndex = -1;
            SetStageValue(0);
            NeckIndex = -1;
            NeckTryCount = 0;
            UpgradeStage(false);
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);
        }

        /// <summary>
        /// Applies the rewards of a broken neck, unless noaward is set, and collects their
        /// descriptions: the modifier, property increases, and esoterica added to EsotericaList. A
        /// God neck also adds a god count to the attack fabao, even without rewards. Teach mode and
        /// msg false suppress the summary window.
        /// </summary>
        private void GetBronkenNeckRewards(GongStageNeck neck, bool msg = true, bool noaward = false)
        {
            if (GameMain.Instance.TeachMode)
            {
                msg = false;
            }
            if (neck != null)
            {
                var rt = string.Empty;
                if (!noaward)
                {
                    if (!string.IsNullOrEmpty(neck.AddModifier))
                    {
                        float v = 1;
                        var md = me.PropertyMgr.AddModifier(neck.AddModifier, v);
                        if (null != md)
                        {
                            rt += md.ModifierDesc + '\n';
                        }
                    }

                    if (neck.AddEsotericaMax != 0)
                    {
                        
                        rt += PropertyMgr.Instance.GetPropertyAddtionDesc("EsotericaNum", me, neck.AddEsotericaMax) + '\n';
                        me.PropertyMgr.ModifierProperty("EsotericaNum", neck.AddEsotericaMax);
                    }

                    if (neck.AddLingAbsorbSpeed != 0)
                    {
                        rt += PropertyMgr.Instance.GetPropertyAddtionDesc("LingAbsorbSpeed", me, neck.AddLingAbsorbSpeed) + '\n';
                        me.PropertyMgr.ModifierProperty("LingAbsorbSpeed", neck.AddLingAbsorbSpeed);
                    }

                    if (neck.AddLingMax != 0)
                    {
                        rt += PropertyMgr.Instance.GetPropertyAddtionDesc("NpcLingMaxValue", me, neck.AddLingMax) + '\n'; 
                        me.PropertyMgr.ModifierProperty("NpcLingMaxValue", neck.AddLingMax);
                    }

                    if (neck.AddMaxAge != 0)
                    {
                        rt += PropertyMgr.Instance.GetPropertyAddtionDesc("MaxAge", me, neck.AddMaxAge) + '\n';
                        me.PropertyMgr.ModifierProperty("MaxAge", neck.AddMaxAge);
                    }

                    if (null != neck.Esoterocas)
                    {
                        foreach (var item in neck.Esoterocas)
                        {
                            var def = EsotericaMgr.Instance.GetSysEsoterica(item);
                            EsotericaMgr.Instance.EsotericaFinish(me, def.Name, msg);
                            me.PropertyMgr.Practice.AddEsotericaList(def.Name);
                        }
                    }

                  
                }

                // This step runs even with noaward set, so repeated God necks still credit the
                // equipped attack fabao.
                if (neck.Kind == g_emGongBottleNeckType.God)
                {
                    var fb = me.GetEquip(g_emEquipType.AtkFabao);
                    if (null != fb)
                    {
                        fb.Fabao.AddGodCount(1);
                    }
                }

                if (msg && !string.IsNullOrEmpty(rt))
                {
                    Wnd_Message.Show(rt, 1, null, true, string.Format("{0}瓶颈突破成功", me.GetName()));
                }
            }
        }

        /// <summary>
        /// Interpolates the season table for the element, which defaults to the Gong's element, and
        /// returns 1 for no element. Example: a season point of 1.25 blends table entries 1 and 2
        /// at t = 0.25.
        /// </summary>
        public float Season2Practice(g_emElementKind kind = g_emElementKind.None, float day = -1f)
        {
            if (kind == g_emElementKind.None)
            {
                kind = Gong.ElementKind;
            }

            if (kind == g_emElementKind.None)
            {
                return 1;
            }

            float season = me.world.Weather.GetSeasonPoint(day);
            int a = (int)season;
            float t = season - a;

            var arr = GameDefine.mapSeasonPractice[(int)kind - 1];
            float v = Mathf.Lerp(arr[a], arr[a + 1], t);

            return v;
        }

        /// <summary>
        /// Adds one tick of practice. The base rate is the five-base efficiency times a tile ling
        /// factor, emotion, mind state, element power, the master effect, the special coefficient,
        /// season and event bonus. Building or terrain effectiveness and a gold bonus follow. The
        /// tick also restores Rest and adds moods based on the tile's ling and element power.
        /// </summary>
        public void DoPractice(float dt)
        {
            Npc me = this.me;
            float ling = 0f;
            float temp = 1f;
            if (me.PropertyMgr.Practice.Gong.ElementKind != g_emElementKind.None)
            {
                ling = me.map.GetElementPower(me.Key, me.PropertyMgr.Practice.Gong.ElementKind);
                temp = GameDefine.GetValueByMap<float>(GameDefine.ElementPower2PracticeEfficiency, ling);
            }


            float e = me.map.GetLing(me.Key);
            // The factor 0.7 + e/250 equals 1 at a tile ling of 75. Example: e = 200 gives 1.5.
            float basev = 0.4f * me.PropertyMgr.Practice.GetFiveBaseEfficiency() * (0.7f + e / 250f)
                          * me.GetProperty("EmotionEfficiency")
                          * GameDefine.MindState2PracticeSpeed[me.Needs.GetNeedLevel(g_emNeedType.MindState)]
                          * temp
                          * me.PropertyMgr.Practice.GetMasterEffect()
                          * me.GetProperty("DeepPracticeSpeedSpecialCoefficient")
                          * Season2Practice()
                          * (1f + GameEventMgr.Instance.GetCurDriver().PracticeAddp);

            // ft scales rest recovery. Inside a building it is the building's RestEffectiveness
            // when positive, else 1; outside it is the terrain's PracticeEffectiveness, which also
            // decides the SitCrosslegged2 mood at 1.2 and above.
            float ft = 1f;
            if (me.InBuilding != null)
            {
                basev *= me.InBuilding.PracticeEffectiveness;
                if(me.InBuilding.RestEffectiveness > 0)
                {
                    ft = me.InBuilding.RestEffectiveness;
                }
            }
            else
            {
                var terrain = me.map.Terrain.GetTerrain(me.Key);
                ft = terrain.PracticeEffectiveness;
            }

            if (me.PropertyMgr.Practice.GoldLevel > 0)
            {
                basev *= 1f + GameEventMgr.Instance.GetCurDriver().GoldAddtion;
            }

            me.PropertyMgr.Practice.AddPractice(basev * dt);
            me.Needs.AddNeedValue(g_emNeedType.Rest, 0.417f * ft * dt * me.GetProperty("FatigueRecoveryConstant"));


            if (ft >= 1.2f)
            {
                me.AddMood("SitCrosslegged2");
            }

            if (me.InBuilding == null)
            {
                me.AddMood("SitCrosslegged1");
            }

            me.AddMood(GameDefine.GetValueByMap<string>(GameDefine.PracticeLing2MoonNameMap, e));
            if (me.PropertyMgr.Practice.Gong.ElementKind != g_emElementKind.None)
            {
                me.AddMood(GameDefine.GetValueByMap<string>(GameDefine.PracticeElement2MoonNameMap, ling));
            }
        }

        /// <summary>
        /// Reaching a GodCount of exactly 1 clears every mood once; later increments do not.
        /// </summary>
        public void AddGodCount(int v)
        {
            GodCount += v;
            if (GodCount == 1)
            {
                me.PropertyMgr.MoodData.RemoveAllMood();
            }
        }

        /// <summary>
        /// Completes the held neck and returns false when none is held or it is a Die neck. God
        /// necks return early: either the Npc ascends and is removed, or GodCount rises and the
        /// same neck is re-armed with a fresh cloud and timer. Other necks release TouchNeck, clear
        /// tries and upgrade the stage once StageValue has reached the stage's Value.
        /// </summary>
        public bool BrokenNeck(bool god = false)
        {
            KLog.Dbg("BrokenNeck");

            JieCloudID = 0;

            var neck = CurNeck;
            if (neck == null || neck.Kind == g_emGongBottleNeckType.Die)
            {
                return false;
            }

            if (neck != null)
            {
                GameWatch.Instance.BuryingPoint(BuryingPointType.BrokenNeck, 1);

                // Once GodCount is positive, rewards are neither granted nor announced, so only
                // the first pass of a neck pays out.
                GetBronkenNeckRewards(neck, GodCount > 0 ? false : true, GodCount > 0 ? true : false);


                me.PropertyMgr.MoodData.RemoveMoodByGroup("BottleNeck");
                if (neck.Kind == g_emGongBottleNeckType.Thunder)
                {
                    me.AddMood("ThunderDisaster2");
                    if (JieCloudID != 0)
                    {
                        var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);
                        if (fb != null)
                        {
                            fb.CloudKillSelf();
                        }
                        JieCloudID = 0;
                    }
                }
                else if (neck.Kind == g_emGongBottleNeckType.Gold)
                {
                    me.AddMood("Dan2");

                    if (GoldLevel <= 3)
                    {
                        me.AddMood("Dan3");
                    }
                    else if (GoldLevel >= 4 && GoldLevel <= 6)
                    {
                        me.AddMood("Dan4");
                    }
                }
                else if (neck.Kind == g_emGongBottleNeckType.God)
                {
                    // With god set the Npc is killed, turned into a corpse and destroyed, and game
                    // event 10018 is triggered.
                    if (god)
                    {
                        GameWatch.Instance.BuryingPoint(BuryingPointType.God, Gong.Name);
                        GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.God_Count, 1f);

                        if (me.IsPlayerThing && !me.IsVistor)
                        {
                            GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.God, 0, Gong.Name);
                        }
                        me.PropertyMgr.BodyData.Kill("飞升", true);
                        me.ChangeToCorpse(true);
                        me.DestroySelf();

                        GameEventMgr.Instance.TriggerEvent(10018, me);
                    }
                    else
                    {
                        me.AddMood("ThunderDisaster2");
                        if (JieCloudID != 0)
                        {
                            var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);
                            if (fb != null)
                            {
                                fb.CloudKillSelf();
                            }
                            JieCloudID = 0;
                        }


                        // TouchNeck stays set and TimeEnterNeck restarts, so Step counts down this
                        // God neck again with a newly created cloud of a random element from 1 to
                        // 5.
                        AddGodCount(1);
                        GameWatch.Instance.BuryingPoint(BuryingPointType.GodCount, GodCount);
                        GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.GroundGod, GodCount);

                        StoryBroken = 0;
                        MsgMgr.Instance.RemoveMsg(26, me);

                        me.AddMood("ThunderDisaster1");
                        GodElement = (g_emElementKind)World.RandomRange(1, 6);
                        AddJieCloud();
                        TimeEnterNeck = World.Instance.TolSecond;
                        EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);
                    }

                    return true;
                }
                else
                {
                    me.AddMood("BottleNeck1");
                }

                // The BottleNeck4 mood is added when 8400 or more world seconds have passed since
                // the neck was entered.
                if (World.Instance.TolSecond - TimeEnterNeck >= 8400f)
                {
                    me.AddMood("BottleNeck4");
                }

                if (neck.Kind == g_emGongBottleNeckType.Work)
                {
                    WorkBrokenFinish();
                }
            }

            // StageValue sits at the neck's location here, so the upgrade only happens when the
            // neck lies at the very end of the stage.
            TouchNeck = false;
            NeckTryCount = 0;
            if (StageValue >= CurStage.Value)
            {
                UpgradeStage(false);
            }
            StoryBroken = 0;

            MsgMgr.Instance.AddMsg(23, me);
            MsgMgr.Instance.RemoveMsg(26, me);

            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);

            return true;
        }

        /// <summary>
        /// Moves to the next stage unless already on the last one, resets the stage value and neck
        /// state, removes any cloud and raises NpcPracticeChange. With noevent clear,
        /// LogicStateUpgradeEvent is called once for each LogicStage level crossed, counting from 0
        /// when there was no stage.
        /// </summary>
        public void UpgradeStage(bool noevent = false)
        {
            if (StageIndex >= Gong.Stages.Count - 1)
            {
                return;
            }
            KLog.Dbg("UpgradeStage");
            int logicstate = 0;
            if (null != CurStage)
            {
                logicstate = CurStage.Level;
            }

            StageIndex++;


            var newlogicstate = CurStage.Level;

            if (!noevent)
            {
                for (int i = logicstate; i < newlogicstate; i++)
                {
                    LogicStateUpgradeEvent(i);
                }
            }

            SetStageValue(0);
            NeckIndex = -1;
            NeckTryCount = 0;
            // The first move, from -1 to 0 as done by ChangeGong, adds no StageUp mood.
            if (StageIndex > 0)
            {
                me.AddMood("StageUp");
            }

            if (JieCloudID != 0)
            {
                var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);
                if (fb != null)
                {
                    fb.CloudKillSelf();
                }
                JieCloudID = 0;
            }

            if (me.IsPlayerThing && !me.IsVistor && GongStateLevel == g_emGongStageLevel.Dan1)
            {
                TeachMgr.Instance.FinishTask(26);
            }

            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);
        }

        public void ChangeMode(g_emPracticeBehaviourKind mode)
        {
            PracticeMode = mode;
        }

        /// <summary>
        /// Break-rate bonus from the season table of the Gong's element, interpolated like
        /// Season2Practice; 0 for a Gong without an element.
        /// </summary>
        public float GetSeasonEffectBroken()
        {
            if (Gong.ElementKind == g_emElementKind.None)
            {
                return 0;
            }

            float season = me.world.Weather.GetSeasonPoint(-1);
            int a = (int)season;
            float t = season - a;

            var arr = GameDefine.mapSeasonBroken[(int)Gong.ElementKind - 1];
            float v = Mathf.Lerp(arr[a], arr[a + 1], t);

            return v;
        }

        /// <summary>
        /// Example at light 75: Huo or Mu give -0.04 + 0.06 = 0.02, Shui or Jin give -0.02, and Tu
        /// or None give 0.08 - 0.25 * 0.16 = 0.04, peaking at half light. Chaos always gives 0.08,
        /// and other elements 0.
        /// </summary>
        public float GetLightEffectBroken()
        {
            if (Gong.ElementKind == g_emElementKind.Chaos)
            {
                return 0.08f;
            }
            var li = me.world.Weather.GetLight() / 100f;
            if (Gong.ElementKind == g_emElementKind.Huo || Gong.ElementKind == g_emElementKind.Mu)
            {
                return -0.04f + li * 0.08f;
            }

            if (Gong.ElementKind == g_emElementKind.Shui || Gong.ElementKind == g_emElementKind.Jin)
            {
                return 0.04f - li * 0.08f;
            }

            if (Gong.ElementKind == g_emElementKind.Tu || Gong.ElementKind == g_emElementKind.None)
            {
                return 0.08f - Mathf.Abs(li - 0.5f) * 0.16f;
            }

            return 0f;
        }

        /// <summary>
        /// Reads the map world property found by offsetting weathlighting by the Gong's element
        /// value.
        /// </summary>
        public float GetWeatherEffectBroken()
        {
            return me.map.GetWorldProperty(g_emMapProperty.weathlighting + (int)Gong.ElementKind);
        }

        public float FailedEffectBroken(int sub = 0)
        {
            return NeckTryCount * GameDefine.GetValueFromSting(CurNeck.FailedChangeAdd, me);
        }

        public float MindStateEffectBroken()
        {
            return GameDefine.MindState2BrokenNeck[me.Needs.GetNeedLevel(g_emNeedType.MindState)];
        }

        public float DanEffectBroken()
        {
            return me.GetProperty("PracticeRateAddPFromDan");
        }

        public float FengshuiEffectBroken()
        {
            if (!SchoolMgr.Instance.Created) { return 0; }
            return GameDefine.SchoolFengShuiEffect[(int)SchoolMgr.Instance.FengShui][0];
        }

        /// <summary>
        /// Example: a tile ling of 600 adds 0.2 to the break rate.
        /// </summary>
        public float LingEffectBroken(int key)
        {
            return me.map.GetLing(key) / 3000;
        }

        public float ElementEffectBroken(int key)
        {
            float v = 0f;
            if (Gong.ElementKind != g_emElementKind.None)
            {
                v = GameDefine.GetValueByMap<float>(GameDefine.ElementPower2BrokenRate, me.map.GetElementPower(key, Gong.ElementKind));
            }
            return v;
        }

        /// <summary>
        /// Example: Luck 4 gives 0.8 + 0.3 = 1.1.
        /// </summary>
        public float LuckEffectBroken()
        {
            return 0.8f + 0.075f * me.PropertyMgr.Luck;
        }

        /// <summary>
        /// Probability of breaking the held neck, clamped to 0..1 after scaling by the
        /// Consciousness body function. Chance and Gold necks start from SuccessChange plus failure
        /// bonus and are scaled by luck, mind state and dan. Fengshui, light, weather and season
        /// terms are added, ling and element terms too when key is not 0, and the gold-dan factor
        /// multiplies the total. Thunder and God give 1, and other kinds 0.
        /// </summary>
        public float GetBrokenRate(int subcount = 0, int key = 0)
        {
            var neck = CurNeck;
            if (neck == null)
            {
                return 0;
            }

            float v = 0;
            if (neck.Kind == g_emGongBottleNeckType.Chance || neck.Kind == g_emGongBottleNeckType.Gold)
            {
                v = GameDefine.GetValueFromSting(neck.SuccessChange, me) + FailedEffectBroken(subcount);
                v *= LuckEffectBroken();
                v *= MindStateEffectBroken();
                v *= DanEffectBroken();
                v += FengshuiEffectBroken();
                v += GetLightEffectBroken();
                v += GetWeatherEffectBroken();
                v += GetSeasonEffectBroken();

                if (key != 0)
                {
                    v += LingEffectBroken(key);
                    v += ElementEffectBroken(key);
                }

                v *= GlodDanEffectBroken();
            }
            else if (neck.Kind == g_emGongBottleNeckType.Gold)
            {
                v = 1;
            }
            else if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
            {
                v = 1;
            }
            else if (neck.Kind == g_emGongBottleNeckType.Die)
            {
                v = 0;
            }

            return Mathf.Clamp(v * me.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Consciousness), 0, 1);
        }

        /// <summary>
        /// Records the gold result and its level, adjusts NpcLingMaxValue with v * 0.01 as the last
        /// argument, then completes the neck through BrokenNeck.
        /// </summary>
        public void MakeGold(float v)
        {
            GoldLing = v;
            GoldLevel = (int)GameDefine.GetValueByMap<float>(GameDefine.GoldDanLevel, v);

            me.PropertyMgr.ModifierProperty("NpcLingMaxValue", 0, 0, v * 0.01f);

            BrokenNeck(false);
        }

        /// <summary>
        /// The row comes from GoldLevel; the first column applies up to LogicStage 9 and the second
        /// above it. Without gold the factor is 1.
        /// </summary>
        public float GlodDanEffectBroken()
        {
            if (GoldLevel <= 0)
            {
                return 1;
            }
            var arr = GameDefine.GlodDanEffectBroken[GoldLevel];
            if (LogicStage <= 9)
            {
                return arr[0];
            }
            else
            {
                return arr[1];
            }
        }

        /// <summary>
        /// The Gold helpers turn a break-rate term x into the multiplier 1 + 5x. Example: a light
        /// term of 0.02 becomes 1.1 and -0.02 becomes 0.9.
        /// </summary>
        public float ElementEffectGold(int key)
        {
            if (key <= 0)
            {
                return 1;
            }
            return 1 + ElementEffectBroken(key) * 5;
        }

        public float LightEffectGold()
        {
            return 1 + GetLightEffectBroken() * 5;
        }

        public float SeasonEffectGold()
        {
            return 1 + GetSeasonEffectBroken() * 5;
        }

        public float WeatherEffectGold()
        {
            return 1 + GetWeatherEffectBroken() * 5;
        }

        public float LuckEffectGold()
        {
            return 0.8f + 0.075f * me.PropertyMgr.Luck;
        }

        public float MindStateEffectGold()
        {
            return GameDefine.MindState2GoldDan[me.Needs.GetNeedLevel(g_emNeedType.MindState)];
        }

        /// <summary>
        /// The element power is mapped into the Lerp from 1 to 3 as power/4 + 0.5, with Mathf.Lerp
        /// clamping t. Example: power 0 gives 2, power 2 or more gives 3, and power -2 or less
        /// gives 1; the result is scaled by tile ling / 40 and LingAbsorbSpeed.
        /// </summary>
        public float LingAbsorbEffectGold(int key)
        {
            if (key <= 0)
            {
                return 0;
            }

            float v = me.GetProperty("LingAbsorbSpeed");
            return Mathf.Max((me.map.GetLing(key) * Mathf.Lerp(1, 3, me.map.GetElementPower(key, Gong.ElementKind) / 4 + 0.5f)) / 40, 0) * v;
        }

        public float BaseAbsorbEffectGold()
        {
            return 20;
        }

        /// <summary>
        /// Base absorption of 20 plus tile ling / 20, multiplied by five-base efficiency, luck,
        /// mind state and the light, weather, season and element multipliers.
        /// </summary>
        public float GoldEffectSpeed(int key)
        {
            return (BaseAbsorbEffectGold() + me.map.GetLing(key) / 20)
                * GetFiveBaseEfficiency()
                * LuckEffectGold() * MindStateEffectGold()
                * LightEffectGold()
                * WeatherEffectGold()
                * SeasonEffectGold()
                * ElementEffectGold(key);
        }

        /// <summary>
        /// Rolls once against GetBrokenRate at the Npc's own tile. Success fires the matching story
        /// event and then BrokenNeck. Failure applies BrokenNeckFailed before its story event and
        /// returns false.
        /// </summary>
        public bool TryBrokenNeck(int subcount = 1)
        {
            var neck = CurNeck;
            if (neck == null)
            {
                return false;
            }
            float chance = GetBrokenRate(subcount, me.Key);
            if (World.RandomRate(chance))
            {
                if (neck.Kind == g_emGongBottleNeckType.Gold)
                {
                    NpcMgr.Instance.TriggerNpcStory("GoldSucceed", me);
                }
                else if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
                {
                    NpcMgr.Instance.TriggerNpcStory("ThunderSucceed", me);
                }
                else
                {
                    NpcMgr.Instance.TriggerNpcStory("BrokenSucceed", me);
                }



                BrokenNeck(false);
                return true;
            }

            BrokenNeckFailed();
            if (neck.Kind == g_emGongBottleNeckType.Gold)
            {
                NpcMgr.Instance.TriggerNpcStory("GoldFailed", me);
            }
            else if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
            {
                NpcMgr.Instance.TriggerNpcStory("ThunderFailed", me);
            }
            else
            {
                NpcMgr.Instance.TriggerNpcStory("BrokenFailed", me);
            }

            return false;
        }

        /// <summary>
        /// Handles a failed attempt. It removes the cloud, counts the try, restarts the timer
        /// except for Chance necks and applies random damage. God and Thunder necks add a lightning
        /// strike, damage and moods, and a God neck that was survived then kills the Npc. Finally
        /// it may drop the Npc out of the neck.
        /// </summary>
        public void BrokenNeckFailed()
        {
            if (JieCloudID != 0)
            {
                var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);
                if (fb != null)
                {
                    fb.CloudKillSelf();
                }
                JieCloudID = 0;
            }

            NeckTryCount++;

            var neckv = CurNeck;
            if (neckv.Kind != g_emGongBottleNeckType.Chance)
            {
                TimeEnterNeck = World.Instance.TolSecond;
            }

            GameDefine.RandomDamage(me, CurNeck.Damages, World.RandomRange(0.1f, 0.8f), "瓶颈突破失败");

            if (neckv.Kind == g_emGongBottleNeckType.Thunder || neckv.Kind == g_emGongBottleNeckType.God)
            {

                me.map.StrikePoint(me.Key, 200, 0.2f);
                me.AddDamage("TheWholeBody", "Jin_ThunderDamage", 0.8f);

                me.AddMood("ThunderDisaster3");
                me.AddModifier("SysPracticeDie", 1f);
                if (me.IsDeath)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2005);
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Thunder, 1);
                }
                else
                {
                    if (neckv.Kind == g_emGongBottleNeckType.God)
                    {
                        me.PropertyMgr.BodyData.Kill("天劫", false);
                        GameWatch.Instance.BuryingPoint(BuryingPointType.Thunder, 1);
                    }
                    else
                    {
                        GameWatch.Instance.Achievement.UnLockAchievement(2006);
                        GameWatch.Instance.BuryingPoint(BuryingPointType.Thunder, 0);
                    }

                }


            }
            else
            {
                me.AddMood("BottleNeck2");
            }

            if (!string.IsNullOrEmpty(neckv.FailModifier))
            {
                me.AddModifier(neckv.FailModifier, 1f);
            }

            // If StageValue, compared after truncation to int, is now below the neck's location
            // (for example after a Stage cost), the neck is released and NeckIndex steps back.
            // AddPractice must then reach the location again to re-enter it.
            if ((int)StageValue < (int)(CurNeck.Location * CurStage.Value))
            {
                TimeEnterNeck = 0;
                NeckIndex--;
                TouchNeck = false;
            }

            MsgMgr.Instance.AddMsg(24, me);

            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me, true);

            GameWatch.Instance.BuryingPoint(BuryingPointType.BrokenNeck, 0);
        }

        /// <summary>
        /// Only works before the first logic stage and ignores gains once full. It clamps the value
        /// to 0..ZHUJI_MAGIC, with a message when clamping at the top. It then picks a bracket from
        /// the filled fraction and swaps the BasePracticeAchievements modifiers when the bracket
        /// changes.
        /// </summary>
        public void AddZhuJi(float v)
        {
            if (LogicStage > 0)
            {
                return;
            }

            if (ZhuJiValue >= ZHUJI_MAGIC && v > 0)
            {
                return;
            }

            ZhuJiValue += v;
            if (ZhuJiValue < 0)
            {
                ZhuJiValue = 0;
            }

            if (ZhuJiValue > ZHUJI_MAGIC)
            {
                ZhuJiValue = ZHUJI_MAGIC;
                MsgMgr.Instance.AddMsg(25, me);
            }

            // Example: 12500 gives 0.5 (level 0), 20000 gives 0.8 (level 1), and 23000 gives 0.92
            // (level 2).
            float b = ZhuJiValue / ZHUJI_MAGIC;
            int level = 0;
            if (b <= 0.5f)
            {
                level = 0;
            }
            else if (b <= 0.9f)
            {
                level = 1;
            }
            else
            {
                level = 2;
            }

            if (level != ZhujiLevel)
            {
                me.RemoveModifier("BasePracticeAchievements1");
                me.RemoveModifier("BasePracticeAchievements2");
                if (level == 1)
                {
                    me.AddModifier("BasePracticeAchievements1", 1);
                }
                else if (level == 2)
                {
                    me.AddModifier("BasePracticeAchievements2", 1);
                }
                ZhujiLevel = level;
            }
        }




        /// <summary>
        /// Floors the value at 0 and keeps StageValueP as the fraction of CurStage.Value; without a
        /// current stage the fraction is left unchanged.
        /// </summary>
        public void SetStageValue(float v)
        {
            StageValue = v;
            if (StageValue < 0)
            {
                StageValue = 0;
            }

            if (null != CurStage)
            {
                StageValueP = StageValue / CurStage.Value * 1f;
            }
        }

        /// <summary>
        /// Adds stage progress. Positive amounts are ignored at a neck or under FLAG_PRACTICEDIE,
        /// and tiny amounts are buffered. Reaching the next neck's location pins StageValue there
        /// and enters the neck: TouchNeck is set, the timer starts, and kind-specific setup
        /// follows. Without a further neck, reaching the stage's Value upgrades the stage.
        /// </summary>
        public void AddPractice(float v)
        {
            if (v == 0)
            {
                return;
            }

            if (v >= 0)
            {
                if (TouchNeck || me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
                {
                    return;
                }
            }

            // Example: three ticks of 0.03 leave 0.09 buffered; a fourth makes 0.12, which is
            // applied at once and clears the buffer.
            addptemp += v;
            if (Mathf.Abs(addptemp) < 0.1f)
            {
                return;
            }
            else
            {
                v = addptemp;
                addptemp = 0;
            }

            SetStageValue(StageValue + v);

            var nextNeck = NextNeck;
            if (nextNeck != null)
            {
                // Example: Location 0.5 and Value 1000 enter the neck at 500; any overshoot beyond
                // 500 is discarded by the SetStageValue call below.
                if (StageValue >= nextNeck.Location * CurStage.Value)
                {
                    KLog.Dbg("遇到瓶颈");
                    if (me.IsPlayerThing && !me.IsVistor)
                    {
                        MsgMgr.Instance.AddMsg(26, me);
                        UILogicMgr.Instance.ShowMiniHelp((int)UIMiniHelpKind.Neck);
                    }

                    NeckIndex++;
                    SetStageValue(nextNeck.Location * CurStage.Value);

                    TimeEnterNeck = World.Instance.TolSecond;
                    TouchNeck = true;

                    if (nextNeck.Kind == g_emGongBottleNeckType.Explore)
                    {
                        StoryBroken = nextNeck.ExploreValue * 600f * me.GetProperty("ExperienceNeckTimeCostCoefficient");
                    }

                    if (nextNeck.Kind == g_emGongBottleNeckType.Thunder
                        || nextNeck.Kind == g_emGongBottleNeckType.God)
                    {
                        me.AddMood("ThunderDisaster1");

                        // God element for the cloud: random from 1 to 5 after a previous God pass,
                        // otherwise the reverse of the Gong's element, or None for a Gong without
                        // one.
                        if (nextNeck.Kind == g_emGongBottleNeckType.God)
                        {
                            if (GodCount > 0)
                            {
                                GodElement = (g_emElementKind)World.RandomRange(1, 6);
                            }
                            else if (Gong.ElementKind != g_emElementKind.None)
                            {
                                GodElement = (g_emElementKind)GameDefine.ReverseElementContraryMap[(int)Gong.ElementKind];
                            }
                            else
                            {
                                GodElement = g_emElementKind.None;
                            }
                        }
                        AddJieCloud();
                    }
                    else if (nextNeck.Kind == g_emGongBottleNeckType.Gold)
                    {
                        me.AddMood("Dan1");
                    }

                    // Entering a neck ends Practice mode, since further positive practice is
                    // ignored until the neck is resolved.
                    if (PracticeMode == g_emPracticeBehaviourKind.Practice)
                    {
                        ChangeMode(g_emPracticeBehaviourKind.None);
                    }

                    EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, me);
                }
            }
            else if (StageValue >= CurStage.Value)
            {
                // Reached only when no neck remains in the stage.
                UpgradeStage(false);
            }
        }

        /// <summary>
        /// Starts the break-through matching the held neck's kind. Work necks start the work phase;
        /// God and Thunder necks clear NeckCountdownAddV, make sure a cloud exists and start it;
        /// Explore necks open the world window.
        /// </summary>
        public void BeginBroken()
        {
            var neck = CurNeck;

            if (neck.Kind == g_emGongBottleNeckType.Work)
            {
                BeginWorkBroken();
            }
            else if (neck.Kind == g_emGongBottleNeckType.Thunder
                        || neck.Kind == g_emGongBottleNeckType.God)
            {
                me.PropertyMgr.CleanModifierProperty("NeckCountdownAddV");
                if (JieCloudID == 0)
                {
                    AddJieCloud();
                }

                var fb = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID);

                fb.BeginJieCloud();

            }
            else if (neck.Kind == g_emGongBottleNeckType.Explore)
            {
                Wnd_World.Instance.ShowOrUpdate();
            }
            
        }

        /// <summary>
        /// Starts the work phase: flags the Npc WorkBroken, zeroes UnderstandV, demotes it to
        /// Worker and adds Sys_WorkBroken. Understand gained afterwards through AddResource
        /// completes the neck at UNDERSTAND_MAGIC.
        /// </summary>
        private void BeginWorkBroken()
        {
            me.AddSpecialFlag(g_emNpcSpecailFlag.WorkBroken);
            UnderstandV = 0f;
            me.ChangeRank(g_emNpcRank.Worker, true, false, true);
            me.AddModifier("Sys_WorkBroken");
        }

        /// <summary>
        /// Reverses BeginWorkBroken, restoring Disciple rank; BrokenNeck calls it when a Work neck
        /// is broken.
        /// </summary>
        private void WorkBrokenFinish()
        {
            me.RemoveModifier("Sys_WorkBroken");
            UnderstandV = 0f;
            me.ChangeRank(g_emNpcRank.Disciple, true, false, true);
            me.RemoveSpecialFlag(g_emNpcSpecailFlag.WorkBroken);
        }

        public float GetFiveBaseEfficiency()
        {
            return GetFiveBaseEfficiency(Gong, me);
        }

        /// <summary>
        /// Compares the Npc's five base attributes with the Gong's needs, skipping negative needs.
        /// Each point of shortfall costs 0.2, each point of surplus adds 0.04, and having no
        /// shortfall at all adds a flat 0.25. The result never drops below 0.5.
        /// </summary>
        public static float GetFiveBaseEfficiency(GongDef g, Npc npc)
        {
            var arr = g.GetFiveBaseNeed();
            float[] fives = new float[] { npc.PropertyMgr.Perception, npc.PropertyMgr.Physique, npc.PropertyMgr.Charisma, npc.PropertyMgr.Intelligence, npc.PropertyMgr.Luck };

            float losev = 0;
            float gaiv = 0;
            for (int i = 0; i < 5; i++)
            {
                var val = fives[i];

                var need = arr[i];
                if (need < 0)
                {
                    continue;
                }
                if (val > need)
                {
                    gaiv += (val - need);
                }
                else
                {
                    losev += (need - val);
                }
            }
            // Example: needs [5, 5, -1, 5, 5] against [6, 4, x, 5, 8] give a surplus of 4 and a
            // shortfall of 1, so 1 - 0.2 + 0.16 = 0.96. Without the shortfall the result would be
            // 1.41.
            var retv = Mathf.Max(0.5f, 1f - (0.2f * losev) + 0.04f * gaiv + 0.25f * (losev == 0f ? 1f : 0f));
            return retv;
        }

        private void LogicStateUpgradeEvent(int level)
        {
           
        }

        public void BeginJieNan(g_emGongJieNan type)
        {
           
        }
        /// <summary>
        /// Skills that RandomTree picks from when it adds random skill levels.
        /// </summary>
        private static g_emNpcSkillType[] UpdateSill = new g_emNpcSkillType[]
        {
            g_emNpcSkillType.Fabao,
            g_emNpcSkillType.FightSkill,
            g_emNpcSkillType.Barrier,
            g_emNpcSkillType.Medicine,
            g_emNpcSkillType.Manual,
        };
    }
}
