/*
 * Runs an NPC's attempt to break through its current practice bottleneck, and the type of that
 * bottleneck picks the behaviour. A Chance bottleneck is a timed wait. A Gold bottleneck drains
 * the NPC's ling into accumulated gold. Thunder and God bottlenecks first charge a tribulation
 * cloud and then fight it, with queued skills cast through NeckSkill. OnEnterToil sets up flags,
 * effects and the cloud. OnStepToil advances the chosen mode and sets m_bDid. OnLeaveToil undoes
 * every flag and reads m_bDid to decide between applying the breakthrough and calling
 * BrokenNeckFailed. Only the JsonProperty fields survive a save, so OnAfterLoad rebinds the effect
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilBrokenNeck : ToilBase
    {
        /// <summary>
        /// Gold built up while a Gold bottleneck drains ling; OnLeaveToil passes the total to
        /// MakeGold.
        /// </summary>
        [JsonProperty]
        public float gold;

        /// <summary>
        /// Seconds left before the tribulation cloud strikes. Once it reaches zero, the Thunder/God
        /// branch of OnStepToil moves from waiting to fighting.
        /// </summary>
        [JsonProperty]
        public float waitcloud;

        [JsonProperty]
        public float waitcloudMax;

        [JsonProperty]
        public float castting;

        public override string ToilAnimation { get { return "dazuo"; } }

        public ToilBrokenNeck()
        {
        }

        private GameObject effectobj;

        /// <summary>
        /// Bottleneck types other than Thunder and God start BeginBroken at once. For Thunder and
        /// God it starts only when waitcloud runs out in OnStepToil, or again after load if that
        /// has already happened.
        /// </summary>
        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.PropertyMgr.ClearFightModifier();
            npc.PropertyMgr.Practice.BrokenNeckCost();
            var neck = npc.PropertyMgr.Practice.CurNeck;
            if (neck.Kind != g_emGongBottleNeckType.Thunder && neck.Kind != g_emGongBottleNeckType.God)
            {
                npc.PropertyMgr.Practice.BeginBroken();
            }

            if (npc.PropertyMgr.Practice.CurNeck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
            {
                if (World.Instance.GameMode == g_emGameMode.HardCore)
                {
                    MainManager.Instance.NeedSave();
                }

                var fabao = FightMgr.Instance.FabaoMgr.GetFaBao(npc.PropertyMgr.Practice.JieCloudID);

                // Starts at 1, adds the element power of each node the DoAroundKey callback visits
                // around the NPC (radius argument 5), then divides by the visit count. Example:
                // two visits, each with power 0.5, give (1 + 1) / 2 = 1.
                float elementfactor = 1;
                var element = fabao.FromItem.ElementKind;
                if (element != g_emElementKind.None)
                {
                    int c = 0;
                    GridMgr.Inst.DoAroundKey(npc.Key, 5, (i, node) =>
                    {
                        c++;
                        elementfactor += npc.map.GetElementPower(node, element);
                        return true;
                    });
                    elementfactor /= c;
                }

                float penalvaluefactor = 0;
                var penalty = npc.PropertyMgr.Practice.GetPenalty();

                // Penalty is clamped below at -30 and then scaled in bands: 0.01 per point up to
                // 10, 0.03 per point for 10–50, 0.003 for 50–500, and 0.0003 above 500. Example:
                // 60 gives 0.1 + 1.2 + 0.03 = 1.33. A negative penalty such as -30 gives -0.3,
                // which lowers harm to 70%.
                penalty = Mathf.Max(-30, penalty);

                penalvaluefactor = 0.01f * Mathf.Min(10, penalty);
                if (penalty > 10)
                    penalvaluefactor += 0.03f * Mathf.Min(40, penalty - 10);
                if (penalty > 50)
                    penalvaluefactor += 0.003f * Mathf.Min(450, penalty - 50);
                if (penalty > 500)
                    penalvaluefactor += 0.0003f * (penalty - 500);

                // Harm is ThunderValue × (1.2 − 0.04·Luck) × (1 + 0.125·elementfactor) × (1 +
                // penalty factor) × (1 + the driver's ThunderAddion). Example: Luck 5,
                // elementfactor 1, no penalty and no addition give ThunderValue × 1.0 × 1.125.
                float harm = npc.PropertyMgr.Practice.CurNeck.ThunderValue * (1.2f - npc.PropertyMgr.Luck * 0.04f) * (1 + 0.125f * elementfactor) * (1 + penalvaluefactor);
                harm *= (1 + GameEventMgr.Instance.GetCurDriver().ThunderAddion);

                if (neck.Kind == g_emGongBottleNeckType.God)
                {
                    // For God bottlenecks each earlier GodCount multiplies harm by 1.3, so a count
                    // of 2 gives 1.69×.
                    harm *= Mathf.Pow(1.3f, npc.PropertyMgr.Practice.GodCount);
                }

                // The cloud is charged with harm as ling, and CloudDamage keeps that starting
                // amount so OnStepToil can show progress as the cloud's Ling falls.
                fabao.AddLing(harm);                
                fabao.CloudDamage = harm;
                // Wait time falls as CloudP rises and never goes below 1 second. Example: CloudP
                // 0.8 gives 10 seconds, and any CloudP of 0.98 or more gives 1.
                waitcloud = Mathf.Max(1, 50 * (1 - fabao.CloudP));
                waitcloudMax = waitcloud;
            }
            if (npc.PropertyMgr.Practice.CurNeck.Kind == g_emGongBottleNeckType.Chance)
            {
                // A Chance bottleneck empties the NPC's ling completely on entry.
                npc.AddLing(-npc.LingV);
            }
            if (npc.PropertyMgr.Practice.CurNeck.Kind == g_emGongBottleNeckType.Gold)
            {
                // FLAG_NOLING and the flags below are added by count; OnLeaveToil subtracts the
                // same amounts, so entry and exit must stay paired.
                npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOLING, 1);
                effectobj = EffectPool.Instance.BindEffect(90013, npc, "RotHandle");
            }
            else
            {
                effectobj = EffectPool.Instance.BindEffect(90015, npc, "RotHandle");
            }
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);

            npc.IsBrokenNeck = true;
        }

        /// <summary>
        /// effectobj is not serialized, so a running toil rebinds its effect here. A Thunder/God
        /// toil whose wait had already ended calls BeginBroken again.
        /// </summary>
        protected override void OnAfterLoad(SL_Toil data)
        {

            var neck = npc.PropertyMgr.Practice.CurNeck;
            if (State == g_emJobToilState.Runing)
            {
                if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
                {
                    if (waitcloud <= 0)
                    {
                        npc.PropertyMgr.Practice.BeginBroken();
                    }
                }
                if (npc.PropertyMgr.Practice.CurNeck.Kind == g_emGongBottleNeckType.Gold)
                {
                    effectobj = EffectPool.Instance.BindEffect(90013, npc, "RotHandle");
                }
                else
                {
                    effectobj = EffectPool.Instance.BindEffect(90015, npc, "RotHandle");
                }
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // If the NPC can no longer act, the toil ends as a failure. OnLeaveToil then calls
            // BrokenNeckFailed, except for Gold, which it forces to success.
            if (!npc.CanDoAction)
            {
                unit.IsFinished = true;
                m_bDid = false;
                return;
            }
            var neck = npc.PropertyMgr.Practice.CurNeck;
            if (neck.Kind == g_emGongBottleNeckType.Chance)
            {
                // The Chance bottleneck succeeds once the unit's elapsed time reaches the
                // bottleneck's CostTime.
                SetProgress(unit.keeptime / neck.CostTime);
                if (unit.keeptime >= neck.CostTime)
                {
                    unit.IsFinished = true;
                    m_bDid = true;
                }
            }
            else if (neck.Kind == g_emGongBottleNeckType.Gold)
            {
                var practice = npc.PropertyMgr.Practice;
                var abspeed = npc.GetProperty("LingAbsorbSpeed");
                var luck = npc.PropertyMgr.Luck;
                float need = practice.BaseAbsorbEffectGold();
                // Each second removes BaseAbsorbEffectGold ling and adds GoldEffectSpeed gold.
                // Progress is the fraction of MaxLing already drained, and the toil succeeds when
                // ling reaches zero.
                npc.AddLing(-(need * dt));

                gold += practice.GoldEffectSpeed(npc.Key) * dt;
                SetProgress(1 - npc.LingV / npc.MaxLing);

                if (npc.LingV <= 0)
                {
                    unit.IsFinished = true;
                    m_bDid = true;
                }
            }
            else if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
            {
                if (waitcloud > 0)
                {
                    waitcloud -= dt;
                    var fabao = FightMgr.Instance.FabaoMgr.GetFaBao(npc.PropertyMgr.Practice.JieCloudID);
                    // Progress is measured against a fixed 50 rather than waitcloudMax. With
                    // CloudP 0.8 the bar therefore starts at 0.8 and fills to 1 during the
                    // 10-second wait.
                    fabao.SetJieCloudProgress(1 - waitcloud / 50);

                    if (waitcloud <= 0)
                    {
                        // When the wait ends, the NPC is marked as thundering, the Overcast
                        // weather starts (OnLeaveToil stops it on success), and the NPC's
                        // FightBody casts its fabao.
                        npc.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING, 1);
                        npc.world.Weather.BeginWeather("Overcast", false);
                        npc.FightBody.CastFabao();
                        npc.PropertyMgr.Practice.BeginBroken();
                    }
                }
                else
                {
                    var fabao = FightMgr.Instance.FabaoMgr.GetFaBao(npc.PropertyMgr.Practice.JieCloudID);
                    // The fight phase succeeds once the cloud fabao is gone or no longer valid.
                    if (fabao == null || !fabao.IsVaild)
                    {
                        unit.IsFinished = true;
                        m_bDid = true;
                    }
                    else
                    {
                        if (fabao.CloudDamage < 0)
                        {
                            // A negative CloudDamage is replaced with 100 so the progress ratio
                            // below keeps a positive denominator.
                            fabao.CloudDamage = 100;
                        }
                        SetProgress(1 - fabao.Ling / fabao.CloudDamage);
                    }
                }

                NeckSkill(dt);
            }
            else
            {
                unit.IsFinished = true;
                m_bDid = false;
            }
        }

        /// <summary>
        /// Animations picked at random when a bottleneck skill starts casting.
        /// </summary>
        private static string[] zzanis = { "zzsf02", "zzsf03" };

        /// <summary>
        /// Two-stage casting during the cloud fight. A pending WaitCast becomes Casting: its cast
        /// time is loaded into castting, its ling is paid up front and a random zzanis animation
        /// plays. When castting runs out, the skill fires at the cloud (JieCloudID) for
        /// Enemy-targeted skills and at target 0 otherwise, then the idle animation returns.
        /// </summary>
        private void NeckSkill(float dt)
        {
            if (npc.FightBody.Casting != null)
            {
                castting -= dt;
                if (castting <= 0)
                {
                    var def = FightMgr.Instance.GetSkillDef(npc.FightBody.Casting.Skill);
                    ToilSkillCast.Cast(npc, def.TargetCamp == g_emFightSkillTargetTeam.Enemy ? npc.PropertyMgr.Practice.JieCloudID : 0);
                    npc.FightBody.Casting = null;
                    npc.PlayAnimation(ToilAnimation);
                }
            }
            else if (npc.FightBody.WaitCast != null)
            {
                npc.FightBody.Casting = npc.FightBody.WaitCast;

                var def = FightMgr.Instance.GetSkillDef(npc.FightBody.Casting.Skill);
                castting = FightMgr.Instance.GetSkillCastTime(def.Name, npc);

                npc.FightBody.WaitCast = null;
                npc.PlayAnimation(zzanis[World.RandomRange(0, 2)]);
                npc.FightBody.CostSkillLing(npc.FightBody.Casting.Skill);

            }
        }
        /// <summary>
        /// Cleanup runs on every exit path, so each flag added in OnEnterToil, and FLAG_THUNDERING
        /// set in OnStepToil, is removed here along with any pending cast and the fabao.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING, 1);
            npc.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
            npc.FightBody.WaitCast = null;
            npc.FightBody.Casting = null;
            npc.FightBody.RecallFaBao(false);
            npc.IsBrokenNeck = false;

            if (npc.PropertyMgr.Practice.CurNeck.Kind == g_emGongBottleNeckType.Gold)
            {
                npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOLING, 1);
                EffectPool.Instance.BindEffect(90014, npc, "RotHandle", 5);
                // Gold always counts as success at exit, whatever OnStepToil set, so the gold
                // gathered so far is always applied.
                m_bDid = true;
            }
            else
            {
                if (m_bDid)
                {
                    EffectPool.Instance.BindEffect(90016, npc, "RotHandle", 5);
                }
                else
                {
                    EffectPool.Instance.BindEffect(90017, npc, "RotHandle", 5);
                }
            }

            if (npc.PropertyMgr.Practice.CurNeck.Kind == g_emGongBottleNeckType.Chance)
            {
                if (World.Instance.GameMode == g_emGameMode.HardCore)
                {
                    MainManager.Instance.NeedSave();
                }
            }
            if (World.Instance.NewBee)
            {
                TeachMgr.Instance.FinishTask(14);
            }

            if (m_bDid)
            {
                var neck = npc.PropertyMgr.Practice.CurNeck;
                if (neck.Kind == g_emGongBottleNeckType.Gold)
                {
                    npc.PropertyMgr.Practice.MakeGold(gold);
                    if (npc.IsPlayerThing && !npc.IsVistor)
                    {
                        GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.GoldDan, npc.PropertyMgr.Practice.GoldLevel, npc.PropertyMgr.Practice.Gong.Name);
                        UILogicMgr.Instance.ShowMiniHelp(33);
                        GameWatch.Instance.BuryingPoint(BuryingPointType.Gold, new Dictionary<string, object>() { { "Name", npc.PropertyMgr.Practice.Gong.Name }, { "Level", npc.PropertyMgr.Practice.GoldLevel } });
                    }
                }
                else
                {
                    // For every successful non-Gold bottleneck, the breakthrough itself is applied
                    // through TryBrokenNeck.
                    npc.PropertyMgr.Practice.TryBrokenNeck(1);
                }

                if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
                {
                    if (neck.Kind == g_emGongBottleNeckType.God)
                    {
                        GameWatch.Instance.Achievement.UnLockAchievement(2004);
                    }
                    npc.world.Weather.StopWeather("Overcast");
                }
                // Achievement 2007 unlocks on any success where TouchNeck is false.
                if (!npc.PropertyMgr.Practice.TouchNeck)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2007);
                }
            }
            else
            {
                npc.PropertyMgr.Practice.BrokenNeckFailed();
            }
            // The loop effect bound on entry or load is returned to the pool; the exit effects
            // above were bound with a lifetime argument of 5.
            if (effectobj != null)
            {
                ResourceLoader.Inst.Recycle(effectobj);
                effectobj = null;
            }
        }

        protected override void OnNpcStoryTrigger()
        {
            var neck = npc.PropertyMgr.Practice.CurNeck;
            if (neck.Kind == g_emGongBottleNeckType.Gold)
            {
                NpcMgr.Instance.TriggerNpcStory("Golding", npc);
            }
            else if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
            {
                NpcMgr.Instance.TriggerNpcStory("Thundering", npc);
            }
            else
            {
                NpcMgr.Instance.TriggerNpcStory("Brokening", npc);
            }
        }

        public override string GetToilKey()
        {
            return "brokenneck";
        }

        /// <summary>
        /// Returns one fixed string for Gold bottlenecks and another for all other kinds.
        /// </summary>
        public override string GetDesc()
        {
            var neck = npc.PropertyMgr.Practice.CurNeck;
            if (neck.Kind == g_emGongBottleNeckType.Gold)
            {
                return "结丹";
            }
            return string.Format("突破瓶颈");
        }
    }
}
