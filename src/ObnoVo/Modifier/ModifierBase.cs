/*
 * A timed, stackable effect on one NPC. It reads its rules from a ModifierDef, applies them to the
 * owner's NpcPropertyMgr on Enter and reverses them on Leave. Init sets the def and a stack of
 * one. Enter binds the owner and applies one stack's worth of changes, UpdateStack adds or removes
 * per-stack amounts, Step ages stacks by their add times, and Leave undoes everything scaled by
 * the current Stack. IDs of the damages, moods, sub-modifiers and favour labels created along the
 * way are kept so they can be removed later. Only JsonProperty members are saved; def and Mgr are
 * rebuilt by LoadSaveData and AfterLoad.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class ModifierBase : SLClassDataAddion<SL_Modifier>
    {
        /// <summary>
        /// Set to true on each modifier created by another modifier's Enter from def.Modifiers.
        /// </summary>
        [JsonProperty]
        public bool IsAdditional { get; set; }

        /// <summary>
        /// IDs of NPCs that received this modifier's favours during Enter. The first-meet handler
        /// skips them so the same NPC is not given the favours twice.
        /// </summary>
        [JsonProperty]
        public List<int> EnterNpcList = new List<int>();

        /// <summary>
        /// IDs of body damages this modifier created. Leave removes them all, and a falling stack
        /// pops them from the end.
        /// </summary>
        [JsonProperty]
        public List<int> lisDamages;

        /// <summary>
        /// IDs of moods this modifier added. UpdateTime refreshes them, a falling stack removes
        /// them from the front, and Leave removes all of them.
        /// </summary>
        [JsonProperty]
        public List<int> lisMoods;

        /// <summary>
        /// IDs of sub-modifiers created on Enter, removed by ID in Leave.
        /// </summary>
        [JsonProperty]
        public List<int> lisModifier;

        /// <summary>
        /// Favour labels that other NPCs hold toward the owner. OwnerID is the NPC holding the
        /// label, so Leave can find it again.
        /// </summary>
        [JsonProperty]
        public List<LableData> lisGiveLables;

        /// <summary>
        /// Favour labels the owner holds toward other NPCs. OwnerID comes from the label's target
        /// NPC.
        /// </summary>
        [JsonProperty]
        public List<LableData> lisGetLables;

        /// <summary>
        /// Multiplier on every numeric effect (base five values, properties, damages), and also
        /// passed to sub-modifiers.
        /// </summary>
        [JsonProperty]
        public float Scale = 1f;

        /// <summary>
        /// When non-empty, Name and Desc override the def's display name and description.
        /// </summary>
        [JsonProperty]
        public string Name;

        [JsonProperty]
        public string Desc;

        /// <summary>
        /// A nonzero value overrides the def's duration; zero means "use the def" (see
        /// GetDuration).
        /// </summary>
        [JsonProperty]
        public float Duration;

        /// <summary>
        /// World time (TolSecond) when each stack was added, oldest first. Step expires stacks by
        /// AddTimes[0] and removes it, and GetCurDuration measures from it.
        /// </summary>
        [JsonProperty]
        public List<float> AddTimes = new List<float>();

        public ModifierDef def { get; private set; }

        public NpcPropertyMgr Mgr { get; private set; }

        /// <summary>
        /// Zero until ModifierMgr.RegisterModifier assigns a positive ID.
        /// </summary>
        [JsonProperty]
        public int ID;

        /// <summary>
        /// Set true by Init. Set false when the last stack expires, when Stack reaches 0, or by
        /// Kill; Step does nothing once it is false.
        /// </summary>
        [JsonProperty]
        public bool IsVaild { get; protected set; }

        /// <summary>
        /// Starts at 1 in Init. UpdateStack caps growth at def.MaxStack and clamps the result at 0.
        /// </summary>
        [JsonProperty]
        public int Stack { get; private set; }

        /// <summary>
        /// When nonzero, one stack expires on each Step while the owner's current job ID differs
        /// from this value.
        /// </summary>
        [JsonProperty]
        public int LockJobID;

        /// <summary>
        /// Stays false until Enter has applied all effects, so first-meet events that arrive
        /// earlier are ignored.
        /// </summary>
        [JsonProperty]
        public bool IsEnter { get; private set; }

        [JsonProperty]
        public bool FightModifier;

        /// <summary>
        /// Hair ID to restore on Leave; 0 means no hair was changed.
        /// </summary>
        [JsonProperty]
        public int OldHair;

        /// <summary>
        /// Text built by Enter only when makedesc is true; reset to null at the start of each
        /// Enter.
        /// </summary>
        public string ModifierDesc { get; private set; }

       
        /// <summary>
        /// Requires def to be set by Init or LoadSaveData before use.
        /// </summary>
        public string GetName()
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name;
            }
            return this.def.DisplayName;
        }
        /// <summary>
        /// Sets the newest stack's add time to now, which restarts that stack's timer. With a
        /// single stack, AddTimes[0] is also the newest, so the whole duration starts over. Each
        /// recorded mood is refreshed through the owner's mood data.
        /// </summary>
        public void UpdateTime()
        {
            if (this.AddTimes.Count > 0)
            {
                this.AddTimes[this.AddTimes.Count - 1] = World.Instance.TolSecond;
            }
            if (this.lisMoods != null)
            {
                foreach (int item in this.lisMoods)
                {
                    this.Mgr.MoodData.UpdateMood(item);
                }
            }
        }

        /// <summary>
        /// Falls back to def.Desc when the instance has no description of its own.
        /// </summary>
        public string GetDesc()
        {
            if (!string.IsNullOrEmpty(this.Desc))
            {
                return this.Desc;
            }
            return this.def.Desc;
        }
        /// <summary>
        /// Checks three sources in order, with zero meaning "unset" at each. For example, Duration
        /// 0 and def.Duration 30 returns 30. If both are 0, the value is computed from
        /// def.DurationProperty for the owning NPC, so Mgr must already be bound.
        /// </summary>
        public float GetDuration()
        {
            if (this.Duration != 0f)
            {
                return this.Duration;
            }
            if (this.def.Duration != 0f)
            {
                return this.def.Duration;
            }
            return GameDefine.GetValueFromSting(this.def.DurationProperty, this.Mgr.me);
        }
        /// <summary>
        /// Saves only what is needed to find the def again, by priority: source feature name, then
        /// experience name, then plain def name. OwnerID is filled only when the modifier is bound
        /// to an owner.
        /// </summary>
        public override SL_Modifier GetSaveData()
        {
            SL_Modifier result = new SL_Modifier();
            if (this.Mgr != null)
            {
                result.OwnerID = this.Mgr.me.ID;
            }
            if (!string.IsNullOrEmpty(this.def.FromFeature))
            {
                result.FromFeature = this.def.FromFeature;
            }
            else if (!string.IsNullOrEmpty(this.def.FromExperience))
            {
                result.FromExperience = this.def.FromExperience;
            }
            else
            {
                result.DefName = this.def.Name;
            }
            return result;
        }
        /// <summary>
        /// Mirrors GetSaveData's priority. Feature and experience defs are rebuilt through
        /// ModifierMgr, which recreates their generated "_F_" / "_E_" definitions when missing.
        /// </summary>
        public override void LoadSaveData(SL_Modifier data)
        {
            if (!string.IsNullOrEmpty(data.FromFeature))
            {
                this.def = ModifierMgr.Instance.GetDefFromFeature(NpcMgr.Instance.FeatureMgr.GetDef(data.FromFeature));
            }
            else if (!string.IsNullOrEmpty(data.FromExperience))
            {
                this.def = ModifierMgr.Instance.GetDefFromExperience(NpcMgr.Instance.ExperienceMgr.GetDef(data.FromExperience));
            }
            else
            {
                this.def = ModifierMgr.Instance.GetDef(data.DefName);
            }
        }

        /// <summary>
        /// Call after LoadSaveData. It rebinds the owner, runs the subclass hook, and registers the
        /// first-meet handler again, as Enter does.
        /// </summary>
        public void AfterLoad(NpcPropertyMgr mgr)
        {
            this.Mgr = mgr;
            this.OnAfterLoad();
            EventMgr.Instance.RegisterEvent(g_emEvent.FristMeet, new EventMgr.EventHandler(this.OnNpcFristMeet));
        }
        protected virtual void OnAfterLoad()
        {
        }
        /// <summary>
        /// Must run before Enter. It marks the modifier valid with one stack but does not add a
        /// time entry, because Enter records the first one.
        /// </summary>
        public void Init(ModifierDef _def)
        {
            this.IsVaild = true;
            this.Stack = 1;
            this.def = _def;
            this.IsEnter = false;
            this.OnInit();
        }
        /// <summary>
        /// Changes the stack by a signed amount. The change is capped so Stack never exceeds
        /// def.MaxStack, and the result never drops below 0. The actual change, not the requested
        /// one, is what gets applied to the effects.
        /// </summary>
        public void UpdateStack(int stack)
        {
            if (stack == 0)
            {
                return;
            }
            int stack2 = this.Stack;
            stack = Mathf.Min(this.def.MaxStack - this.Stack, stack);
            this.Stack += stack;
            this.Stack = Mathf.Max(0, this.Stack);
            stack = this.Stack - stack2;
            // Per-stack effects are applied first, then OnStackChange receives the old stack value
            // (stack2).
            this.UpdateStackData(stack);
            this.OnStackChange(stack2);
            // Only growth adds time entries, one per new stack. Step removes the entries when
            // stacks expire.
            if (stack > 0)
            {
                for (int i = 0; i < stack; i++)
                {
                    this.AddTimes.Add(World.Instance.TolSecond);
                }
            }
        }
        /// <summary>
        /// Grants the def's favours to NPCs the owner meets after entering. objs[0] is the NPC that
        /// was met.
        /// </summary>
        private void OnNpcFristMeet(Thing t, object[] objs)
        {
            if (!this.IsEnter)
            {
                return;
            }
            if (t != this.Mgr.me)
            {
                return;
            }
            Npc npc = (Npc)objs[0];
            // Skips the owner itself, NPCs that are invalid, dead, corpses or entombed, non-Wisdom
            // races, and NPCs already handled during Enter.
            if (npc == t || !npc.IsValid || npc.IsDeath || npc.IsCorpse || npc.InTomb || npc.Race.RaceType != g_emNpcRaceType.Wisdom || this.EnterNpcList.Contains(npc.ID))
            {
                return;
            }
            if (this.def.GiveFavours != null)
            {
                for (int i = 0; i < this.def.GiveFavours.Count; i++)
                {
                    string favour = this.def.GiveFavours[i];
                    NpcRelation.NpcRelationData.FavourLable favourLable = npc.PropertyMgr.RelationData.AddFavour(this.Mgr.me, favour, null);
                    if (favourLable != null)
                    {
                        if (this.lisGiveLables == null)
                        {
                            this.lisGiveLables = new List<LableData>();
                        }
                        // OwnerID is overwritten with the holder's ID so Leave can look up who
                        // holds the label.
                        this.lisGiveLables.Add(new LableData(favourLable) { OwnerID = npc.ID });
                    }
                }
            }
            if (this.def.GetFavours != null)
            {
                for (int j = 0; j < this.def.GetFavours.Count; j++)
                {
                    string favour2 = this.def.GetFavours[j];
                    NpcRelation.NpcRelationData.FavourLable favourLable2 = this.Mgr.me.PropertyMgr.RelationData.AddFavour(npc, favour2, null);
                    if (favourLable2 != null)
                    {
                        if (this.lisGetLables == null)
                        {
                            this.lisGetLables = new List<LableData>();
                        }
                        this.lisGetLables.Add(new LableData(favourLable2));
                    }
                }
            }
        }
        /// <summary>
        /// Binds the modifier to its owner and applies one stack of the def's effects in a fixed
        /// order. Init must have set def. With makedesc, it also builds a readable summary in
        /// ModifierDesc as it goes.
        /// </summary>
        public void Enter(NpcPropertyMgr mgr, bool makedesc = false)
        {
            // Add time for the initial stack created by Init.
            this.AddTimes.Add(World.Instance.TolSecond);
            EventMgr.Instance.RegisterEvent(g_emEvent.FristMeet, new EventMgr.EventHandler(this.OnNpcFristMeet));
            this.Mgr = mgr;
            this.ModifierDesc = null;

            // Added to ScaleAdd here and subtracted by the same amount in Leave.
            if (this.def.ModScale != 0f)
            {
                this.Mgr.me.ScaleAdd += this.def.ModScale;
            }
            // Humans only. hairID is 6 for females and 8 otherwise. Hair 1 replaces that ID with a
            // random one when the NPC has it; Hair -1 forces that ID when the NPC does not. In
            // both cases the previous hair is kept in OldHair for Leave.
            if (this.def.Hair != 0 && this.Mgr.me.Race.Name == "Human")
            {
                int hairID = (mgr.me.Sex == g_emNpcSex.Female) ? 6 : 8;
                if (def.Hair == 1 && mgr.me.HairID == hairID)
                {
                    this.OldHair = hairID;
                    mgr.me.HairID = World.RandomRange(1, (mgr.me.Sex == g_emNpcSex.Male) ? 11 : 6);
                    if (mgr.me.view != null)
                    {
                        mgr.me.view.needUpdateMod = true;
                    }
                }
                if (def.Hair == -1 && mgr.me.HairID != hairID)
                {
                    this.OldHair = mgr.me.HairID;
                    mgr.me.HairID = hairID;
                    if (mgr.me.view != null)
                    {
                        mgr.me.view.needUpdateMod = true;
                    }
                }
            }
            // BaseFive is a comma-separated list of numbers, where position i is base property
            // type i. For example, "2,0,-1" with Scale 1 adds +2 to type 0, 0 to type 1 and -1 to
            // type 2. float.Parse throws on a non-numeric entry.
            if (!string.IsNullOrEmpty(this.def.BaseFive))
            {
                string[] array = this.def.BaseFive.Split(new char[]
                {
                    ','
                });
                for (int i = 0; i < array.Length; i++)
                {
                    float num = float.Parse(array[i]);
                    this.Mgr.BaseData.AddAddion((g_emNpcBasePropertyType)i, num * this.Scale, 0f);
                    if (makedesc)
                    {
                        if (num != 0f)
                        {
                            // Zero entries are left out of the text. Example: num 3, Scale 2 gives
                            // "+<name>  6".
                            this.ModifierDesc += string.Format("{0}{1}  {2:N0}\n", (num >= 0f) ? "+" : string.Empty, GameDefine.GetBasePropertyName((g_emNpcBasePropertyType)i), num * this.Scale);
                        }
                    }
                }
            }
            // Each property entry carries four amounts (AddV, AddP, BAddV, BAddP), each multiplied
            // by Scale. The description is built from the same scaled values.
            if (this.def.Properties != null)
            {
                for (int j = 0; j < this.def.Properties.Count; j++)
                {
                    ModifierPropertyData modifierPropertyData = this.def.Properties[j];
                    if (makedesc)
                    {
                        this.ModifierDesc = this.ModifierDesc + PropertyMgr.Instance.GetPropertyAddtionDesc(modifierPropertyData.Name, mgr.me, modifierPropertyData.AddV * this.Scale, modifierPropertyData.AddP * this.Scale, modifierPropertyData.BAddV * this.Scale, modifierPropertyData.BAddP * this.Scale) + "\n";
                    }
                    this.Mgr.ModifierProperty(modifierPropertyData.Name, modifierPropertyData.AddV * this.Scale, modifierPropertyData.AddP * this.Scale, modifierPropertyData.BAddV * this.Scale, modifierPropertyData.BAddP * this.Scale);
                }
            }
            // Level and Exp are handled separately and each is skipped when zero. Exp is added
            // once as skill experience, while Level is a level bonus.
            if (this.def.Skills != null)
            {
                for (int k = 0; k < this.def.Skills.Count; k++)
                {
                    ModifierSkillData modifierSkillData = this.def.Skills[k];
                    if (modifierSkillData.Level != 0)
                    {
                        this.Mgr.SkillData.AddSkillLevelAddion(modifierSkillData.Name, modifierSkillData.Level);
                        if (makedesc)
                        {
                            this.ModifierDesc += string.Format("{0}{1}  {2}等级\n", (modifierSkillData.Level >= 0) ? "+" : string.Empty, modifierSkillData.Level, GameDefine.GetSkillName(modifierSkillData.Name, mgr.me.Rank == g_emNpcRank.Disciple));
                        }
                    }
                    if (modifierSkillData.Exp != 0f)
                    {
                        this.Mgr.SkillData.AddSkillExp(modifierSkillData.Name, modifierSkillData.Exp);
                        if (makedesc)
                        {
                            this.ModifierDesc += string.Format("{0}{1}  {2}经验\n", (modifierSkillData.Level >= 0) ? "+" : string.Empty, modifierSkillData.Exp, GameDefine.GetSkillName(modifierSkillData.Name, mgr.me.Rank == g_emNpcRank.Disciple));
                        }
                    }
                }
            }
            if (this.def.BanJobs != null && this.def.BanJobs.Count > 0)
            {
                for (int l = 0; l < this.def.BanJobs.Count; l++)
                {
                    g_emBehaviourWorkKind jobkind = this.def.BanJobs[l];
                    bool ok = this.Mgr.BanJob(jobkind, true);
                }
            }
            // Each listed part is cut on entry and revived by name in Leave.
            if (this.def.BanBodyParts != null)
            {
                for (int m = 0; m < this.def.BanBodyParts.Count; m++)
                {
                    string partname = this.def.BanBodyParts[m];
                    this.Mgr.BodyData.CutPart(partname, false, null);
                }
            }
            // Each sub-modifier is created with this modifier's Scale and a stack of 1, then
            // flagged IsAdditional. Its ID is stored so Leave can remove exactly those instances.
            if (this.def.Modifiers != null)
            {
                this.lisModifier = new List<int>();
                for (int n = 0; n < this.def.Modifiers.Count; n++)
                {
                    string text = this.def.Modifiers[n];
                    ModifierBase mod = this.Mgr.AddModifier(text, this.Scale, false, 1);
                    mod.IsAdditional = true;
                    this.lisModifier.Add(mod.ID);
                }
            }
            if (this.def.GlobleModifiers != null)
            {
                for (int num2 = 0; num2 < this.def.GlobleModifiers.Count; num2++)
                {
                    string name = this.def.GlobleModifiers[num2];
                    World.Instance.map.AddGlobleModifier(name);
                }
            }
            // Only damages that AddDamage actually created (non-null) are recorded for later
            // removal.
            if (this.def.Damages != null)
            {
                this.lisDamages = new List<int>();
                for (int num3 = 0; num3 < this.def.Damages.Count; num3++)
                {
                    ModifierDamageData Damages = this.def.Damages[num3];
                    NpcBodyData.NpcDamage npcDamage = this.Mgr.BodyData.AddDamage(Damages.Part, Damages.Damage, Damages.Value * this.Scale, false, false, 0f, 0f);
                    if (npcDamage != null) { this.lisDamages.Add(npcDamage.ID); }
                }
            }
            // Only moods that were actually added (non-null) are recorded.
            if (this.def.Moods != null)
            {
                this.lisMoods = new List<int>();
                for (int num4 = 0; num4 < this.def.Moods.Count; num4++)
                {
                    string text2 = this.def.Moods[num4];
                    NpcMoodMgr.NpcMood npcMood = this.Mgr.me.AddMood(text2, string.Empty);
                    if (npcMood != null)
                    {
                        this.lisMoods.Add(npcMood.ID);
                    }
                }
            }
            // Each valid, living, non-entombed NPC other than the owner gains each favour toward
            // the owner. Every such NPC is added to EnterNpcList so the first-meet handler will
            // not grant the favours again.
            if (this.def.GiveFavours != null)
            {
                for (int num5 = 0; num5 < this.def.GiveFavours.Count; num5++)
                {
                    string text3 = this.def.GiveFavours[num5];
                    for (int num6 = 0; num6 < ThingMgr.Instance.NpcList.Count; num6++)
                    {
                        Npc npc = ThingMgr.Instance.NpcList[num6];
                        if (npc.IsValid && npc != mgr.me && !npc.IsDeath && !npc.IsCorpse && !npc.InTomb)
                        {
                            if (!this.EnterNpcList.Contains(npc.ID))
                            {
                                this.EnterNpcList.Add(npc.ID);
                            }
                            NpcRelation.NpcRelationData.FavourLable favourLable = npc.PropertyMgr.RelationData.AddFavour(mgr.me, text3, null);
                            if (favourLable != null)
                            {
                                if (this.lisGiveLables == null)
                                {
                                    this.lisGiveLables = new List<LableData>();
                                }
                                this.lisGiveLables.Add(new LableData(favourLable) { OwnerID = npc.ID });
                            }
                        }
                    }
                }
            }
            // The reverse of GiveFavours: the owner gains each favour toward every eligible NPC.
            // Those NPCs are also recorded in EnterNpcList.
            if (this.def.GetFavours != null)
            {
                for (int num7 = 0; num7 < this.def.GetFavours.Count; num7++)
                {
                    string text4 = this.def.GetFavours[num7];
                    for (int num8 = 0; num8 < ThingMgr.Instance.NpcList.Count; num8++)
                    {
                        Npc npc2 = ThingMgr.Instance.NpcList[num8];
                        if (npc2.IsValid && npc2 != mgr.me && !npc2.IsDeath && !npc2.IsCorpse && !npc2.InTomb)
                        {
                            if (!this.EnterNpcList.Contains(npc2.ID))
                            {
                                this.EnterNpcList.Add(npc2.ID);
                            }
                            NpcRelation.NpcRelationData.FavourLable favourLable2 = mgr.me.PropertyMgr.RelationData.AddFavour(npc2, text4, null);
                            if (favourLable2 != null)
                            {
                                if (this.lisGetLables == null)
                                {
                                    this.lisGetLables = new List<LableData>();
                                }
                                this.lisGetLables.Add(new LableData(favourLable2));
                            }
                        }
                    }
                }
            }
            // One count of each flag per Enter; UpdateStackData adds or removes further counts per
            // stack, and Leave subtracts Stack counts.
            if (this.def.SpecialFlags != null)
            {
                for (int num9 = 0; num9 < this.def.SpecialFlags.Count; num9++)
                {
                    g_emNpcSpecailFlag flag = this.def.SpecialFlags[num9];
                    this.Mgr.me.AddSpecialFlag(flag, 1);
                }
            }
            // IsEnter is set only after the subclass hook has run, so the first-meet handler stays
            // inactive until entry is complete.
            this.OnEnter();
            this.IsEnter = true;
            // Announces the change with the def name and false for entering; Leave sends the same
            // event with true.
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierEvent, this.Mgr.me, new object[]
            {
                this.def.Name,
                false
            });
            // With MaxStack of zero or below, no first-meet handling stays registered after entry.
            if (this.def.MaxStack <= 0)
            {
                EventMgr.Instance.RemoveEvent(g_emEvent.FristMeet, new EventMgr.EventHandler(this.OnNpcFristMeet));
            }
        }
        /// <summary>
        /// Undoes Enter's effects for the whole current stack, so Stack must still hold the live
        /// count. Body-part bans, job bans, sub-modifiers, damages, moods and favour labels are
        /// removed by name or recorded ID. It then adds the def's EndModifier if one is set,
        /// unregisters the first-meet handler, raises the leave event and runs OnLeave.
        /// </summary>
        public void Leave()
        {
            if (this.def.ModScale != 0f)
            {
                this.Mgr.me.ScaleAdd -= this.def.ModScale;
            }
            if (this.OldHair > 0)
            {
                this.Mgr.me.HairID = this.OldHair;
                if (this.Mgr.me.view != null)
                {
                    this.Mgr.me.view.needUpdateMod = true;
                }
            }
            if (!string.IsNullOrEmpty(this.def.BaseFive))
            {
                string[] array = this.def.BaseFive.Split(new char[]
                {
                    ','
                });
                for (int i = 0; i < array.Length; i++)
                {
                    float num = float.Parse(array[i]);
                    // Example: BaseFive "2", Scale 1, Stack 3 subtracts 6 from type 0.
                    this.Mgr.BaseData.AddAddion((g_emNpcBasePropertyType)i, -num * this.Scale * this.Stack, 0f);
                }
            }
            if (this.def.Properties != null)
            {
                for (int j = 0; j < this.def.Properties.Count; j++)
                {
                    ModifierPropertyData modifierPropertyData = this.def.Properties[j];
                    this.Mgr.ModifierProperty(modifierPropertyData.Name, -modifierPropertyData.AddV * this.Scale * this.Stack, -modifierPropertyData.AddP * this.Scale * this.Stack, -modifierPropertyData.BAddV * this.Scale * this.Stack, -modifierPropertyData.BAddP * this.Scale * this.Stack);
                }
            }
            if (this.def.Skills != null)
            {
                for (int k = 0; k < this.def.Skills.Count; k++)
                {
                    ModifierSkillData modifierSkillData = this.def.Skills[k];
                    this.Mgr.SkillData.AddSkillLevelAddion(modifierSkillData.Name, -modifierSkillData.Level * this.Stack);
                }
            }
            if (this.def.BanJobs != null && this.def.BanJobs.Count > 0)
            {
                for (int l = 0; l < this.def.BanJobs.Count; l++)
                {
                    g_emBehaviourWorkKind jobkind = this.def.BanJobs[l];
                    bool ok = this.Mgr.BanJob(jobkind, false);
                }
            }
            if (this.def.BanBodyParts != null)
            {
                for (int m = 0; m < this.def.BanBodyParts.Count; m++)
                {
                    string partname = this.def.BanBodyParts[m];
                    this.Mgr.BodyData.RevivePart(partname);
                }
            }
            // Removes only the sub-modifier instances this one created, identified by their stored
            // IDs.
            if (this.lisModifier != null)
            {
                for (int n = 0; n < this.lisModifier.Count; n++)
                {
                    int id = this.lisModifier[n];
                    this.Mgr.RemoveModifier(id, false);
                }
            }
            if (this.def.GlobleModifiers != null)
            {
                for (int num = 0; num < this.def.GlobleModifiers.Count; num++)
                {
                    string name = this.def.GlobleModifiers[num];
                    World.Instance.map.RemoveGlobleModifier(name);
                }
            }
            if (this.lisDamages != null)
            {
                for (int j2 = 0; j2 < this.lisDamages.Count; j2++)
                {
                    int id = this.lisDamages[j2];
                    this.Mgr.BodyData.RemoveDamage(id);
                }
            }
            if (this.lisMoods != null)
            {
                for (int k = 0; k < this.lisMoods.Count; k++)
                {
                    int mood = this.lisMoods[k];
                    this.Mgr.MoodData.RemoveMood(mood);
                }
            }
            // Labels whose holder can no longer be found as an Npc are skipped.
            if (this.lisGiveLables != null)
            {
                for (int l = 0; l < this.lisGiveLables.Count; l++)
                {
                    LableData lableData = this.lisGiveLables[l];
                    Npc npc = ThingMgr.Instance.FindThingByID(lableData.OwnerID) as Npc;
                    if (npc != null)
                    {
                        npc.PropertyMgr.RelationData.RemoveFavour(this.Mgr.me, lableData.Name);
                    }
                }
            }
            if (lisGetLables != null)
            {
                for (int k = 0; k < this.lisGetLables.Count; k++)
                {
                    LableData item = this.lisGetLables[k];
                    Npc npc = ThingMgr.Instance.FindThingByID(item.OwnerID) as Npc;
                    if (npc != null)
                    {
                        this.Mgr.me.PropertyMgr.RelationData.RemoveFavour(npc, item.Name);
                    }
                }
            }
            if (this.def.SpecialFlags != null)
            {
                for (int n = 0; n < this.def.SpecialFlags.Count; n++)
                {
                    g_emNpcSpecailFlag flag = this.def.SpecialFlags[n];
                    this.Mgr.me.SubSpecialFlag(flag, this.Stack);
                }
            }
            // The follow-up modifier is always added at Scale 1 with one stack, whatever this
            // modifier's Scale was.
            if (!string.IsNullOrEmpty(this.def.EndModifier))
            {
                this.Mgr.me.AddModifier(this.def.EndModifier, 1f, false, 1);
            }
            EventMgr.Instance.RemoveEvent(g_emEvent.FristMeet, new EventMgr.EventHandler(this.OnNpcFristMeet));
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierEvent, this.Mgr.me, new object[]
            {
                this.def.Name,
                true
            });
            this.OnLeave();
        }
        /// <summary>
        /// Applies scount stacks' worth of effects, where scount is signed: positive adds, negative
        /// removes. Called only from UpdateStack with the change actually applied.
        /// </summary>
        private void UpdateStackData(int scount)
        {
            if (!string.IsNullOrEmpty(this.def.BaseFive))
            {
                string[] array = this.def.BaseFive.Split(new char[]
                {
                    ','
                });
                for (int i = 0; i < array.Length; i++)
                {
                    float num = float.Parse(array[i]);
                    this.Mgr.BaseData.AddAddion((g_emNpcBasePropertyType)i, num * this.Scale * (float)scount, 0f);
                }
            }
            if (this.def.Properties != null)
            {
                for (int j = 0; j < this.def.Properties.Count; j++)
                {
                    ModifierPropertyData modifierPropertyData = this.def.Properties[j];
                    this.Mgr.ModifierProperty(modifierPropertyData.Name, modifierPropertyData.AddV * this.Scale * (float)scount, modifierPropertyData.AddP * this.Scale * (float)scount, modifierPropertyData.BAddV * this.Scale * (float)scount, modifierPropertyData.BAddP * this.Scale * (float)scount);
                }
            }
            if (this.def.Damages != null)
            {
                // Repeats once per stack changed. Growth adds one full set of def damages per
                // stack; shrinkage removes up to def.Damages.Count of the most recently recorded
                // damages per stack.
                for (int i = 0; i < Mathf.Abs(scount); i++)
                {
                    if (scount > 0)
                    {
                        for (int l = 0; l < this.def.Damages.Count; l++)
                        {
                            ModifierDamageData Damages = this.def.Damages[l];
                            NpcBodyData.NpcDamage npcDamage = this.Mgr.BodyData.AddDamage(Damages.Part, Damages.Damage, Damages.Value * this.Scale, false, false, 0f, 0f);
                            if (npcDamage != null) { this.lisDamages.Add(npcDamage.ID); }
                        }
                    }
                    else
                    {
                        // Removal takes from the end of lisDamages, so the newest damages go first
                        // and the loop stops early if the list is empty.
                        for (int l = 0; l < this.def.Damages.Count && this.lisDamages.Count > 0; l++)
                        {
                            int id = this.lisDamages[this.lisDamages.Count - 1];
                            this.Mgr.BodyData.RemoveDamage(id);
                            this.lisDamages.RemoveAt(this.lisDamages.Count - 1);
                        }
                    }

                }
            }
            if (this.def.Skills != null)
            {
                for (int k = 0; k < this.def.Skills.Count; k++)
                {
                    ModifierSkillData modifierSkillData = this.def.Skills[k];
                    this.Mgr.SkillData.AddSkillLevelAddion(modifierSkillData.Name, modifierSkillData.Level * scount);
                }
            }
            // Growth adds scount copies of each listed mood. Shrinkage removes one recorded mood
            // per unit of scount, starting from the oldest.
            if (this.def.Moods != null)
            {
                if (scount > 0)
                {
                    for (int l = 0; l < this.def.Moods.Count; l++)
                    {
                        string text = this.def.Moods[l];
                        for (int i = 0; i < scount; i++)
                        {
                            NpcMoodMgr.NpcMood npcMood = this.Mgr.me.AddMood(text, string.Empty);
                            if (npcMood != null)
                            {
                                if (this.lisMoods == null)
                                {
                                    this.lisMoods = new List<int>();
                                }
                                this.lisMoods.Add(npcMood.ID);
                            }
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < -scount; j++)
                    {
                        if (this.lisMoods != null && this.lisMoods.Count > 0)
                        {
                            this.Mgr.me.PropertyMgr.MoodData.RemoveMood(this.lisMoods[0]);
                            this.lisMoods.RemoveAt(0);
                        }
                    }
                }
            }
            if (this.def.SpecialFlags != null)
            {
                for (int m = 0; m < this.def.SpecialFlags.Count; m++)
                {
                    g_emNpcSpecailFlag flag = this.def.SpecialFlags[m];
                    // Passes the signed count, so shrinking the stack hands a negative count to
                    // AddSpecialFlag.
                    this.Mgr.me.AddSpecialFlag(flag, scount);
                }
            }
        }
        /// <summary>
        /// Per-tick update. It runs the subclass hook and then expires at most one stack per call.
        /// </summary>
        public void Step(float dt)
        {
            if (!this.IsVaild)
            {
                return;
            }
            this.OnStep(dt);
            // A stack driven to 0 by UpdateStack makes the modifier invalid with no further timing
            // checks.
            if (this.Stack == 0)
            {
                this.IsVaild = false;
                return;
            }
            float duration = this.GetDuration();
            // Expires when the locked job has changed, or when the oldest stack has lived at least
            // the duration. Example: duration 10, AddTimes[0] 100, now 110 gives 10 >= 10, so one
            // stack expires. A duration of 0 or below never expires by time.
            if ((this.LockJobID != 0 && this.LockJobID != this.Mgr.me.JobEngine.CurJobID) || (duration > 0f && World.Instance.TolSecond - this.AddTimes[0] >= duration))
            {
                // The last stack is not removed through UpdateStack, so its effects stay applied
                // and Leave later undoes them with Stack still 1.
                if (this.Stack == 1)
                {
                    this.IsVaild = false;
                }
                else
                {
                    this.UpdateStack(-1);
                }
                // Drops the oldest add time, so the next stack's age is measured from the
                // following entry.
                this.AddTimes.RemoveAt(0);
            }
        }
        /// <summary>
        /// Only marks the modifier invalid; no effects are undone here.
        /// </summary>
        public void Kill()
        {
            if (!this.IsVaild)
            {
                return;
            }
            this.IsVaild = false;
        }

        /// <summary>
        /// Returns (fraction elapsed, duration) measured from the oldest stack, or (0, -1) when
        /// there is no positive duration. Example: duration 10, added at 100, now 104 gives (0.4,
        /// 10).
        /// </summary>
        public Vector2 GetCurDuration()
        {
            Vector2 result = new Vector2(0f, -1f);
            float duration = this.GetDuration();
            if (duration > 0f)
            {
                result.x = (World.Instance.TolSecond - this.AddTimes[0]) / duration;
                result.y = duration;
            }
            return result;
        }

        protected virtual void OnInit()
        {
        }
        protected virtual void OnEnter()
        {
        }
        protected virtual void OnLeave()
        {
        }
        protected virtual void OnStackChange(int old)
        {
        }
        protected virtual void OnStep(float dt)
        {
        }

        /// <summary>
        /// Saved record of a favour label: its def name and the NPC ID used to find it again in
        /// Leave.
        /// </summary>
        public class LableData
        {
            public string Name;
            public int OwnerID;
            public LableData()
            {
            }
            public LableData(NpcRelation.NpcRelationData.FavourLable lable)
            {
                // OwnerID defaults to the label's target NPC. Labels that another NPC holds have
                // it replaced by the holder's ID.
                this.Name = lable.def.Name;
                this.OwnerID = lable.npc.Get<Npc>().ID;
            }
        }
    }
}
