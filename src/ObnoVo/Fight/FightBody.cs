/*
 * Runs the combat state of one bound thing, either an Npc or a building: its skills and when each
 * was last used, its current target, its camp, a run-away timer and the fabao objects it has
 * launched. Init binds the thing. OnPutDown registers the body with FightMgr and OnPickUp removes
 * it again. While registered, Step(dt) counts down timers, drops targets that are no longer valid,
 * scans for enemies inside WarningRange, and handles flying and fabao creation. FightBegin and
 * FightEnd bracket a fight, and CheckSkillCast, CastSkill and GetSkillTargets take a skill from
 * validation through queuing to target resolution. OnBeReduceDamage and FB_BeHit react to incoming
 * hits by striking back, running away or applying extra damage rolls.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo.Fight
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so runtime links such as BindThing, Npc and
    /// the cached _Target are rebuilt through Init or resolved from stored IDs.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FightBody : SLClassDataAddion<SL_FightBody>, IFaBaoTarget
    {
        /// <summary>
        /// Set by FightBegin and cleared by FightEnd. The enemy scans, the fabao logic in Step and
        /// the strike-back rules all read it.
        /// </summary>
        [JsonProperty]
        public bool IsFighting { get; private set; }

        /// <summary>
        /// Set on every FightBegin call, even when a fight is already running, and reset at the
        /// start of every FightEnd call.
        /// </summary>
        [JsonProperty]
        public bool CantStop { get; private set; }
        /// <summary>
        /// Grid key where the current fight or warning-range scan started. Step measures the leash
        /// distance from this key.
        /// </summary>
        [JsonProperty]
        private int FightStartKey = 0;

        /// <summary>
        /// Maps a skill name to the World.TolSecond value of its last use. AddSkill stores 0, so a
        /// new skill starts off cooldown, and RecoverCD stamps the current time.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, float> Skills;

        [JsonProperty]
        public string NormalAttack;

        /// <summary>
        /// ID of the last Npc that hit this body, written by SetLastHit.
        /// </summary>
        [JsonProperty]
        public int LastHit;

        /// <summary>
        /// Remaining run-away time in seconds. Step counts it down to 0, and while it is positive
        /// the body ignores ally-hit events and prefers fleeing.
        /// </summary>
        [JsonProperty]
        public float RunAway;

        [JsonProperty]
        public SkillCastData Casting { get; set; } = null;

        /// <summary>
        /// Queued by CastSkill. Casting holds the skill in progress, and CheckSkillCast refuses any
        /// new cast while Casting is non-null.
        /// </summary>
        [JsonProperty]
        public SkillCastData WaitCast { get; set; } = null;

        /// <summary>
        /// Persisted ID behind Target. The cached _Target is re-resolved from it after loading.
        /// </summary>
        [JsonProperty]
        public int TargetID { get; set; }

        [JsonProperty]
        public bool AutoNext { get; set; }

        /// <summary>
        /// When set, Step runs the attacker timers: AttackWait before a fight and AttackTime during
        /// one.
        /// </summary>
        [JsonProperty]
        public bool IsAttacker { get; set; }

        /// <summary>
        /// Countdown before an attacker that is not fighting calls FightWith(null). SetTarget and
        /// FB_BeHit reset it to 0.
        /// </summary>
        [JsonProperty]
        public float AttackWait { get; set; }

        /// <summary>
        /// Remaining fight time for an attacker. When it reaches 0 the fight is interrupted, and
        /// damage taken by a non-player attacker raises it to at least 30.
        /// </summary>
        [JsonProperty]
        public float AttackTime { get; set; }

        Thing _Target;

        /// <summary>
        /// Changed only through SetCamp, so that FightMgr can be told the previous camp.
        /// </summary>
        [JsonProperty]
        public g_emFightCamp Camp { get; private set; }

        /// <summary>
        /// IDs of the fabao launched by this body. The fabao objects themselves are looked up in
        /// FightMgr.Instance.FabaoMgr when needed.
        /// </summary>
        [JsonProperty]
        public List<int> FabaoIDs = new List<int>();

        /// <summary>
        /// First launched fabao ID, or 0 when none has been launched.
        /// </summary>
        public int FabaoID
        {
            get
            {
                if (FabaoIDs.Count > 0)
                {
                    return FabaoIDs[0];
                }
                return 0;
            }
        }

        /// <summary>
        /// ID used when this body is the target of a fabao; it is 0 while unbound.
        /// </summary>
        public int FB_ID => BindThing != null ? BindThing.ID : 0;


        /// <summary>
        /// Set once in Init. Npc holds the same object cast to Npc, or stays null when the bound
        /// thing is not an Npc.
        /// </summary>
        public Thing BindThing { get; private set; }
        public g_emFightBodyType BodyType { get; private set; }
        public Npc Npc { get; private set; } = null;

        /// <summary>
        /// 这个属性记录的值是当前被攻击的目标
        /// 因为被攻击的目标FB_ID有可能是FabaoID,或者NpcID
        /// </summary>
        public Thing Target
        {
            // Looks the thing up by TargetID only when the cache is empty, so the target survives
            // a load in which only the ID was restored.
            get
            {
                if (_Target == null && TargetID > 0)
                {
                    _Target = ThingMgr.Instance.FindThingByID(TargetID);
                }
                return _Target;
            }
            set
            {
                if (value == null)
                {
                    _Target = null; TargetID = 0;
                }
                else
                {
                    _Target = value; TargetID = value.ID;
                }
            }
        }

        /// <summary>
        /// Position a fabao aims at; this reads BindThing and so assumes the body is bound.
        /// </summary>
        public Vector3 FB_TargetPos => BindThing.ViewPos;

        public int FB_Key => BindThing.Key;

        public g_emFaBaoTargetType FB_Type => g_emFaBaoTargetType.FightBody;

        public int FB_LockCount { get; set; }

        /// <summary>
        /// Tells whether this body may be targeted by the Npc `from`. Npc callers that are not
        /// player things, and calls with checkmod false, get the general rule; player things with
        /// checkmod true are filtered by their attack mode.
        /// </summary>
        public bool FB_IsVaild(Npc from, bool checkmod =true)
        {
            // The bound thing must be alive and valid. A non-Npc body always passes the health
            // test; an Npc must be Normal, or, when checkmod is false, merely not a corpse.
            if (from == null || !from.IsPlayerThing || !checkmod)
            {
                return BindThing != null && !BindThing.IsDeath && BindThing.IsValid && (Npc == null || Npc.HealthState == g_emNpcHealthState.Normal || (!Npc.IsCorpse && !checkmod));
            }
            else
            {
                // With attack mode All any health state is accepted, with Normal only Normal
                // health passes, and under any other mode only non-Npc bodies qualify.
                return BindThing != null && !BindThing.IsDeath && BindThing.IsValid && (Npc == null || (emAtkMode)from.AtkMode == emAtkMode.All || ((emAtkMode)from.AtkMode == emAtkMode.Normal && Npc.HealthState == g_emNpcHealthState.Normal));
            }
        }

        public float FB_TargetHeight => 0;

        public float FB_TargetAng => 0;

        public float WarningRange { get; private set; }

        

        public override SL_FightBody GetSaveData()
        {
            SL_FightBody ret = new SL_FightBody();
            return ret;
        }

        public override void LoadSaveData(SL_FightBody data)
        {
        }


        /// <summary>
        /// Builds the list of bodies a skill affects and returns in centerkey the grid key the
        /// effect is centred on. The SelectType helper picks the primary targets, then a positive
        /// Radius adds every other eligible body within that distance of the centre. A null result
        /// means the primary target could not be resolved.
        /// </summary>
        public List<FightBody> GetSkillTargets(SkillCastData cast,out int centerkey)
        {
            var skillid = cast.Skill;
            var fightskillsDef = FightMgr.Instance.SkillTemplate.GetDef(skillid);
            centerkey = 0;
            // A skill of Kind None has no targets, so the caller gets null and centerkey stays 0.
            if (fightskillsDef.Kind == g_emFightSkillKind.None)
            {
                return null;
            }

            // The selection helper supplies the targeting Type and an optional scoring function
            // Con(caster, candidate).
            var helper = FightDefine.SelectHelpers[fightskillsDef.SelectType];

            List<FightBody> tolTargets = new List<FightBody>();
            switch (helper.Type)
            {
                // For the Target, Thing and AutoThing cases the centre is the target's grid key.
                // Point and Area only set the centre and add no body, so their targets come
                // entirely from the radius pass.
                case g_emFightSkillTargetType.Self:
                    tolTargets.Add(this);
                    centerkey = BindThing.Key;
                    break;
                case g_emFightSkillTargetType.Target:
                    if (Target != null)
                    {
                        tolTargets.Add(Target.FightBody);
                        centerkey = Target.Key;
                    }
                    else
                    {
                        return null;
                    }
                    break;
                case g_emFightSkillTargetType.Thing:
                    if (cast.Thing != null)
                    {
                        tolTargets.Add(cast.Thing.FightBody);
                        centerkey = cast.Thing.Key;
                    }
                    else
                    {
                        return null;
                    }
                    break;
                case g_emFightSkillTargetType.Point:
                case g_emFightSkillTargetType.Area:
                    if (GridMgr.Inst.KeyVaild(cast.Key))
                    {
                        centerkey = cast.Key;
                    }
                    else
                    {
                        return null;
                    }
                    break;
                // The candidate camp depends only on the skill's TargetCamp: Enemy skills read
                // Forever_Enemy and all others read Forever_Friend.
                case g_emFightSkillTargetType.AllNpc:
                    var fightbody = FightMgr.Instance.GetFightBodys(fightskillsDef.TargetCamp == g_emFightSkillTargetTeam.Enemy ? g_emFightCamp.Forever_Enemy : g_emFightCamp.Forever_Friend);
                    // Without a Con function, or without a list from FightMgr, the manager's list
                    // is used as returned, with no filtering, and may be null.
                    if (helper.Con != null &&  fightbody != null)
                    {
                        foreach (var t in fightbody)
                        {
                            // Skills aimed at friends only reach bodies that are fighting, or the
                            // caster itself; enemy skills also reach idle enemies.
                            if (!t.IsFighting && t != this && fightskillsDef.TargetCamp != g_emFightSkillTargetTeam.Enemy)
                            {
                                continue;
                            }
                            // A score of 0 or less from Con excludes the candidate.
                            if (helper.Con(this, t) <= 0)
                            {
                                continue;
                            }
                            tolTargets.Add(t);
                        }
                    }
                    else
                    {
                        tolTargets = fightbody;
                    }
                    break;
                // Picks the single valid candidate with the highest Con score. The running best
                // starts at float.MinValue, so any finite score beats it.
                case g_emFightSkillTargetType.AutoThing:
                    var ens = FightMgr.Instance.GetFightBodys(fightskillsDef.TargetCamp == g_emFightSkillTargetTeam.Enemy ? g_emFightCamp.Forever_Enemy : g_emFightCamp.Forever_Friend);
                    FightBody tg = null;
                    float minsqrdis = float.MinValue;
                    if(ens != null)
                    {
                        foreach (var t in ens)
                        {
                            if (!t.IsFighting && t != this && fightskillsDef.TargetCamp != g_emFightSkillTargetTeam.Enemy)
                            {
                                continue;
                            }
                            if (!t.FB_IsVaild(Npc)) continue;
                            var key = helper.Con(this, t);

                            if (key > minsqrdis)
                            {
                                tg = t;
                                minsqrdis = key;
                            }
                        }
                    }

                    if (tg != null)
                    {
                        tolTargets.Add(tg);
                        centerkey = tg.BindThing.Key;
                    }
                    break;
            }

            // With no area radius the primary targets are final. An empty list is returned when
            // AutoThing found nothing.
            if (fightskillsDef.Radius <= 0)
            {
                return tolTargets;
            }

            var ens2 = FightMgr.Instance.GetFightBodys(fightskillsDef.TargetCamp == g_emFightSkillTargetTeam.Enemy ? g_emFightCamp.Forever_Enemy : g_emFightCamp.Forever_Friend);

            if(ens2 != null)
            {
                foreach (var t in ens2)
                {
                    // Radius pass: candidates come from the same camp list and pass the same
                    // validity and fighting filters, and bodies already in the list are skipped so
                    // none appears twice.
                    if (!t.FB_IsVaild(Npc)) continue;
                    if (!t.IsFighting && t != this && fightskillsDef.TargetCamp != g_emFightSkillTargetTeam.Enemy)
                    {
                        continue;
                    }
                    if (tolTargets.Contains(t)) continue;

                    // Distance is measured in world units between the centre cell's position and
                    // the candidate's ViewPos. For example, with Radius 3 a body 2.5 units away is
                    // added and one 3.2 units away is not.
                    if (Vector3.Distance(GridMgr.Inst.Grid2Postion(centerkey), t.BindThing.ViewPos) > fightskillsDef.Radius)
                    {
                        continue;
                    }

                    tolTargets.Add(t);
                }
            }
            return tolTargets;
        }

        /// <summary>
        /// Resolves a single target thing and grid key for a skill, for example so the caster can
        /// face or approach it. Self-wide and auto-selected skills return the caster's own key with
        /// no thing.
        /// </summary>
        public Thing GetSkillCastTarget( SkillCastData cast,out int key)
        {
            var skillid = cast.Skill;
            var fightskillsDef = FightMgr.Instance.SkillTemplate.GetDef(skillid);
            key = 0;
            // A skill with no SelectType has no target; key stays 0.
            if (string.IsNullOrEmpty(fightskillsDef.SelectType)) return null;
            var helper = FightDefine.SelectHelpers[fightskillsDef.SelectType];
            switch (helper.Type)
            {
                case g_emFightSkillTargetType.AutoThing:
                case g_emFightSkillTargetType.AllNpc:
                    key = Npc.Key;
                    return null;
                case g_emFightSkillTargetType.Self:
                    key = Npc.Key;
                    return Npc;
                case g_emFightSkillTargetType.Point:
                case g_emFightSkillTargetType.Area:
                    key = cast.Key;
                    return null;
                case g_emFightSkillTargetType.Target:
                    if (Target == null) return null;
                    key = Target.Key;
                    return Target;
                case g_emFightSkillTargetType.Thing:
                    key = cast.Key;
                    return cast.Thing;
            }
            return null;

        }

        /// <summary>
        /// Deducts the skill's Ling cost from the Npc, scaled by the NpcFight_SpellLingCostAddP
        /// property; this requires Npc to be non-null.
        /// </summary>
        public void CostSkillLing(string skillname)
        {
            var def = FightMgr.Instance.SkillTemplate.GetDef(skillname);
            // For example, a LingCost of 20 with an add-percent of 0.5 costs 20 × 1.5 = 30 Ling.
            var cost = def.LingCost * (1 + Npc.GetProperty("NpcFight_SpellLingCostAddP"));
            Npc.AddLing(-cost);
        }

        /// <summary>
        /// Decides whether a skill may start now, checking in this order: no cast in progress,
        /// enough Ling, cooldown elapsed, and a usable target for the skill's selection type.
        /// </summary>
        public bool CheckSkillCast(SkillCastData cast)
        {
            if (Casting != null) return false;
            var skillid = cast.Skill;
            var ok = Skills.TryGetValue(skillid, out var skill);


            // The Ling cost is scaled exactly as in CostSkillLing, so the check here matches the
            // amount later deducted.
            var def = FightMgr.Instance.GetSkillDef(skillid);
            var lingv = def.LingCost;
            if (Npc != null)
            {
                lingv *= (1 + Npc.GetProperty("NpcFight_SpellLingCostAddP"));
            }
            if (lingv > 0 && Npc != null)
            {
                if (Npc.LingV < lingv) return false;
            }
            ItemThing w = null;
            // Normal attacks are paced by weapon speed. With AttackSpeed 2 the gap is 1/2 = 0.5 s,
            // so a last use at 10.0 blocks the attack until TolSecond reaches 10.5. This path
            // reads the equipped weapon from Npc.Equip.
            if (def.NormalAtk > 0)
            {

                w = Npc.Equip.GetWeapon();
                if (World.Instance.TolSecond - skill < 1 / w.AttackSpeed) return false;
            }
            else
            {
                // Other skills use the cooldown computed by FightMgr for this Npc, compared
                // against the last-use time stored in Skills.
                var cd = FightMgr.Instance.GetSkillCD(def, Npc);
                if (World.Instance.TolSecond - skill < cd)
                {
                    return false;
                }
            }



            // Self-wide and auto-selected skills need no target of their own; Point and Area need
            // a positive cast key; Target and Thing need a valid thing.
            var helper = FightDefine.SelectHelpers[def.SelectType];
            switch (helper.Type)
            {

                case g_emFightSkillTargetType.AutoThing:
                case g_emFightSkillTargetType.AllNpc:
                case g_emFightSkillTargetType.Self:
                    return true;

                case g_emFightSkillTargetType.Point:
                case g_emFightSkillTargetType.Area:
                    if (cast.Key <= 0) return false;
                    break;

                case g_emFightSkillTargetType.Target:
                    if (Target == null || !Target.IsValid) return false;
                    break;
                case g_emFightSkillTargetType.Thing:
                    if (cast.Thing == null || !cast.Thing.IsValid) return false;
                    break;
            }

            return true;
        }

        public Thing FindNextTarget()
        {
            // Scans 300 units around the body. Player-owned Npcs pass fighting = true, so they
            // only pick enemies that are already fighting, while other Npcs accept idle enemies
            // too.
            return ScanEnemy(300, Npc.IsPlayerThing);
        }



        /// <summary>
        /// World.TolSecond value used to space out the warning-range scans in Step.
        /// </summary>
        float lastscan = 0;
        /// <summary>
        /// Binds the body to a thing. Only Npc things get Npc set, and ally-hit listeners are
        /// registered only for player-owned, non-puppet Npcs of the Wisdom race.
        /// </summary>
        public void Init(Thing bind,g_emFightBodyType type)
        {
            
            BindThing = bind;
            BodyType = type;
            if (BindThing != null && BindThing.ThingType == g_emThingType.Npc)
            {
                Npc = BindThing as Npc;
                if (Npc is { IsPlayerThing: true , IsPuppet: false } && Npc.Race.RaceType == g_emNpcRaceType.Wisdom)
                {
                    EventMgr.Instance.RegisterEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
                    EventMgr.Instance.RegisterEvent(g_emEvent.WillFightBodyBeHit, OnFightBodyBeHit);
                }
            }

        }

        /// <summary>
        /// Handler for the hit and will-be-hit events, run when some other thing t is hit. It lets
        /// a player's Wisdom Npc join a fight against the attacker when it is idle, able to act,
        /// and its defend mode is not No.
        /// </summary>
        private void OnFightBodyBeHit(Thing t, object[] objs)
        {
            if (Npc == t) return;
            if (Npc == null || t==null || !Npc.CanDoAction || (emDefMode)Npc.DefMode == emDefMode.No)
            {
                return;
            }
            // An Npc that is already fighting, or still running away, ignores hits on others.
            if (Npc.FightBody.IsFighting || RunAway > 0)
            {
                return;
            }
            // Only hits on player-owned Npcs, or on non-Npc things, provoke a response.
            if (t.ThingType == g_emThingType.Npc && !((Npc)t).IsPlayerThing)
            {
                return;
            }

            // The Npc must be able to drop its current job, since FightWith replaces it.
            if (!Npc.JobEngine.CanInterruptJob()) return;


            // The attacker is read from the third event argument, so the event must pass at least
            // three arguments. An attacker from the Npc's own camp is ignored.
            var npc = objs[2] as Npc;
            if ((npc != null && Npc.Camp == npc.Camp) || Npc == npc) return;
            if (npc != null && Npc.CheckEnemyVaild(npc) ) 
            {
                Npc.FightWith(npc);
            }
        }

        public void SetWarningRange(float v)
        {
            WarningRange = v;
        }

        /// <summary>
        /// Sets the target, resets the pre-attack wait, and points every live fabao at the new
        /// target's body. Fabao IDs that no longer resolve are skipped.
        /// </summary>
        public void SetTarget(Thing t)
        {
            
            AttackWait = 0;
            Target = t;
           
            if (t != null && t.FightBody != null && FabaoIDs.Count > 0)
            {
                foreach (var fabaoid in FabaoIDs)
                {
                    var fabao = FightMgr.Instance.FabaoMgr.GetFaBao(fabaoid);
                    if (fabao == null) continue;
                    fabao.SetTarget(t.FightBody);
                }
            }
        }

        /// <summary>
        /// Replaces the normal attack. The new one is added with normal = true, so it never
        /// triggers the help popup that other new skills show.
        /// </summary>
        public void SetNormalAttack(string name)
        {
            if (!string.IsNullOrEmpty(NormalAttack))
            {
                RemoveSkill(NormalAttack);
            }
            AddSkill(name, true);
            NormalAttack = name;
        }
        /// <summary>
        /// Expects Skills to exist already, since only AddSkill creates the dictionary.
        /// </summary>
        public void RemoveSkill(string name)
        {
            Skills.Remove(name);
        }
        /// <summary>
        /// Adds a skill with last-use time 0, so it is ready at once. Adding a skill that is
        /// already present changes nothing and keeps its cooldown.
        /// </summary>
        public void AddSkill(string name,bool normal =false)
        {
            if(Skills == null)
            {
                Skills = new Dictionary<string, float>();
            }
            if (!Skills.ContainsKey(name))
            {
                Skills.Add(name, 0);
                // A non-normal skill gained by a player-owned Npc that is not a visitor shows mini
                // help entry 37.
                if (!normal && Npc is { IsPlayerThing: true , IsVistor:false })
                    UILogicMgr.Instance.ShowMiniHelp(37);

            }
          
        }
        /// <summary>
        /// Registers the body with FightMgr so that scans and target lists can see it, and
        /// re-registers the ally-hit listeners that OnPickUp removed.
        /// </summary>
        public void OnPutDown()
        {
            FightMgr.Instance.AddFightBody(this);
            if (Npc is { IsPlayerThing: true , IsPuppet:false } && Npc.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                EventMgr.Instance.RegisterEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
                EventMgr.Instance.RegisterEvent(g_emEvent.WillFightBodyBeHit, OnFightBodyBeHit);
            }
        }
        /// <summary>
        /// Removes the body from FightMgr and unregisters both listeners. It must be paired with
        /// OnPutDown.
        /// </summary>
        public void OnPickUp()
        {
            FightMgr.Instance.RemoveFightBody(this);
            EventMgr.Instance.RemoveEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
            EventMgr.Instance.RemoveEvent(g_emEvent.WillFightBodyBeHit, OnFightBodyBeHit);
        }

        /// <summary>
        /// 设置阵营
        /// </summary>
        /// <param name="camp"></param>
        /// <param name="just">只改标识</param>
        public void SetCamp(g_emFightCamp camp,bool just = false)
        {
            // Setting the same camp again does nothing. With just = true only the stored camp
            // changes and FightMgr is not told.
            if (camp == Camp) return;
            var old = Camp;
            Camp = camp;
            if (!just)
            {
                FightMgr.Instance.ChangeCamp(this, old);
            }         

        }


        /// <summary>
        /// Per-update combat logic, run with the elapsed seconds dt. The order is: run-away
        /// countdown, dropping an invalid target, warning-range scan or attacker timers, then
        /// flying and fabao handling during a fight.
        /// </summary>
        public void Step(float dt)
        {
            if(Npc != null && Npc.LockStep)
            {
                return;
            }
            // The run-away timer counts down for any body type, before the Npc-only checks below.
            if (RunAway > 0)
            {
                RunAway -= dt;
                if (RunAway < 0)
                {
                    RunAway = 0;
                }
            }
            // Everything after this point needs an Npc that can act.
            if (BodyType != g_emFightBodyType.Npc || !Npc.CanDoAction)
                return;

            if(Target != null)
            {
                // The Npc's KillNpc target is checked with checkmod false, so a non-corpse in an
                // abnormal health state stays targetable, while other targets must also pass the
                // attack-mode rules.
                if(Target.IsDeath || !Target.IsValid || !Target.AtG || !Target.FightBody.FB_IsVaild(Npc , Target.ID != Npc.KillNpc))
                {
                    Target = null;
                }
            }

            // Guards and other watchful Npcs enter this branch. Attackers whose AttackTime is
            // still running fall through to the attacker timers instead.
            if ( WarningRange>0 && !Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOFIGHT) && !Npc.IsSleeping && Npc.CanDoAction && AttackTime <=0)
            {
                //警戒 距离范围
                if (!IsFighting && !Npc.InDark && World.Instance.DayCount > 0)
                {
                    // The next scan waits for TolSecond to pass lastscan + 1. Because lastscan is
                    // set 0.5–1 s into the future, scans happen every 1.5–2 s; a scan at 100 with
                    // a roll of 0.7 allows the next one after 101.7.
                    if (World.Instance.TolSecond - lastscan >1 )
                    {
                        var tg = ScanEnemy(WarningRange, false);
                        if (tg != null)
                        {
                            // The start key is recorded before FightWith, so the leash below
                            // measures from where the enemy was spotted.
                            FightStartKey = Npc.Key;
                            Npc.FightWith(tg);

                        }
                        lastscan = World.Instance.TolSecond + World.RandomRange(0.5f, 1f);
                    }
                }
                else if(Target != null)
                {
                    // Leash check: the target is dropped once the squared grid distance from the
                    // start reaches 4·WarningRange², that is, twice the range. With WarningRange
                    // 10 that happens at 400, or 20 cells.
                    var dis = GridMgr.Inst.sqrDistance(FightStartKey, Npc.Key);
                    if (dis >= WarningRange * WarningRange*4)
                    {
                        Target = null;
                    }
                }

            }
            else if(IsAttacker)
            {
                // A non-fighting attacker with time left waits AttackWait out and then calls
                // FightWith(null). A fighting attacker spends AttackTime and is interrupted when
                // it runs out.
                if (!IsFighting)
                {
                    if(AttackTime > 0)
                    {
                        AttackWait -= dt;
                        if(AttackWait<=0)
                        {
                            Npc.FightWith(null);
                        }
                    }
                }
                else
                {
                    AttackTime -= dt;
                    if (AttackTime <= 0)
                    {
                        InterruptFight();
                    }
                }
            }

            // A fabao is created only when none is registered, so after CastFabao the next one
            // appears only once RemoveFabaoID has emptied the list.
            if (IsFighting && Npc.CanDoMagic()) 
            {
                if(FabaoIDs.Count == 0)
                {
                    CastFabao();
                }

                if(Target!=null)
                {
                    var dis = Vector2.Distance(Npc.Pos, Target.Pos);
                    // Takes off, outside rooms only, when the target flies or can use magic, or is
                    // at least 5 units away.
                    if (!Npc.IsFlying   && Npc.CanFly && (Target == null || (Target.ThingType == g_emThingType.Npc && (((Npc)Target).IsFlying || ((Npc)Target).CanDoMagic())) || dis>= 5))
                    {
                        if(Npc.AtRoom == null)
                        {
                            Npc.EnterFlying();
                        }
                    }
                    else if (Npc.IsFlying && Target !=null)
                    {
                        // Lands when closer than 3.75 units to a target that is not an Npc, or to
                        // an Npc that is neither a Disciple nor flying.
                        if (Target.ThingType != g_emThingType.Npc || ((Target.ThingType == g_emThingType.Npc && ((Npc)Target).Rank!=g_emNpcRank.Disciple && !((Npc)Target).IsFlying )))
                        {
                            if (dis < 3.75f)
                            {
                                Npc.LeaveFlying();
                            }
                        }
                    }
                }

            }
        }

        public void Destroy()
        {
        }


        /// <summary>
        /// Enemy scan used for zombie Npcs. It finds Npc colliders on physics layer 10 within r and
        /// returns the nearest reachable living, healthy, non-zombie Npc in the same room.
        /// </summary>
        private Npc ScanEnmeyNpcZombie(float r)
        {
            Npc foenpc = null;
            Collider2D[] cs = Physics2D.OverlapCircleAll(BindThing.Pos, r, 1<<10);
            if (cs != null)
            {
                float mindis = float.MaxValue;
                foreach (var c in cs)
                {
                    var view = c.GetComponentInParent<NpcView>();
                    var npc = view.npc;
                    // Each collider is expected to have an NpcView parent.
                    if (npc == null || npc.IsDeath || !npc.IsValid || npc.IsZombie || npc.HealthState != g_emNpcHealthState.Normal) continue;
                    if (npc.AtRoom != Npc.AtRoom) continue;
                    // A grounded scanner ignores flying Npcs, and Npcs flagged FLAG_FIGHTHIDE are
                    // never picked.
                    if (!Npc.IsFlying && npc.IsFlying)continue;
                    if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE)) continue;
                    var sqrdis = GridMgr.Inst.sqrDistance(npc.Key, BindThing.Key);
                    if (sqrdis > r * r)
                    {
                        continue;
                    }
                    // Only a candidate nearer than the best so far pays for a path check, and it
                    // must have a path (a result above 0) to be chosen.
                    if (sqrdis< mindis && BindThing.map.CheckPath(BindThing.Key, npc.Key, g_emPathEndMode.TouchOnly, false, false) > 0)
                    {
                        mindis = sqrdis;
                        foenpc = npc;
                    }
                }
                return foenpc;
            }
            return null;
        }



        /// <summary>
        /// Finds the best enemy within r for a non-zombie body. The lowest score wins, where the
        /// score is the squared grid distance, plus 100 for buildings, minus the candidate's
        /// LingV/100. Only candidates with a path are chosen.
        /// </summary>
        private Thing ScanEnemy(float r,bool fighting = true)
        {
            if (Npc != null && Npc.IsZombie) 
            {

                return ScanEnmeyNpcZombie(r);
            }
            // Player and Friend camps hunt in the Forever_Enemy list, and every other camp hunts
            // in Forever_Friend.
            var fightbody = FightMgr.Instance.GetFightBodys(Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend ? g_emFightCamp.Forever_Enemy : g_emFightCamp.Forever_Friend);
            if (fightbody == null) return null;
            Thing foe = null;
            float mindis = float.MaxValue;
            foreach(var fb in fightbody)
            {
                if (fb.BindThing.IsDeath || !fb.BindThing.IsValid || !fb.FB_IsVaild(Npc)) continue;
                if (fb.BindThing.AtRoom != Npc.AtRoom) continue;

                // With fighting = true only bodies already in a fight are considered.
                if (fighting && !fb.IsFighting) continue;
                float juli = 0;
                // Buildings must be Complete and get a penalty of 100, so a reachable Npc at the
                // same distance is preferred. Zombies skip buildings.
                if (fb.BodyType == g_emFightBodyType.Building)
                {
                    if (Npc.IsZombie) continue;
                    var bd = fb.BindThing as BuildingThing;
                    if ( bd.BuildingState< g_emBuildingState.Complete)
                    {
                        continue;
                    }
                    juli = 100;
                }
                else if (fb.BodyType == g_emFightBodyType.Npc)
                {
                    var npc = fb.BindThing as Npc;
                    if ( !npc.CanDoAction || (!Npc.IsFlying && npc.IsFlying)|| npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE) || !Npc.CheckEnemyVaild(npc)) continue;
                    // Normal-race Npcs are candidates only while they are attackers.
                    if (npc.Race.RaceType == g_emNpcRaceType.Normal &&  !npc.FightBody.IsAttacker ) continue;
                }
               

                var _sqrdis = GridMgr.Inst.sqrDistance(fb.BindThing.Key, BindThing.Key);
                if (_sqrdis > r * r)
                {
                    continue;
                }
                // For example, an Npc at squared distance 25 with LingV 1000 scores 25 + (int)(0 −
                // 10) = 15, and so beats another at squared distance 20 with LingV 0.
                _sqrdis += (int)(juli - fb.BindThing.LingV/100);
                if (_sqrdis < mindis && BindThing.map.CheckPath(BindThing.Key, fb.BindThing.Key, g_emPathEndMode.TouchOnly, false, false) > 0)
                {
                    mindis = _sqrdis;
                    foe = fb.BindThing;
                }
            }
            return foe;
        }

        /// <summary>
        /// Starts a fight. The flag is set only once, while CantStop is updated on every call.
        /// Outside rooms the Npc takes off, and the start key becomes the leash origin for Step.
        /// </summary>
        public void FightBegin(bool cantstop = false)
        {
            CantStop = cantstop;
            if (IsFighting) return;
            if (Npc.AtRoom == null)
            {
                Npc.EnterFlying();
            }
            IsFighting = true;
            FightStartKey = BindThing.Key;
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, Npc);
            if (Npc.CanDoMagic())
            {
                Npc.view.ShieldHit();
            }
        }

        /// <summary>
        /// Ends a fight. CantStop is always cleared, and the rest runs only while fighting: fabao
        /// recalled, Npc landed, and target and queued or current casts cleared.
        /// </summary>
        public void FightEnd()
        {
            CantStop = false;
            if (!IsFighting)
            {
                return;
            }
            IsFighting = false;
            RecallFaBao();
            Npc?.LeaveFlying();
            Target = null;
            WaitCast = null;
            Casting = null;
            AutoNext = false;
            // A negative AttackTime is left as it is; only positive remaining time is cleared.
            if (AttackTime > 0)
            {
                AttackTime = 0;
            }
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, Npc);
            if (Npc.CanDoMagic())
            {
                Npc.view.CloseShield();
            }
        }
        /// <summary>
        /// 中断战斗
        /// </summary>
        public void InterruptFight()
        {
            // When the current job is JobFight, the interruption goes through the job engine with
            // the reason InterruptFight. Otherwise the Npc lands and FightEnd runs directly.
            if (Npc.JobEngine.CurJob != null &&  Npc.JobEngine.CurJob.jobdef == JobMgr.Instance.GetDef("JobFight"))
            {
                Npc.JobEngine.InterruptJob("InterruptFight",true);

            }
            else
            {
                Npc.LeaveFlying();
                FightEnd();
            }
        }

        public void RemoveFabaoID(int id)
        {
            FabaoIDs.Remove(id);
        }
        /// <summary>
        /// Recalls each live fabao, passing kill on. IDs stay in FabaoIDs until RemoveFabaoID
        /// removes them.
        /// </summary>
        public void RecallFaBao(bool kill= false)
        {
            foreach(var fid in FabaoIDs)
            {
                var fb = FightMgr.Instance.FabaoMgr.GetFaBao(fid);
                if (fb == null) continue;
                fb.Recall(kill);
            }
        }

        /// <summary>
        /// Launches one fabao from the Npc's AtkFabao equipment after recalling the existing ones
        /// with kill = true. Nothing is launched when that item is missing or has LingV 0.
        /// </summary>
        public void CastFabao()
        {
            if(Npc == null || !Npc.CanDoMagic())
            {
                return;
            }
            RecallFaBao(true);
            var weapon = Npc.Equip.GetEquip(g_emEquipType.AtkFabao);
            if (weapon == null || weapon.LingV==0)
            {
                return;
            }
            for (var i = 0; i < 1; i++)
            {
                var fb = FightMgr.Instance.FabaoMgr.CreateFaBao(weapon, Npc);
                if(Target != null && Target.FightBody!= null)
                {
                    fb.SetTarget(Target.FightBody);
                }
                FabaoIDs.Add(fb.ID);
            }

        }

        /// <summary>
        /// Launches a fabao from an arbitrary item, owned by BindThing and using the given mode,
        /// with none of the magic or equipment checks of CastFabao.
        /// </summary>
        public FabaoBase CastFaboFromBag(ItemThing item,g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            var fb = FightMgr.Instance.FabaoMgr.CreateFaBao(item, BindThing, 0, mode);
            FabaoIDs.Add(fb.ID);
            return fb;
        }

        /// <summary>
        /// Prefers the AtkFabao equipment and falls back to the normal Weapon slot.
        /// </summary>
        public ItemThing GetWeapon()
        {
            var fabao = Npc.GetEquip(g_emEquipType.AtkFabao);
            if (fabao != null)
            {
                return fabao;
            }
            return Npc.GetEquip(g_emEquipType.Weapon);
        }

        /// <summary>
        /// Queues a skill as WaitCast and always returns true; validation is left to
        /// CheckSkillCast.
        /// </summary>
        public bool CastSkill( string name , Thing who = null, int key = 0)
        {
            

            WaitCast = new SkillCastData() { Skill = name, Thing = who , TargetKey = key };
            var def = FightMgr.Instance.SkillTemplate.GetDef(name);
            // A skill that cannot be interrupted cancels a current cast that can be, so the queued
            // one can take over.
            if (def.CanInterrupt <= 0)
            {
                if (Casting != null)
                {

                    var info =FightMgr.Instance.SkillTemplate.GetDef(Casting.Skill);
                    if (info.CanInterrupt > 0)
                    {
                        Casting = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Stamps the current time as the skill's last use, which restarts its cooldown. A missing
        /// name is added.
        /// </summary>
        public void RecoverCD(string name)
        {
            Skills[name] = World.Instance.TolSecond;
        }

        /// <summary>
        /// Reacts to damage from `from`. Non-player Npcs strike back or flee depending on their
        /// target, Npcs still running away keep fleeing, and player Npcs fight back when armed or
        /// able. The attacker is recorded in every case, puppets included.
        /// </summary>
        public void OnBeReduceDamage(Npc from)
        {

            if (BodyType != g_emFightBodyType.Npc) return;
            if (!Npc.IsPuppet)
            {
                // Non-player Npcs that are not running away: an attacker's fight is extended to at
                // least 30 seconds.
                if (!Npc.IsPlayerThing && RunAway <= 0)
                {
                    if (IsAttacker)
                    {
                        AttackTime = Mathf.Max(30, AttackTime);
                    }
                    // Retaliation is considered only when the Npc has no target, targets a
                    // non-Npc, or targets an Npc that is running away.
                    if (Target == null  || Target.ThingType != g_emThingType.Npc || (Target.ThingType == g_emThingType.Npc && ( Target.FightBody.RunAway>0 ||  ((Npc)Target).HasSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY))))
                    {
                        if (from != null)
                        {
                            // Strikes back at an Npc attacker that is reachable by flight state,
                            // with a chance given by the race's StrikeBack rate; otherwise an Npc
                            // with no target flees unless flagged FLAG_NOTRUNAWAY.
                            if (from.ThingType == g_emThingType.Npc && (from.IsFlying == Npc.IsFlying || (from.IsFlying && Npc.CanFly)) && World.RandomRate(Npc.Race.StrikeBack))
                            {
                                Npc.FightWith(from);
                            }
                            else if(Target == null)
                            {
                                if (!Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY))
                                    Npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null, true));

                            }
                        }
                    }
                }
                else if (RunAway>0 && !Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY))
                {
                    // Reached by any Npc still running away, and by player Npcs whose RunAway is
                    // positive.
                    Npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null, true));
                }
                else
                {
                    if (from != null)
                    {
                        // The && clauses bind before ||, so a player Npc fights back when it is an
                        // idle, magic-capable Disciple, or when it holds a real weapon; the
                        // FLAG_RUNAWAY check applies to both cases.
                        if (!Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY) && (!IsFighting && Npc.Rank == g_emNpcRank.Disciple && Npc.CanDoMagic() || Npc.Equip.GetEquipReal(g_emEquipType.Weapon) != null))
                        {
                            Npc.FightWith(from);
                        }
                        else if (Npc.HealthState == g_emNpcHealthState.Normal && !Npc.FightBody.IsFighting)
                        {
                            // Otherwise a healthy idle Npc starts a run-away job, unless it is
                            // already running one.
                            if (Npc.JobEngine.CurJob == null || Npc.JobEngine.CurJob.jobdef.Name != "JobRunAway")
                            {
                                if (!Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY))  
                                Npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null ,true));
                            }
                        
                        }
                    }
                }
            }
            SetLastHit(from);
        }


        /// <summary>
        /// Records only Npc attackers; a null attacker leaves LastHit unchanged.
        /// </summary>
        public void SetLastHit(Npc from)
        {
            if (from == null || from.ThingType != g_emThingType.Npc) return;
            LastHit = from.ID;
        }

        /// <summary>
        /// Applies a fabao hit to this body and returns whether it counted as a hit.
        /// </summary>
        public bool FB_BeHit(FabaoBase fabao)
        {
            AttackWait = 0;
            // Non-Npc things get hit effect 10001 shown at their view position.
            if (BindThing.ThingType != g_emThingType.Npc )
            {
                var effect = EffectPool.Instance.GetEffect(10001, BindThing.ViewPos, 2);

            }

            // An Npc in any health state other than Normal or Demon is killed outright, and the
            // hit counts.
            if (Npc != null && Npc.HealthState != g_emNpcHealthState.Normal && Npc.HealthState != g_emNpcHealthState.Demon && !Npc.IsDeath)
            {
                Npc.PropertyMgr.BodyData.Kill();
                return true;
            }

            var mmage = fabao.GetPower();
            // ReduceDamage runs for every bound thing, but the follow-up branch also requires an
            // Npc, so a non-Npc body always returns false here.
            if (BindThing.ReduceDamage(mmage, fabao.OwnerNpc, g_emElementKind.None, g_emDamageSource.Attack) && Npc != null)
            {
                if (Npc != null)
                {
                    // Non-Disciple Npcs take 5 fabao damage rolls instead of 1, plus one element
                    // roll matching the fabao's element.
                    var cc = 1;
                    if (!Npc.IsDisciple)
                    {
                        cc = 5;
                    }
                    for (var ci = 0; ci < cc; ci++)
                        GameDefine.RandomDamage(Npc, FightMgr.Instance.GetFightDamages_Fabao(), 1, string.Format("{0}的{1}", fabao.Owner.GetName(), fabao.FromItem.GetName()));
                    GameDefine.RandomDamage(Npc, FightMgr.Instance.GetFightDamages_Element(fabao.FromItem.ElementKind), 1, string.Format("{0}的{1}", fabao.Owner.GetName(), fabao.FromItem.GetName()));
                    // The physical labels of the fabao's item add one extra damage roll, taken at
                    // random from the labels that define at least one damage.
                    if (fabao.FromItem != null && fabao.FromItem.Fabao != null && fabao.FromItem.Fabao.OitemDef != null 
                        && fabao.FromItem.Fabao.OitemDef.Item != null && fabao.FromItem.Fabao.OitemDef.Item.PhysicalLables != null)
                    {
                        dlabes.Clear();
                        var list = fabao.FromItem.Fabao.OitemDef.Item.PhysicalLables;
                        if(list.Count > 0)
                        {
                            foreach (var lab in list)
                            {
                                var pll = ThingMgr.Instance.GetPhysicalLable(lab);
                                if (pll == null) continue;
                                if (pll.Damages == null) continue;
                                if (pll.Damages.Count <= 0) continue;
                                dlabes.Add(pll);
                            }
                        }
                        if (dlabes.Count > 0)
                        {
                            var  info = dlabes[World.RandomRange(0, dlabes.Count)];
                            GameDefine.RandomDamage(Npc, info.Damages, 1, string.Format("{0}的{1}", fabao.Owner.GetName(), fabao.FromItem.GetName()));
                            dlabes.Clear();
                        }
                    }

                    SetLastHit(fabao.OwnerNpc);
                    

                }

                return true;
            }
            else
            {
                if (Npc != null)
                {
                    KLog.Dbg("Hit Miss");
                }
                return false;
            }

        }

        /// <summary>
        /// Scratch list reused by FB_BeHit and cleared before and after use.
        /// </summary>
        List<PhysicalLableDef> dlabes = new List<PhysicalLableDef>();
    }


    /// <summary>
    /// Serializable skill request: the skill name plus either a target thing stored by ID or a raw
    /// grid key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SkillCastData
    {
        [JsonProperty]
        public string Skill;
        [JsonProperty]
        public int TargetKey;
        [JsonProperty]
        public int ThingID;
        private Thing _Thing;
        public Thing Thing {

            // Looks the thing up by ThingID only when nothing is cached.
            get {
                if (_Thing == null && ThingID > 0)
                {
                    _Thing = ThingMgr.Instance.FindThingByID(ThingID);
                }
                return _Thing;
            }
            // A null value clears both the cache and the ID; a non-null value records its ID.
            set
            {
                if (value == null)
                {
                    _Thing = null; ThingID = 0;
                }
                else
                {
                    ThingID = value.ID;
                }
            }
        }

        /// <summary>
        /// The target thing's current key takes priority, so a moving target is tracked; otherwise
        /// the stored TargetKey is used.
        /// </summary>
        public int Key
        {
            get {
                if (Thing != null)
                {
                    return Thing.Key;
                }
                return TargetKey;
            }
        }
        /// <summary>
        /// The thing's view position if one is set, otherwise the world position of TargetKey's
        /// cell.
        /// </summary>
        public Vector3 Pos
        {
            get
            {
                if (Thing != null)
                {
                    return Thing.ViewPos;
                }
                return GridMgr.Inst.Grid2Postion(TargetKey);
            }
        }

    }


}
