/*
 * Keeps one NPC's character state: sex, age, names, skill, base and practice data, mood,
 * relations, body, backstories, features, experiences and timed modifiers. A new NPC goes through
 * the two-argument constructor into Init. A loaded NPC is built with the default constructor,
 * filled by Json for the opted-in members, then LoadSaveData resolves definitions and stashes the
 * save object, and AfterLoad runs Init and restores body, mood, relations and modifiers. Property
 * values are composed by PropertyMgr.Instance from per-name adjustments and optional overwrites
 * kept in m_mapPropertyExDatas. Step ages the NPC, advances the sub-systems and modifiers, drops
 * invalid modifiers and clears the per-step value caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// Only members marked JsonProperty go into Json; relations, mood, body, backstories, features,
    /// experiences and modifiers travel through GetSaveData and LoadSaveData instead, or are
    /// rebuilt by Init.
    /// </summary>
    [JsonObject (MemberSerialization.OptIn)]
    public class NpcPropertyMgr : SLClassDataAddion<SL_NpcPropertyMgr> 
    {
        /// <summary>
        /// Leaves every reference unset, including me; LoadSaveData and then AfterLoad must run
        /// before the object is used.
        /// </summary>
        public NpcPropertyMgr()
        {
            
        }
        /// <summary>
        /// Creation path: Init builds new skill, base and practice data here unless the world is
        /// loading.
        /// </summary>
        public NpcPropertyMgr(Npc npc, RaceDef race)
        {
            Init(npc, race);
        }

        [JsonProperty]
        public g_emNpcSex Sex { get; private set; }
        [JsonProperty]
        public float Age { get; set; }
        [JsonProperty]
        public string PrefixName { get; set; }
        [JsonProperty]
        public string SuffixName { get; set; }

        //----------------------各种Data-----------------------//
        [JsonProperty]
        public NpcSkillData SkillData { get; private set; }

        /// <summary>
        /// Three slots indexed by the story's Grades value (see EffectStory); saved as story IDs,
        /// with 0 standing for an empty slot.
        /// </summary>
        public NpcBackstoryData[] BackStory = new NpcBackstoryData[3];

        [JsonProperty]
        public NpcBaseProperty BaseData;
        [JsonProperty]
        public NpcPractice Practice { get; private set; }
        public NpcRelation RelationData { get; private set; }
        public NpcMoodMgr MoodData { get; private set; }
        public NpcBodyData BodyData { get; private set; }

        /// <summary>
        /// The NPC that owns this manager, set in Init and handed to sub-systems and events.
        /// </summary>
        public Npc me { get; private set; }
        public RaceDef racedef { get; private set; }
        public string Race { get; private set; }

        /// <summary>
        /// Feature definitions held by this NPC; AddFeature keeps them unique by definition.
        /// </summary>
        public List<NpcFeatureDef> FeatureList = new List<NpcFeatureDef>();
        /// <summary>
        /// Live modifiers; only modifiers whose def has MaxStack above zero are added here, and
        /// each one is also registered with ModifierMgr.
        /// </summary>
        public List<ModifierBase> m_lisModifiers = new List<ModifierBase>();
        public List<NpcExperienceDef> ExperienceList = new List<NpcExperienceDef>();

        /// <summary>
        /// Holds the save object between LoadSaveData and AfterLoad; AfterLoad sets it back to
        /// null.
        /// </summary>
        SL_NpcPropertyMgr tempdata;

        /// <summary>
        /// A null prefix or suffix contributes nothing to the concatenation, so a name with only
        /// one part still prints.
        /// </summary>
        public string Name
        {
            get
            {
                return PrefixName + SuffixName;
            }
        }

        /// <summary>
        /// Each of these five shortcuts reads the final value of one base property type from
        /// BaseData, passing null as the second argument.
        /// </summary>
        public float Charisma
        {
            get
            {
                return BaseData.GetValue(g_emNpcBasePropertyType.Charisma, null);
            }
        }

        public float Intelligence
        {
            get
            {
                return BaseData.GetValue(g_emNpcBasePropertyType.Intelligence, null);
            }
        }

        public float Luck
        {
            get
            {
                return BaseData.GetValue(g_emNpcBasePropertyType.Luck, null);
            }
        }

        public float Perception
        {
            get
            {
                return BaseData.GetValue(g_emNpcBasePropertyType.Perception, null);
            }
        }

        public float Physique
        {
            get
            {
                return BaseData.GetValue(g_emNpcBasePropertyType.Physique, null);
            }
        }


        /// <summary>
        /// Reference count of bans per work kind: BanJob raises or lowers it, and a kind counts as
        /// banned while its count is above zero.
        /// </summary>
        [JsonProperty]
        public Dictionary<g_emBehaviourWorkKind, int> BanJobMap = new Dictionary<g_emBehaviourWorkKind, int>();

        /// <summary>
        /// Per-property-name adjustments and optional overwrite read by GetProperty;
        /// ModifierProperty and RemovePropertyOverwrite delete an entry once all its parts are zero
        /// and it has no overwrite.
        /// </summary>
        [JsonProperty]
        Dictionary<string, PropertyExData> m_mapPropertyExDatas = new Dictionary<string, PropertyExData>();
        /// <summary>
        /// Per-step cache for GetBodyFunction, keyed by the property type's integer value; Step
        /// clears it.
        /// </summary>
        private Dictionary<int, float> FunctonTemp = new Dictionary<int, float>();
        /// <summary>
        /// Per-step cache of GetProperty results, cleared in Step and per name whenever that name's
        /// adjustments or overwrite change.
        /// </summary>
        private Dictionary<string, float> TempProperties = new Dictionary<string, float>();

        /// <summary>
        /// Absent kinds and kinds whose count has dropped to zero both count as not banned.
        /// </summary>
        public bool IsJobBan(g_emBehaviourWorkKind kind)
        {
            return BanJobMap.ContainsKey(kind) && BanJobMap[kind] > 0;
        }

        /// <summary>
        /// Takes over another NPC's cultivation: uses its practice object rebound to this NPC,
        /// copies experience and base level for the skill kinds in RobMoveSkill, refreshes
        /// practice, and adds a cloud when the current bottleneck is of God or Thunder kind.
        /// Relation data is then taken from the source and the school's disciple count is updated.
        /// </summary>
        public void BeRobBody(NpcPropertyMgr from)
        {
            me.RemoveModifier("SysGodMonsterModifier");
            Practice = from.Practice;
            // Rebinds the adopted practice data to this NPC before any skill or refresh work reads
            // it.
            Practice.Init(me);
            foreach (var item in RobMoveSkill)
            {
                var oldd = from.SkillData.GetSkill(item);
                var nd = me.PropertyMgr.SkillData.GetSkill(item);
                nd.Exp = oldd.Exp;
                nd.BaseLevel = oldd.BaseLevel;
            }
            // Runs after the skill levels are copied, so the refresh sees the carried-over levels.
            Practice.RefushAfterBeRobBody(true);
            if (Practice.CurNeck != null)
            {
                if (Practice.CurNeck.Kind == g_emGongBottleNeckType.God || Practice.CurNeck.Kind == g_emGongBottleNeckType.Thunder)
                {
                    Practice.AddJieCloud();
                }
            }
            RelationData.BeRobBody(from.RelationData);
            SchoolMgr.Instance.AddDiscipleCount(me);
        }

        /// <summary>
        /// The five skill kinds whose Exp and BaseLevel carry over in BeRobBody; other skills keep
        /// this NPC's own values.
        /// </summary>
        static List<g_emNpcSkillType> RobMoveSkill = new List<g_emNpcSkillType>(){g_emNpcSkillType.Medicine,g_emNpcSkillType.Manual, 
            g_emNpcSkillType.Fabao, g_emNpcSkillType.FightSkill, g_emNpcSkillType.Barrier};

        /// <summary>
        /// Replaces this NPC's practice, property adjustments, age, skill, base and body data with
        /// the other NPC's, rebinding each to this NPC, then resets mood and relations and empties
        /// the modifier list.
        /// </summary>
        public void Reborn(Npc from)
        {
            me.RemoveModifier("SysGodMonsterModifier");
            // Runs on the old practice object, before it is replaced by the source's.
            Practice.Reborn();
            Practice = from.PropertyMgr.Practice;
            Practice.Init(me);
            // The source's dictionary object itself becomes this NPC's adjustment map, so both
            // managers refer to the same dictionary afterwards.
            m_mapPropertyExDatas = from.PropertyMgr.m_mapPropertyExDatas;
            Age = from.PropertyMgr.Age;

            SkillData = from.PropertyMgr.SkillData;
            SkillData.Init(this);
            BaseData = from.PropertyMgr.BaseData;
            BaseData.Init(me);

            BodyData = from.PropertyMgr.BodyData;
            // BodyData has no Init call here; pointing its Mgr at this manager is what rebinds it.
            BodyData.Mgr = this;

            MoodData.Reborn();
            RelationData.Reborn();
            m_lisModifiers.Clear();
        }

        /// <summary>
        /// Null or empty arguments leave that part of the name unchanged; only a prefix change
        /// notifies RelationData.
        /// </summary>
        public void ChangeName(string pname, string sname = null)
        {
            if (!string.IsNullOrEmpty(pname))
            {
                this.PrefixName = pname;
                this.RelationData.ChangePName();
            }
            if (!string.IsNullOrEmpty(sname))
            {
                this.SuffixName = sname;
            }
        }

        /// <summary>
        /// Returns an empty save object when there is no owner or the NPC is in a tomb. Otherwise
        /// body, mood and relations write into the same object, then backstory IDs, feature and
        /// experience names and modifier IDs are appended.
        /// </summary>
        public override SL_NpcPropertyMgr GetSaveData()
        {
            SL_NpcPropertyMgr data = new SL_NpcPropertyMgr();
            if (me != null && !me.InTomb)
            {
                BodyData.GetSaveData(data);
                MoodData.GetSaveData(data);
                RelationData.GetSaveData(data);
                foreach (var item in this.BackStory)
                {
                    if (item != null)
                    {
                        data.BackStory.Add(item.ID);
                    }
                    else
                    {
                        data.BackStory.Add(0);
                    }
                }
                foreach (var item in FeatureList)
                {
                    data.Feature.Add(item.Name);
                }
                foreach (var item in ExperienceList)
                {
                    data.Experience.Add(item.Name);
                }
                foreach (var item in m_lisModifiers)
                {
                    data.Modifier.Add(item.ID);
                }
            }
            return data;
        }

        /// <summary>
        /// Resolves only definitions that need no owner; body, mood, relations and modifiers wait
        /// for AfterLoad, which reads the save object kept in tempdata.
        /// </summary>
        public override void LoadSaveData(SL_NpcPropertyMgr data)
        {
            tempdata = data;
            for (int i = 0; i < data.BackStory.Count; i++)
            {
                // IDs of 0 or less are the empty-slot markers written by GetSaveData, so those
                // slots stay null.
                if (data.BackStory[i]>0)
                {
                    BackStory[i] = NpcMgr.Instance.GetStory(data.BackStory[i]);
                }
            }
            foreach (var item in data.Feature)
            {
                FeatureList.Add(NpcMgr.Instance.FeatureMgr.GetDef(item));
            }
            // A save without an experience list yields an empty one instead of a null list.
            if (data.Experience != null)
            {
                foreach (var item in data.Experience)
                {
                    ExperienceList.Add(NpcMgr.Instance.ExperienceMgr.GetDef(item));
                }
            }
            else
            {
                ExperienceList = new List<NpcExperienceDef>();
            }
        }

        /// <summary>
        /// Must follow LoadSaveData because it reads tempdata. A corpse gets only its body data
        /// back; other NPCs also get mood, relations and modifiers, looked up by ID, where an
        /// unknown ID is logged and skipped.
        /// </summary>
        public void AfterLoad(Npc npc, RaceDef race)
        {
            Init(npc, race);
            BodyData.AfterLoad(tempdata);
            if (!me.IsCorpse)
            {
                MoodData.AfterLoad(tempdata);
                RelationData.AfterLoad(tempdata);
                foreach (var item in tempdata.Modifier)
                {
                    ModifierBase tmp = ModifierMgr.Instance.FindByID(item);
                    if (tmp != null)
                    {
                        m_lisModifiers.Add(tmp);
                        // The modifier is in the list before its AfterLoad runs with this manager.
                        tmp.AfterLoad(this);
                    }
                    else
                    {
                        KLog.Err("Load Modifier Failed:" + (item));
                    }
                }
            }
            tempdata = null;
        }

        /// <summary>
        /// Binds the NPC and race, builds body, mood, relation and Lua data, and rebinds skill,
        /// base and practice data. While the world is loading those three keep the instances
        /// restored from Json; otherwise they are created fresh.
        /// </summary>
        void Init(Npc npc, RaceDef race)
        {
            me = npc;
            racedef = race;
            Race = race.Name;

            BodyData = new NpcBodyData(this, race.Body);
            if (!WorldMgr.Instance.IsLoading)
            {
                SkillData = new NpcSkillData();
                BaseData = new NpcBaseProperty();
                Practice = new NpcPractice();
            }
            Practice.Init(me);
            BaseData.Init(me);
            SkillData.Init(this);
            MoodData = new NpcMoodMgr(this);
            RelationData = new NpcRelation(this);
            InitLua();
            // Walks the enum from Happiness up to but not including All, setting Happiness to 0
            // and every other type in that range to 1.
            for (int i = (int)g_emNpcBasePropertyType.Happiness; i < (int)g_emNpcBasePropertyType.All; ++i)
            {
                if (i != (int)g_emNpcBasePropertyType.Happiness)
                {
                    BaseData.SetBaseValue((g_emNpcBasePropertyType)i, 1);
                }
                else
                {
                    BaseData.SetBaseValue((g_emNpcBasePropertyType)i, 0);
                }
            }
        }

        /// <summary>
        /// Returns true only when the ban state flips: the first ban of a kind, or the unban that
        /// brings its count to 0. For example, ban, ban, unban leaves the count at 1, returns false
        /// and the kind stays banned. Unbanning requires an existing entry, since the dictionary
        /// indexer throws on a missing key.
        /// </summary>
        public bool BanJob(g_emBehaviourWorkKind job, bool ban = true)
        {
            bool changed = false;
            if (ban)
            {
                if (BanJobMap.ContainsKey(job))
                {
                    BanJobMap[job]++;
                }
                else
                {
                    BanJobMap[job] = 1;
                    changed = true;
                }
            }
            else
            {
                BanJobMap[job]--;
                if (BanJobMap[job] == 0)
                {
                    BanJobMap.Remove(job);
                    changed = true;
                }
            }
            // The job engine hears only real state changes, and only once it is initialised.
            if (changed && me.JobEngine.Inited)
            {
                me.JobEngine.ChangeBehaviourBan(job, IsJobBan(job));
            }
            return changed;
        }

        /// <summary>
        /// Puts the story in the slot for its grade and applies its arrays by position: entry i of
        /// BaseProperty, SkillLevel and SkillLove goes to the enum value with ordinal i. Features
        /// go through AddFeature, so mutex, duplicate and sex rules still apply. A null story does
        /// nothing.
        /// </summary>
        public void EffectStory(NpcBackstoryData story, bool oncreate = false)
        {
            if (story == null)
            {
                return;
            }
            BackStory[(int)story.Grades] = story;
            for (int i = 0; i < story.BaseProperty.Length; i++)
            {
                BaseData.AddAddion((g_emNpcBasePropertyType)i, story.BaseProperty[i]);
            }
            for (int i = 0; i < story.SkillLevel.Length; i++)
            {
                SkillData.AddSkillBaseLevel((g_emNpcSkillType)i, story.SkillLevel[i], oncreate);
            }
            for (int i = 0; i < story.SkillLove.Length; i++)
            {
                SkillData.AddSkillLove((g_emNpcSkillType)i, story.SkillLove[i], oncreate);
            }
            for (int i = 0; i < story.Features.Length; i++)
            {
                var fa = story.Features[i];
                if (!string.IsNullOrEmpty(fa))
                {
                    AddFeature(fa);
                }
            }
        }

        /// <summary>
        /// Rolls age, sex, hair, scale and optionally names from the race definition, then sets
        /// base property values from the race for that sex and whole-number age.
        /// </summary>
        public void RandomAgeSexAndName(g_emNpcSex sex = g_emNpcSex.None, bool randomname= true)
        {
            // Redraws at most 100 times while Age is outside the race's generation range; an age
            // already inside it is kept. Example: GenerateMaxAge 100 gives a normal draw with mean
            // 37 and spread 15, truncated to a whole number.
            for (int i = 0; (Age < racedef.GenerateMinAge || Age > racedef.GenerateMaxAge) && i < 100; i++)
            {
                Age = (int)KMathUtl.GetNumberInNormalDistribution(racedef.GenerateMaxAge * 0.37f, racedef.GenerateMaxAge * 0.15f);

                // For Wisdom races each draw has a 10% chance of being replaced by a small age
                // from World.RandomRange(1, 10).
                if (racedef.RaceType == g_emNpcRaceType.Wisdom && World.RandomRate(0.1f))
                {
                    Age = World.RandomRange(1, 10);
                }
            }

            // Takes a fraction off the whole-number age so NPCs do not all pass a birthday in
            // AddAge on the same step.
            Age -= World.RandomRange(0.1f, 0.9f);

            if (sex == g_emNpcSex.None)
            {
                Sex = (g_emNpcSex)World.RandomRange(1, 3);
            }
            else
            {
                Sex = sex;
            }
            // The hair ID range depends on sex.
            me.HairID = World.RandomRange(1, Sex == g_emNpcSex.Male ? 11 : 6);
            me.ScaleAdd = World.RandomRange(-0.1f, 0.1f);

            if (randomname)
            {
                PrefixName = NpcMgr.Instance.GetRandomPrefixName(Race, Sex);
                SuffixName = NpcMgr.Instance.GetRandomSuffixName(Race, Sex);
            }
            // Males older than 30 get a 40% chance of a beard, matching the roll AddAge makes on
            // turning 30.
            if (Sex == g_emNpcSex.Male && Age > 30f)
            {
                //卷胡子
                if (World.RandomRate(0.4f))
                {
                    //1-6
                    me.HuziID = World.RandomRange(1, 6);
                }

            }
            // Without a prefix name, the nickname is built from the race's male or female name
            // plus its display name.
            if (string.IsNullOrEmpty(PrefixName))
            {
                me.Nick = string.Format("{0}{1}", Sex == g_emNpcSex.Male ? racedef.MaleName : racedef.FemaleName, racedef.DisplayName);
            }
            // The race table is queried with the truncated age, so ages 34.2 and 34.9 give the
            // same values.
            int[] bp = racedef.GetBaseProperties(Sex, (int)Age);
            for (int i = 0; i < bp.Length; i++)
            {
                BaseData.SetBaseValue((g_emNpcBasePropertyType)i, bp[i]);
            }
        }

        /// <summary>
        /// Only the mutex lists of features already held are searched; the new feature's own mutex
        /// list is not.
        /// </summary>
        bool CheckFeatureMutex(string name)
        {
            for (int i = 0; i < FeatureList.Count; i++)
            {
                NpcFeatureDef def = FeatureList[i];
                if (def.Mutex != null && def.Mutex.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks the name up through FeatureMgr and tests whether that definition is held.
        /// </summary>
        public bool CheckFearture(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            NpcFeatureDef nf = NpcMgr.Instance.FeatureMgr.GetDef(name);
            if (FeatureList.Contains(nf))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing during LoadGame; otherwise applies every held feature's place unlocks and
        /// secret unlocks.
        /// </summary>
        public void OnPutDown()
        {
            if (!GameMain.Instance.LoadGame)
            {
                foreach (var item in FeatureList)
                {
                    if (item.PlaceUnlock != null)
                    {
                        foreach (var place in item.PlaceUnlock)
                        {
                            PlacesMgr.Instance.UnLockPlace(place, 0, true);
                        }
                    }

                    if (item.SecretUnlock != null)
                    {
                        foreach (var secret in item.SecretUnlock)
                        {
                            MapStoryMgr.Instance.AddSecret(secret, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an experience at most once, attaches its modifier when it has one, and fires
        /// NpcSlotChanged with a positive slot count. Group and mutex rules are not checked here;
        /// CheckExperienceVaild does that.
        /// </summary>
        public void AddExperience(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return ;
            }
            NpcExperienceDef nf = NpcMgr.Instance.ExperienceMgr.GetDef(name);
            if (ExperienceList.Contains(nf))
            {
                return ;
            }
            ExperienceList.Add(nf);
            if (nf.ModifierDef != null)
            {
                AddModifier(nf);
            }
            if (nf.NpcSlot!=0)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.NpcSlotChanged, me, nf.NpcSlot);
            }
        }

        /// <summary>
        /// The negated slot count undoes the positive amount AddExperience reported for the same
        /// experience.
        /// </summary>
        public void RemoveExperience(string name)
        {
            NpcExperienceDef ef = ExperienceList.Find((NpcExperienceDef ff) => { return ff.Name == name; });
            if (ef != null)
            {
                RemoveExperience(ef);
                if (ef.NpcSlot != 0)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.NpcSlotChanged, me, -ef.NpcSlot);
                }
            }
        }

        /// <summary>
        /// False for an empty name, an experience already held, a held experience in the same
        /// non-empty group, or a held experience named in its mutex list.
        /// </summary>
        public bool CheckExperienceVaild(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            var edef = NpcMgr.Instance.ExperienceMgr.GetDef(name);
            if (ExperienceList.Contains(edef))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(edef.Group) && ExperienceList.Find((NpcExperienceDef e) => { return e.Group == edef.Group; }) != null)
            {
                return false;
            }
            if (edef.Mutex != null)
            {
                foreach (var n in edef.Mutex)
                {
                    if (ExperienceList.Find((NpcExperienceDef e) => { return e.Name == n; }) != null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Logs and returns if the definition is not held; otherwise removes it and at once removes
        /// its linked modifiers, found by the "_E_" name prefix.
        /// </summary>
        public void RemoveExperience(NpcExperienceDef def)
        {
            if (!ExperienceList.Contains(def))
            {
                KLog.Err("RemoveExperience failed:" + def.Name);
                return;
            }
            ExperienceList.Remove(def);
            if (def.ModifierDef != null)
            {
                RemoveModifier(def, true);
            }
        }       


        /// <summary>
        /// Rejection order: empty name, mutex with a held feature, already held, then a sex
        /// requirement not met. On success the feature's modifier is attached and a NoHair feature
        /// sets a fixed hair ID by sex.
        /// </summary>
        public void AddFeature(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (CheckFeatureMutex(name))
            {
                return;
            }
            NpcFeatureDef nf = NpcMgr.Instance.FeatureMgr.GetDef(name);
            if (FeatureList.Contains(nf))
            {
                return;
            }

            if (nf.SexNeed != g_emNpcSex.None && nf.SexNeed != this.me.Sex)
            {
                return;
            }
            FeatureList.Add(nf);
            if(nf.ModifierDef!=null)
            {
                AddModifier(nf);
            }
            if (nf.NoHair>0)
            {
                if (me.Sex == g_emNpcSex.Male)
                {
                    me.HairID = 8;
                }
                else if (me.Sex == g_emNpcSex.Female)
                {
                    me.HairID = 6;
                }
            }
        }

        /// <summary>
        /// Names not held are ignored.
        /// </summary>
        public void RemoveFeature(string name)
        {
            NpcFeatureDef f = FeatureList.Find((NpcFeatureDef ff) => { return ff.Name== name; });
            if (f != null)
            {
                RevemoFeature(f);
            }
        }

        /// <summary>
        /// Asserts the feature is held, then removes it and at once removes its "_F_"-prefixed
        /// modifiers.
        /// </summary>
        public void RevemoFeature(NpcFeatureDef f)
        {
            GException.G_Assert(FeatureList.Contains(f));
            FeatureList.Remove(f);
            if (f.ModifierDef != null)
            {
                RemoveModifier(f, true);
            }   
        }
        /// <summary>
        /// Returns the first modifier whose definition has that name, whether or not it is still
        /// valid.
        /// </summary>
        public ModifierBase FindModifier(string name)
        {
            ModifierBase mb = m_lisModifiers.Find((ModifierBase b) => { return b.def.Name == name; });
            return mb;
        }

        /// <summary>
        /// Calls Kill on each valid fight modifier without removing it from the list; Step later
        /// drops any modifier whose IsVaild is false.
        /// </summary>
        public void ClearFightModifier()
        {
            List<ModifierBase> remove = m_lisModifiers.FindAll((ModifierBase mb) =>
            {
                return mb.FightModifier && mb.IsVaild;
            });
            if (remove != null)
            {
                foreach (var item in remove)
                {
                    item.Kill();
                }
            }
        }

        /// <summary>
        /// Removes at once every valid modifier that did not come from an experience and whose name
        /// lacks the feature prefix "_F_", so feature and experience modifiers survive.
        /// </summary>
        public void ClearNormalModifier()
        {
            List<ModifierBase> remove = m_lisModifiers.FindAll((ModifierBase mb) =>
            {
                return mb.IsVaild && string.IsNullOrEmpty(mb.def.FromExperience) && !mb.def.Name.StartsWith("_F_", StringComparison.Ordinal);
            });
            if (remove != null)
            {
                foreach (var item in remove)
                {
                    RemoveModifier(item.ID, true);
                }
            }
        }

        /// <summary>
        /// A non-additional modifier whose definition already has a valid instance merges into it:
        /// the stack rises while below MaxStack, otherwise the timer is refreshed, and the existing
        /// instance is returned while m is never entered. Otherwise m gets the scale, enters, takes
        /// extra stacks and is listed and registered when MaxStack is above zero.
        /// </summary>
        public ModifierBase AddModifier(ModifierBase m, float scale=1f, bool makedesc = false, int stack=1)
        {
            if (!m.IsAdditional)
            {
                ModifierBase same = m_lisModifiers.Find((ModifierBase mb) => { return mb.def == m.def && mb.IsVaild; });
                if (same != null)
                {
                    // Example: MaxStack 3 with the existing stack at 3 only refreshes the time; at
                    // 2 it raises the stack instead.
                    if ( same.Stack < m.def.MaxStack)
                    {
                        same.UpdateStack(stack);
                    }
                    else
                    {
                        same.UpdateTime();
                    }
                    return same;
                }
            }
            m.Scale = scale;
            m.Enter(this, makedesc);
            // Enter counts as the first stack, so a request for 3 stacks adds 2 more.
            if (stack>1)
            {
                m.UpdateStack(stack - 1);
            }
            if (m.def.MaxStack > 0)
            {
                m_lisModifiers.Add(m);
                ModifierMgr.Instance.RegisterModifier(m);
            }
            return m;
        }

        /// <summary>
        /// An empty name returns null; otherwise a new modifier is made by name and passed to the
        /// main overload.
        /// </summary>
        public ModifierBase AddModifier(string name, float scale = 1f, bool makedesc = false, int stack=1)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            ModifierBase m = ModifierMgr.Instance.NewModifier(name);
            return AddModifier(m, scale, makedesc,stack);
        }

        /// <summary>
        /// The flag is set after the main overload returns, so when an existing instance was merged
        /// into, that existing instance is the one marked additional.
        /// </summary>
        ModifierBase AddModifier(NpcFeatureDef f)
        {
            ModifierBase m = ModifierMgr.Instance.NewModifier(f);

            ModifierBase tmp =  AddModifier(m);
            tmp.IsAdditional = true;
            return tmp;
        }
        ModifierBase AddModifier(NpcExperienceDef e)
        {
            ModifierBase m = ModifierMgr.Instance.NewModifier(e);

            ModifierBase tmp = AddModifier(m);
            tmp.IsAdditional = true;
            return tmp;
        }

        /// <summary>
        /// With im false the modifier is only killed and Step drops it later; with im true it
        /// leaves, is removed from the list and is unregistered at once.
        /// </summary>
        public void RemoveModifier(int id, bool im = false)
        {
            ModifierBase m = m_lisModifiers.Find((ModifierBase mo) => { return mo.ID == id; });
            if (m != null)
            {
                if (!im)
                {
                    m.Kill();
                }
                else
                {
                    RemoveModifier(m);
                }
            }           
        }

        /// <summary>
        /// Unregisters each modifier from ModifierMgr, iterating a copy of the list, then empties
        /// the list; Leave is not called here.
        /// </summary>
        public void RemoveAllModifier()
        {
            if (m_lisModifiers == null || m_lisModifiers.Count == 0)
            {
                return;
            }
            List<ModifierBase> tls = new List<ModifierBase>();
            tls.AddRange(m_lisModifiers);
            foreach (var tm in tls)
            {
                if (tm != null)
                {
                    ModifierMgr.Instance.UnRegisterModifier(tm);
                }
            }
            m_lisModifiers.Clear();
        }

        /// <summary>
        /// Applies to every modifier whose definition has that name, not just the first.
        /// </summary>
        public void RemoveModifier(string name, bool im = false)
        {
            List<ModifierBase> ms = m_lisModifiers.FindAll((ModifierBase mo) => { return mo.def.Name == name; });
            if (ms != null)
            {
                foreach (var item in ms)
                {
                    if (!im)
                    {
                        item.Kill();
                    }
                    else
                    {
                        RemoveModifier(item);
                    }
                }
            }
        }
        /// <summary>
        /// Feature modifiers are found by the "_F_" prefix plus the feature's name.
        /// </summary>
        void RemoveModifier(NpcFeatureDef f, bool im = false)
        {
            string name = "_F_" + f.Name;
            RemoveModifier(name, im);
        }
        /// <summary>
        /// Experience modifiers are found by the "_E_" prefix plus the experience's name.
        /// </summary>
        void RemoveModifier(NpcExperienceDef f, bool im = false)
        {
            string name = "_E_" + f.Name;
            RemoveModifier(name, im);
        }

        /// <summary>
        /// Asserts the modifier is held; Leave runs while it is still in the list, then it is
        /// removed and unregistered.
        /// </summary>
        public void RemoveModifier(ModifierBase m)
        {
            GException.G_Assert(m_lisModifiers.Contains(m));
            m.Leave();
            m_lisModifiers.Remove(m);
            ModifierMgr.Instance.UnRegisterModifier(m);
        }

        /// <summary>
        /// Creates a Lua table in the shared xLua environment and stores this manager under the key
        /// "self".
        /// </summary>
        void InitLua()
        {
            LuaEnv env = LuaMgr.Instance.Env;
            PropertyTable = env.NewTable();
            PropertyTable.Set<string, NpcPropertyMgr>("self", this);
        }

        LuaTable PropertyTable;

        /// <summary>
        /// Disposes the Lua table made in InitLua and drops the reference.
        /// </summary>
        public void OnDestroy()
        {
            PropertyTable.Dispose();
            PropertyTable = null;
        }

        /// <summary>
        /// The first call per step reads BaseData and caches the value; later calls in the same
        /// step return the cached value until Step clears the cache.
        /// </summary>
        public float GetBodyFunction(g_emNpcBasePropertyType type)
        {
            float result = 0;
            if (FunctonTemp.TryGetValue((int)type, out result))
            {
                return result;
            }
            result = BaseData.GetValue(type, null);
            FunctonTemp[(int)type] = result;
            return result;
        }

        /// <summary>
        /// The race maps the kind to a property name, which is then read through GetProperty.
        /// </summary>
        public float GetBaseProperty(string name)
        {
            return GetBasePropertyImmediately(name);
        }

        /// <summary>
        /// Resolution order: this step's cache, then a stored overwrite, then PropertyMgr with this
        /// name's adjustments, or PropertyMgr with no adjustments when the name has no entry.
        /// Passing noow skips both the cache lookup and the overwrite.
        /// </summary>
        public float GetProperty(string name, bool noow = false)
        {
            float result=0;
            if (!noow && TempProperties != null && TempProperties.TryGetValue(name, out result))
            {
                return result;
            }
            PropertyExData exData;
            if (m_mapPropertyExDatas.TryGetValue(name,out exData)&&exData!=null)
            {
                if (exData.ow != null&&exData.ow.HasValue && !noow)
                {
                    result =  exData.ow.Value;
                }
                else
                {
                    result = PropertyMgr.Instance.GetProperty(name, me, exData.addv, exData.addp, exData.basev, exData.basep);
                }
            }
            else
            {
                result = PropertyMgr.Instance.GetProperty(name, me);
            }
            // Results are cached only while MainManager is running.
            if (MainManager.Instance.Runing)
            {
                TempProperties[name] = result;
            }
            return result; 
        }

        /// <summary>
        /// Returns the stored adjustment entry, or null when the name has none.
        /// </summary>
        public PropertyExData GetGetPropertyData(string name)
        {
            PropertyExData exData;
            if (m_mapPropertyExDatas.TryGetValue(name, out exData))
            {
                return exData;
            }
            return null;
        }

        /// <summary>
        /// Drops all adjustments and any overwrite for the name; the cached value is not cleared
        /// here.
        /// </summary>
        public void CleanModifierProperty(string name)
        {
            m_mapPropertyExDatas.Remove(name);
        }

        /// <summary>
        /// Adds the deltas to the name's entry, creating it when missing, and deletes the entry
        /// once all four parts are zero with no overwrite. Example: +5 then -5 on addv leaves
        /// nothing stored. The cached value is dropped and NpcPropertyChange fires.
        /// </summary>
        public void ModifierProperty(string name, float addv, float addp = 0f, float basev=0f, float basep=0f)
        {
            PropertyExData exData;
            if (!m_mapPropertyExDatas.TryGetValue(name, out exData))
            {
                exData = new PropertyExData();
                m_mapPropertyExDatas[name] = exData;
            }
            exData.addv += addv;
            exData.addp += addp;
            exData.basev += basev;
            exData.basep += basep;
            if (exData.addv==0 && exData.addp==0 && exData.ow==null && exData.basev==0 && exData.basep==0)
            {
                m_mapPropertyExDatas.Remove(name);
            }
            TempProperties.Remove(name);

            EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, name);
        }

        /// <summary>
        /// Sets the value GetProperty returns for this name until it is removed; unlike
        /// ModifierProperty, no change event fires.
        /// </summary>
        public void SetPropertyOverwrite(string name, float v)
        {
            PropertyExData exData;
            if (!m_mapPropertyExDatas.TryGetValue(name, out exData))
            {
                exData = new PropertyExData();
                m_mapPropertyExDatas[name] = exData;
            }
            exData.ow = v;
            TempProperties.Remove(name);
            if (exData.addv == 0 && exData.addp == 0 && exData.ow == null)
            {
                m_mapPropertyExDatas.Remove(name);
            }
        }

        /// <summary>
        /// Clears the overwrite, then deletes the entry if no adjustment is left.
        /// </summary>
        public void RemovePropertyOverwrite(string name)
        {
            PropertyExData exData;
            if (!m_mapPropertyExDatas.TryGetValue(name, out exData))
            {
                exData = new PropertyExData();
                m_mapPropertyExDatas[name] = exData;
            }
            exData.ow = null;
            TempProperties.Remove(name);
            if (exData.addv == 0 && exData.addp == 0 && exData.ow == null && exData.basev == 0 && exData.basep == 0)
            {
                m_mapPropertyExDatas.Remove(name);
            }
        }

        /// <summary>
        /// Returns 0, with an error log, for a kind the race does not map, and returns 0 for a kind
        /// mapped to an empty property name.
        /// </summary>
        float GetBasePropertyImmediately(string kind)
        {
            if (racedef.BaseProperties.ContainsKey(kind))
            {
                var property = racedef.BaseProperties[kind];
                if (string.IsNullOrEmpty(property))
                {
                    return 0;
                }
                return GetProperty(property);
            }
            KLog.Err("Cant find BaseProperty:"+kind);
            return 0;
        }

        /// <summary>
        /// A zero amount is ignored; otherwise MaxAge's additive part changes and AddAge(0)
        /// re-checks the end-of-life rules without ageing.
        /// </summary>
        public void AddMaxAge(float v)
        {
            if (v==0)
            {
                return;
            }
            ModifierProperty("MaxAge", v, 0);
            AddAge(0);
        }

        /// <summary>
        /// A birthday is detected when the integer part of Age rises. Example: 29.9995 + 0.001 =
        /// 30.0005 turns 29 into 30, giving a male a 40% beard roll; turning 40 gives a 70% roll if
        /// he still has none. Every birthday fires NpcPropertyChange for "Age".
        /// </summary>
        public void AddAge(float v)
        {
            int curage = (int)Age;
            Age += v;
            if ((int)Age > curage)
            {
                if ((int)Age == 30)
                {
                    //卷胡子
                    if (Sex == g_emNpcSex.Male )
                    {
                        //男
                        if (World.RandomRate(0.4f))
                        {
                            //1-6
                            me.HuziID = World.RandomRange(1, 6);
                        }
                    }
                }
                if ((int)Age == 40)
                {
                    if (me.HuziID == 0)
                    {
                        //卷胡子
                        if (Sex == g_emNpcSex.Male )
                        {
                            //男
                            if (World.RandomRate(0.7f))
                            {
                                //1-6
                                me.HuziID = World.RandomRange(1, 6);
                            }
                        }
                    }
                    
                }
                EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, "Age");
            }
            
            // Within one year of MaxAge, disciples and NPCs with the WorkBroken flag get the dying
            // mood, and reaching MaxAge kills the body; further away from it, those NPCs lose that
            // mood group.
            float maxage = GetProperty("MaxAge");
            if (maxage-Age<=1)
            {
                if (me.Rank == g_emNpcRank.Disciple || me.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    me.AddMood("Iamdying");
                }
                
                if (Age>=maxage)
                {
                    KLog.Log(KLogLevel.Debug, "阳寿已尽" + me.Name);
                    BodyData.Kill("阳寿已尽", false);
                }
            }
            else if((me.Rank == g_emNpcRank.Disciple || me.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken)))
            {
                me.PropertyMgr.MoodData.RemoveMoodByGroup("Iamdying");
            }
        }

        /// <summary>
        /// Reused each step to collect invalid modifiers.
        /// </summary>
        List<ModifierBase> lisRemove = new List<ModifierBase>();
        /// <summary>
        /// Time counted toward the next age tick; saved to Json, so progress carries across a save.
        /// </summary>
        [JsonProperty]
        double Ageadd = 0;
        /// <summary>
        /// Ageing: each time the counter reaches YearLength × 600 × 0.001 it resets and 0.001 years
        /// is added. Example: YearLength 2 gives a threshold of 1.2, so 1200 units of dt make one
        /// year; time beyond the threshold in the tick that crosses it is dropped.
        /// </summary>
        public void Step(float dt)
        {
            lisRemove.Clear();
            if (!me.IsPuppet&&!me.IsZombie)
            {
                Ageadd += dt;
                if (Ageadd >= me.world.Weather.YearLength * 600 * 0.001f)
                {
                    Ageadd = 0;
                    AddAge(0.001f);
                }
            }
            // Mood, relations and practice advance only for living Wisdom-race NPCs that are
            // neither puppets nor zombies; the body and modifiers advance for all.
            if (me.Race.RaceType == g_emNpcRaceType.Wisdom && !me.IsDeath && !me.IsPuppet&&!me.IsZombie)
            {                
                MoodData.Step(dt);
                RelationData.Step(dt);
                Practice.Step(dt);
            }            
            BodyData.Step(dt);
            for (int i = 0; i < m_lisModifiers.Count; i++)
            {
                m_lisModifiers[i].Step(dt);
                if (!m_lisModifiers[i].IsVaild)
                {
                    // Invalid modifiers are only collected here; removing them inside the indexed
                    // loop would shift the list and skip the next entry.
                    lisRemove.Add(m_lisModifiers[i]);
                }
            }

            for (int i = 0; i < lisRemove.Count; i++)
            {
                RemoveModifier(lisRemove[i]);
            }
            lisRemove.Clear();

            // Clearing the caches last means every property read in the next step is computed
            // afresh.
            FunctonTemp.Clear();
            TempProperties.Clear();
        }
    }
}
