/*
 * Runs the combat loop for one fighter by appending one toil at a time. The job starts with a
 * single short idle. Each time a toil finishes, OnToilFinish checks the worker's footing and
 * target, picks the skill to cast in FightBody.WaitCast, and appends a cast, a move or a short
 * idle. OnStepJob can switch targets between toils while AutoNext is on. It also fires a one-off
 * "Fighting" NPC story once the job has run for a random time.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFighting : JobBase
    {
        /// <summary>
        /// Seconds of job time after which the "Fighting" story fires. It is set to 0 once the
        /// story has fired, so the story fires only once per entry.
        /// </summary>
        [JsonProperty]
        private float NpcStoryT;
        public JobFighting()
        {
        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override void OnPreStart(Npc npc)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            // The job is kept only while the worker is alive and can act.
            if (Worker.IsDeath || Worker.CanDoAction == false)
            {
                return false;
            }
            return true;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Picks a random delay between 10 and 100 seconds for the story trigger.
            NpcStoryT = World.RandomRange(10f, 100f);
        }

        protected override List<ToilBase> GetToilList()
        {
            // The short 0.1s idle only seeds the loop. Its finish calls OnToilFinish, which adds
            // the first real combat toil.
            return new List<ToilBase>()
            {
                new ToilIdle(0.1f, false, null, null, false, 0f),
            };
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            // The NpcStoryT > 0 test stops the story from firing again after the field is zeroed.
            if(NpcStoryT > 0 && unit.keeptime >= NpcStoryT)
            {
                NpcStoryT = 0;
                NpcMgr.Instance.TriggerNpcStory("Fighting", Worker);
            }
            if (Worker.FightBody.AutoNext)
            {
                // Retargets only when there is no target or the target is not an Npc-type fight
                // body. It never retargets in the middle of a "Cast" toil, so an ongoing cast
                // keeps its target.
                if ((Worker.FightBody.Target == null || Worker.FightBody.Target.FightBody.BodyType != Fight.g_emFightBodyType.Npc) && GetCurToil().Flag != "Cast")
                {
                    Thing thing = Worker.FightBody.FindNextTarget();
                    if(thing != null)
                    {
                        Worker.FightBody.SetTarget(thing);
                    }
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            try
            {
                // A worker standing on an unwalkable grid first moves to a walkable grid within
                // 10, and nothing else is decided this round. If none is found (around is 0 or
                // less), the rest of the logic runs anyway.
                if (!Worker.map.CheckGridWalkAble(Worker.Key))
                {
                    int around = Worker.map.GetWalkableAround(Worker.Key, 10);
                    if (around > 0)
                    {
                        AddToil(ToilGoto.GotoGrid(around));
                        return;
                    }
                }
                // The target is dropped when it is null, dead or invalid. It is also dropped when
                // it is a flying Npc and the worker can neither fly nor holds a bow, since that
                // worker cannot reach it.
                if (Worker.FightBody.Target == null || Worker.FightBody.Target.IsDeath || Worker.FightBody.Target.IsValid == false || 
                    (!Worker.CanFly && (Worker.Equip.GetWeapon().def.Item.Equip.WeaponKind != g_emWeaponKind.Bow) && Worker.FightBody.Target.ThingType == g_emThingType.Npc && (Worker.FightBody.Target as Npc).IsFlying))
                {
                    Worker.FightBody.SetTarget(null);
                    // Without AutoNext, or when no next target exists, the method returns without
                    // adding a toil.
                    if (Worker.FightBody.AutoNext == false) return;
                    Thing thing = Worker.FightBody.FindNextTarget();
                    if (thing != null)
                    {
                        Worker.FightBody.SetTarget(thing);
                    }
                    else
                    {
                        return;
                    }
                }
                if (Worker.FightBody.WaitCast == null)
                {
                    if(Worker.FightBody.Target == null)
                    {
                        return;
                    }
                    var fabaoEquip = Worker.Equip.GetEquip(g_emEquipType.AtkFabao);
                    // Falls back to NormalAttack when the worker cannot use magic or has no
                    // AtkFabao equipped. It also does so when both the fabao's LingV is 0 or less
                    // and the worker's LingV is at most 50. For example, a fabao with LingV 0 and
                    // a worker at 50 means a normal attack, while the same fabao with a worker at
                    // 51 goes on to the fabao branch.
                    if (Worker.CanDoMagic() == false || fabaoEquip == null || (fabaoEquip.LingV <= 0 && Worker.LingV <= 50))
                    {
                        Worker.FightBody.WaitCast = new Fight.SkillCastData() { Skill = Worker.FightBody.NormalAttack };
                    }
                    else
                    {
                        var fabao = Fight.FightMgr.Instance.FabaoMgr.GetFaBao(Worker.FightBody.FabaoID);
                        // A missing fabao, or one that NeedLing while the worker has LingV above
                        // 0, leads to NormalShield.
                        if (fabao == null || (fabao.NeedLing && Worker.LingV > 0))
                        {
                            Worker.FightBody.WaitCast = new Fight.SkillCastData() { Skill = "NormalShield" };
                        }
                        else if (!GameMain.Instance.TeachMode && fabao.Target != null && Vector3.Distance(fabao.Target.FB_TargetPos, Worker.Pos) >= 50)
                        {
                            (AddToil(ToilGoto.GotoGrid(fabao.Target.FB_Key, g_emPathEndMode.OnPos)) as ToilGoto).SetFogFind(false).SetMinDis(45);
                        }
                        else
                        {
                            Worker.FightBody.WaitCast = new Fight.SkillCastData() { Skill = "NormalFabao" };
                        }
                    }
                }
                if(toil.Flag == "Cast")
                {
                    // After a cast, a flying worker has a 10% chance to drift to a random grid 1
                    // to 3 away before acting again.
                    if(World.RandomRate(0.1f) && Worker.IsFlying)
                    {
                        int pos = Worker.map.Terrain.RandomTerrain(Worker.Key, null, true, 1, 3);
                        if (pos > 0)
                        {
                            (AddToil(ToilGoto.GotoGrid(pos)) as ToilGoto).SetFogFind(false);
                            return;
                        }
                    }
                }
                var skillData = Worker.FightBody.WaitCast;
                if (skillData != null)
                {
                    // castState is 1 when the skill can be cast now, -1 when the worker must close
                    // in or get line of sight, and -2 when CheckSkillCast rejects the skill.
                    int target = 0;
                    float dist = 50;
                    int castState = 1;
                    if (Worker.FightBody.CheckSkillCast(skillData) == false)
                    {
                        castState = -2;
                    }
                    else
                    {
                        var skill = Fight.FightMgr.Instance.SkillTemplate.GetDef(skillData.Skill);
                        // Normal attacks use the weapon's AttackRange. Other skills keep the
                        // default reach of 50.
                        if (skill.NormalAtk > 0)
                        {
                            var equip = Worker.Equip.GetWeapon();
                            dist = equip.def.Item.Equip.AttackRange;
                        }
                        var castTarget = Worker.FightBody.GetSkillCastTarget(skillData, out target);
                        float distance = Vector3.Distance(Worker.Pos, castTarget != null ? castTarget.Pos : GridMgr.Inst.Grid2Postion(target));
                        // There is a 0.5 tolerance on reach. With an AttackRange of 1.5, a
                        // distance of 1.9 casts while 2.1 moves closer.
                        if (distance > dist + 0.5f)
                        {
                            castState = -1;
                        }
                        else if (!Worker.IsFlying && !GameDefine.CanSee(Worker.Key, target))
                        {
                            castState = -1;
                        }
                    }
                    if (castState > 0)
                    {   
                        // The worker faces the cast grid unless the grid is 0 or its own position.
                        if (target != 0 && target != Worker.Key)
                        {
                            Worker.view.Face2Pos(GridMgr.Inst.Grid2Postion(target));
                        }
                        AddToil(new ToilSkillCast().SetFlag("Cast"));
                    }
                    else if (castState == -1)
                    {
                        // The cast target is fetched again so the move can follow a Thing when
                        // there is one. Otherwise the worker heads for the grid, stopping 0.5
                        // short of the reach so the next range check passes.
                        var castTarget = Worker.FightBody.GetSkillCastTarget(skillData, out target);
                        if (castTarget != null)
                        {
                            (AddToil(ToilGoto.GotoAndSeeThing(castTarget, dist)) as ToilGoto).SetFogFind(false).SetMoveLock(true);
                        }
                        else
                        {
                            (AddToil(ToilGoto.GotoAndSee(target, dist - 0.5f)) as ToilGoto).SetFogFind(false).SetMoveLock(true);
                        }
                    }
                    else
                    {
                        // A rejected skill waits a 0.1s idle, and then the loop re-evaluates.
                        AddToil(new ToilIdle(0.1f, false, "待机", null, false, 0f));
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are logged and not rethrown. In that case no new toil is added this
                // round.
                KLog.Err(e.ToString());
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Ends flying before closing the fight body, so the worker is no longer flying after
            // the fight.
            Worker.LeaveFlying();
            Worker.FightBody.FightEnd();
        }
    }
}
