/*
 * Runs one magic cast whose behaviour depends on the mode number in Job.CMD.def.Param. OnEnterToil
 * looks up the MagicDef named by Job.CMD.WorkParam3 and applies the setup for that mode. It then
 * takes the casting costs, or finishes the unit with nothing paid if the npc cannot afford them.
 * OnStepToil advances the chosen mode every frame and finishes the unit when that mode reports it
 * is done, or, for modes that leave modify true, when the npc's Ling is full. OnLeaveToil reverses
 * the entry-time flags, modifiers and target links, and consumes the target item for modes 7 and
 * 10. Of this class's own fields only targetid and param are serialized; target and magic are
 * rebuilt in OnAfterLoad.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilAbsorbLing : ToilBase
    {
        /// <summary>
        /// ID of the target thing, saved in place of the Thing reference; 0 means there is no
        /// target, and the lookup after load is skipped.
        /// </summary>
        [JsonProperty]
        int targetid = 0;
        /// <summary>
        /// Working value for each mode: in modes 3 and 4 it is the Ling moved per second, set at
        /// entry; in mode 6 it is the remaining age budget, counted down each step.
        /// </summary>
        [JsonProperty]
        float param = 0;
        /// <summary>
        /// Not serialized; after a load it is looked up again from targetid and stays null when
        /// FindThingByID finds nothing.
        /// </summary>
        Thing target = null;
        /// <summary>
        /// Not serialized, so it is fetched both on entry and after load from the name in
        /// WorkParam3.
        /// </summary>
        MagicDef magic;
        /// <summary>
        /// Set when mode 7 or 10 completes, so that OnLeaveToil consumes one of the target item; it
        /// is not serialized and is false after a load.
        /// </summary>
        bool effectDone = false;
        public ToilAbsorbLing()
        {
        }

        /// <summary>
        /// Keeps both the reference and its ID, so the target can be found again after a save
        /// through targetid.
        /// </summary>
        public ToilAbsorbLing(Thing t)
        {
            this.target = t;
            this.targetid = t.ID;
        }

        /// <summary>
        /// Rebuilds the state that is not serialized: target from targetid, magic from WorkParam3,
        /// and the target Npc's WantSee link with this npc as Caster.
        /// </summary>
        protected override void OnAfterLoad(SL_Toil data)
        {
            if (targetid > 0)
            {
                target = ThingMgr.Instance.FindThingByID(targetid);
            }
            magic = PracticeMgr.Instance.GetMagicDef((string)Job.CMD.WorkParam3);
            if (target != null && target.ThingType == g_emThingType.Npc)
            {
                (target as Npc).WantSee = Job.CMD as CommandCanSeeBase;
                (target as Npc).WantSee.Caster = npc;
            }
            // Applies to a running mode 6 cast whose load version is above 0 and at most 0.9439:
            // magic.Param1 is subtracted from DeepPracticeSpeedSpecialCoefficient.
            if (Job.CMD.def.Param == 6 && State == g_emJobToilState.Runing && GameWatch.Instance.LoadVersion > 0 && GameWatch.Instance.LoadVersion <= 0.9439 && State == g_emJobToilState.Runing)
            {
                npc.PropertyMgr.ModifierProperty(g_emNpcProperty.DeepPracticeSpeedSpecialCoefficient.ToString(), 0, -magic.Param1, 0, 0);
            }
        }

        /// <summary>
        /// Chooses between two fixed animation names, depending only on whether a target was
        /// resolved.
        /// </summary>
        public override string ToilAnimation
        {
            get
            {
                if (target == null)
                {
                    return "dazuo";
                }
                else
                {
                    return "chuangong1";
                }
            }
        }

        /// <summary>
        /// The setup for each mode runs before the affordability check, so it has already been
        /// applied when a cast is refused.
        /// </summary>
        protected override void OnEnterToil(KStateQUnit unit)
        {
            GException.G_Assert(Job.CMD.WorkParam3 != null);
            magic = PracticeMgr.Instance.GetMagicDef((string)Job.CMD.WorkParam3);
            GException.G_Assert(magic != null);

            // These flags are paired with SubSpecialFlag calls of the same amounts in OnLeaveToil.
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
            npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Practice);
            // Mode 0 raises LingAbsorbSpeed by magic.Param1, and OnLeaveToil subtracts the same
            // amount, so magic must still be set then.
            if (Job.CMD.def.Param == 0)
            {
                npc.PropertyMgr.ModifierProperty(g_emNpcProperty.LingAbsorbSpeed.ToString(), 0, magic.Param1, 0, 0);
            }
            else if (Job.CMD.def.Param == 3 || Job.CMD.def.Param == 4)
            {//吸宠
                // The drain rate is fixed at entry: a target with 200 LingV gives param 10, which
                // is moved per second in OnStepToil; target must be non-null here.
                param = target.LingV * 0.05f;
            }
            else if (Job.CMD.def.Param == 6)
            {//深度修炼
                // param starts as the command's age and is reduced by magic.Param2 * dt on every
                // step.
                param = (Job.CMD as CommandAbsorbLing).age;
                npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED, 1);
                npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Practice);
                // LingAbsorbSpeed is forced to 1 for the whole session; OnLeaveToil removes the
                // overwrite.
                npc.PropertyMgr.SetPropertyOverwrite(g_emNpcProperty.LingAbsorbSpeed.ToString(), 1);
                npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOMOOD, 1);
                // The view speed is reset to 1 in OnLeaveToil.
                npc.view.SetSpeed(5);
            }

            // The cast is refused if Ling is below CostLing, the remaining lifespan (MaxAge minus
            // Age) is below CostAge, or the stage value is below CostGong; the unit then finishes
            // with m_bDid false and no cost is taken.
            if (npc.LingV < magic.CostLing ||
                npc.MaxAge - npc.Age < magic.CostAge ||
                npc.PropertyMgr.Practice.StageValue < magic.CostGong)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }

            // All costs, the penalty and the school scores are applied once here; OnLeaveToil
            // gives none of them back, even when the mode ends early.
            npc.AddLing(-magic.CostLing);
            npc.PropertyMgr.AddMaxAge(-magic.CostAge);
            npc.PropertyMgr.Practice.AddPractice(-magic.CostGong);
            npc.PropertyMgr.Practice.AddPenalty(magic.Penalty);
            SchoolMgr.Instance.BaseScore += magic.ScoreBase;
            SchoolMgr.Instance.BadScore += magic.ScoreBad;
            SchoolMgr.Instance.GoodScore += magic.ScoreGood;

            // When the caster targets itself, FLAG_MAGICING is skipped, but the mood and the
            // WantSee link still apply.
            if (target != null && target.ThingType == g_emThingType.Npc)
            {
                npc.view.Face2Pos(target.ViewPos, false);
                if (target != npc)
                {
                    (target as Npc).AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING, 1);
                }
                PracticeMgr.Instance.AddMagicMood(magic, target as Npc, npc);
                (target as Npc).WantSee = Job.CMD as CommandCanSeeBase;
                (target as Npc).WantSee.Caster = npc;
            }
            // The magic's own animation replaces the one from ToilAnimation whenever Ani is set.
            if (magic != null && !string.IsNullOrEmpty(magic.Ani))
            {
                npc.PlayAnimation(magic.Ani, true);
            }
        }

        /// <summary>
        /// rs means the mode is finished; modify stays true only for modes 0 and 2 and for unknown
        /// modes, so for those a full Ling pool also ends the toil.
        /// </summary>
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            bool rs = false;
            bool modify = true;
            switch (Job.CMD.def.Param)
            {
                // Sets neither rs nor a progress value, so this mode runs until LingV reaches
                // MaxLing.
                case 0://基础
                    break;
                case 2://爆体
                    {
                        Npc targetnpc = target as Npc;
                        // A target that is missing, not an Npc, or invalid ends the mode at once.
                        if (targetnpc == null || !targetnpc.IsValid)
                        {
                            rs = true;
                            break;
                        }
                        // The progress bar fills over magic.Param1 seconds of unit.keeptime.
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            // The reward is 5000 plus 1000 per LogicStage of the target; for
                            // example, stage 3 gives 8000. The target then leaves dust at its tile
                            // and is removed.
                            npc.AddLing(5000 + 1000 * (targetnpc.PropertyMgr.Practice != null ? targetnpc.PropertyMgr.Practice.LogicStage : 0));
                            ThingMgr.Instance.AddDust(targetnpc.Key);
                            ThingMgr.Instance.RemoveThing(targetnpc);
                            rs = true;
                        }
                        break;
                    }
                case 3://吸元
                case 4:
                    if (target == null || !target.IsValid)
                    {
                        rs = true;
                        break;
                    }
                    modify = false;
                    // Moves param * dt Ling from the target to the caster; with param 10 and dt
                    // 0.5 that is 5 per frame. The mode ends when the target is at 1 LingV or
                    // below.
                    target.AddLing(-param * dt);
                    npc.AddLing(param * dt);
                    if (target.LingV <= 1)
                    {
                        rs = true;
                        break;
                    }
                    break;
                case 5://灵气抽离
                    modify = false;
                    SetProgress(unit.keeptime / magic.Param1);
                    if (unit.keeptime >= magic.Param1)
                    {
                        (target as PlantThing).SetGrowEffectAddP(magic.Param2, 600);
                        rs = true;
                    }
                    break;
                case 6://深度修炼
                    // The Practice need ends the session when it reaches 0 or less.
                    if (npc.Needs.GetNeedValue(g_emNeedType.Practice) <= 0)
                    {
                        rs = true;
                        break;
                    }
                    modify = false;
                    // Each second the caster ages by Param2, practices by Param1 and loses 2
                    // Practice need, and param counts that age down. For example, an age of 10
                    // with Param2 2 ends after 5 seconds, unless the need runs out or npc.Age
                    // drops to 1 first.
                    param -= magic.Param2 * dt;
                    npc.PropertyMgr.AddAge(magic.Param2 * dt);
                    npc.PropertyMgr.Practice.DoPractice(dt * magic.Param1);
                    npc.PropertyMgr.Practice.AddTreeExp(dt * 1 * magic.Param1);
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.ClosedDoor_Count, magic.Param2 * dt);
                    npc.Needs.AddNeedValue(g_emNeedType.Practice, -2 * dt);
                    if (param <= 0 || npc.Age <= 1)
                    {
                        rs = true;
                        break;
                    }
                    break;
                case 7://人偶材料
                    modify = false;
                    SetProgress(unit.keeptime / magic.Param1);
                    if (unit.keeptime >= magic.Param1)
                    {
                        // A puppet already bound to the caster is killed before the new one is
                        // made.
                        int puppetid = npc.CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
                        if (puppetid > 0)
                        {//移除旧人偶
                            Npc puppet = ThingMgr.Instance.FindThingByID(puppetid) as Npc;
                            if (puppet != null)
                            {
                                puppet.PropertyMgr.BodyData.Kill("被替换");
                            }
                        }
                        EffectPool.Instance.GetEffect(49, target.Pos, 5);

                        // The puppet is built from the target item. On success it starts an idle
                        // job, and the caster and puppet store each other's IDs. effectDone is set
                        // even when np is null, so the item is still consumed on leave.
                        Npc np = ThingMgr.Instance.AddPuppet(0, target.Key, target as ItemThing);
                        if (np != null)
                        {
                            np.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobIdle", null, 20f, "Bodybuilding", "激活中"));
                            npc.SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, np.ID);
                            np.SetSpecialFlag(g_emNpcSpecailFlag.PuppetBindNpc, npc.ID);
                            np.Author = npc.GetName();
                        }
                        effectDone = true;
                        rs = true;
                    }
                    break;
                case 8://硬件保管箱
                    modify = false;
                    SetProgress(unit.keeptime / magic.Param1);
                    if (unit.keeptime >= magic.Param1)
                    {
                        var goj = UnityEngine.Object.Instantiate(Resources.Load("Effect/System/FlyLine")) as GameObject;
                        var flyr = goj.GetComponent<FlyLineRender>();
                        // The item fed in comes from WorkParam2; if it is not found, the mode ends
                        // with no power-up and nothing is consumed.
                        ItemThing item = ThingMgr.Instance.FindThingByID((int)Job.CMD.WorkParam2) as ItemThing;
                        if (item == null)
                        {
                            rs = true;
                            break;
                        }
                        item.Lock.UnLockAllByOwner(Job.CMD);
                        float add = 0;
                        // A room rank that is not None and is at most Good adds (3 - rank) * 0.01;
                        // for example, a rank whose integer value is 1 adds 0.02.
                        if (npc.AtRoom != null && npc.AtRoom.FengShui != g_emFengshuiRank.None && npc.AtRoom.FengShui <= g_emFengshuiRank.Good)
                        {
                            add = (3.0f - (int)(npc.AtRoom.FengShui)) * 0.01f;
                        }
                        // isEnough chooses which effect plays at the target when the fly line
                        // arrives; one fed item is consumed either way.
                        bool isEnough = (target as ItemThing).SoulCrystalYouPowerUp(add);
                        flyr.Begin(item.Pos, target.Pos, 0.2f, (Vector3 p) =>
                        {
                            EffectPool.Instance.GetEffect(isEnough ? 10005 : 10006, target.Pos, 5);
                        });
                        item.SubCount(1);
                        rs = true;
                    }
                    break;
                // Same flow as mode 8, except that the Ling power-up is applied to the target
                // instead.
                case 9://灵能保管箱
                    modify = false;
                    SetProgress(unit.keeptime / magic.Param1);
                    if (unit.keeptime >= magic.Param1)
                    {
                        var goj = UnityEngine.Object.Instantiate(Resources.Load("Effect/System/FlyLine")) as GameObject;
                        var flyr = goj.GetComponent<FlyLineRender>();
                        ItemThing item = ThingMgr.Instance.FindThingByID((int)Job.CMD.WorkParam2) as ItemThing;
                        if (item == null)
                        {
                            rs = true;
                            break;
                        }
                        item.Lock.UnLockAllByOwner(Job.CMD);
                        float add = 0;
                        if (npc.AtRoom != null && npc.AtRoom.FengShui != g_emFengshuiRank.None && npc.AtRoom.FengShui <= g_emFengshuiRank.Good)
                        {
                            add = (3.0f - (int)(npc.AtRoom.FengShui)) * 0.01f;
                        }
                        bool isEnough = (target as ItemThing).SoulCrystalLingPowerUp(add); ;
                        flyr.Begin(item.Pos, target.Pos, 0.2f, (Vector3 p) =>
                        {
                            EffectPool.Instance.GetEffect(isEnough ? 10005 : 10006, target.Pos, 5);
                        });
                        item.SubCount(1);
                        rs = true;
                    }
                    break;
                case 10://元神本能
                    modify = false;
                    SetProgress(unit.keeptime / magic.Param1);
                    // After Param1 seconds, RebornNpc is called on the caster, and effectDone
                    // makes OnLeaveToil consume one target item.
                    if (unit.keeptime >= magic.Param1)
                    {
                        effectDone = true;
                        NpcMgr.Instance.RebornNpc(npc, false);
                    }
                    break;
                default:
                    // An unknown mode only raises an assertion; because modify stays true, it then
                    // ends when Ling is full.
                    GException.G_Assert(false, Job.CMD.def.Name + " " + Job.CMD.def.Param);
                    break;
            }

            // m_bDid is set only when the step itself ends the unit.
            if (rs || (modify && npc.LingV >= npc.MaxLing))
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        /// <summary>
        /// Undoes what OnEnterToil applied for each mode, then records the cast.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
            //技能
            if (Job.CMD.def.Param == 0)
            {//清空吸灵速度
                // Uses magic.Param1 again, so magic must be non-null here.
                npc.PropertyMgr.ModifierProperty(g_emNpcProperty.LingAbsorbSpeed.ToString(), 0, -magic.Param1, 0, 0);
            }
            else if (Job.CMD.def.Param == 6)
            {//深度修炼
                npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED, 1);
                npc.PropertyMgr.RemovePropertyOverwrite(g_emNpcProperty.LingAbsorbSpeed.ToString());
                //移除心情
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("SitCrosslegged");
                // The moods of the three practice groups are cleared when the session ends; the
                // CloseDoor report that follows uses unit.keeptime / 60.
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("PracticeLing");
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("PracticeElement");
                npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
                npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOMOOD, 1);
                npc.view.SetSpeed(1);
                //成就
                GameWatch.Instance.BuryingPoint(BuryingPointType.CloseDoor, unit.keeptime / 60);
            }
            
            // For modes 7 and 10, one of the target item is taken when FreeCount is above 0;
            // otherwise the whole thing is removed.
            if (effectDone && (Job.CMD.def.Param == 7 || Job.CMD.def.Param == 10))
            {
                if ((target as ItemThing).FreeCount > 0)
                {
                    target.SubCount(1);
                }
                else
                {
                    ThingMgr.Instance.RemoveThing(target);
                }
            }
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);

            if (target != null && target.ThingType == g_emThingType.Npc)
            {
                if (target != npc)
                {
                    (target as Npc).SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING, 1);
                }
                // WantSee is cleared only while it still points at this command, so a link set by
                // another command is left alone.
                if ((target as Npc).WantSee != null && (target as Npc).WantSee == Job.CMD as CommandCanSeeBase)
                {
                    (target as Npc).WantSee.Caster = null;
                    (target as Npc).WantSee = null;
                }
            }
            // Every leave records one Magic use for the school and sets m_bDid to true.
            SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Magic, 1);
            m_bDid = true;

            switch (Job.CMD.def.Param)
            {
                case 2://爆体
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.RefiningBody_Count, 1);
                    break;
            }

            // Achievement checks and reporting apply only to the player's own npcs that are not
            // visitors.
            if (magic != null && npc.IsPlayerThing && !npc.IsVistor)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.UseMagic, 0, magic.Name);
                GameWatch.Instance.BuryingPoint(BuryingPointType.Magic, magic.Name);
            }
        }

        public override string GetToilKey()
        {
            return "absorbgong";
        }

        /// <summary>
        /// Falls back to a fixed description while magic has not been resolved.
        /// </summary>
        public override string GetDesc()
        {
            if (magic != null)
            {
                return magic.Desc;
            }
            return "吸灵";
        }
        
    }
}
