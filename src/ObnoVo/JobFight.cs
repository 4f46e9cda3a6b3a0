/*
 * Starts a fight for the worker and hands the actual combat to a nested JobFighting job. OnInit
 * takes an optional target ID and a hunting flag. OnEnterJob opens the fight body, sets the target
 * and, when hunting, records the target in KillNpc. GetToilList can put an equip-weapon sub-job
 * ahead of the fighting sub-job. OnLeaveJob closes the fight body again.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFight : JobBase
    {
        [JsonProperty]
        private int TargetID;

        [JsonProperty]
        private bool hunting;

        public JobFight()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            TargetID = 0;
            hunting = false;
            // Both arguments are optional and positional. objs[0] must be a boxed int and objs[1]
            // a boxed bool, otherwise the casts throw.
            if (objs.Length > 0)
            {
                TargetID = (int)objs[0];
            }
            if (objs.Length > 1)
            {
                hunting = (bool)objs[1];
            }
        }

        protected override void OnPreStart(Npc npc)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.FightBody.FightBegin(false);
            // A TargetID of 0 means no target is set here, so the fight body keeps whatever target
            // it would pick itself.
            if (TargetID > 0)
            {
                Worker.FightBody.SetTarget(ThingMgr.Instance.FindThingByID(TargetID));
            }
            if (hunting)
            {
                Worker.KillNpc = TargetID;
            }
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> result = new List<ToilBase>();
            // Only Wisdom-race workers with HasEquip above 0 that are not zombies try to re-arm.
            // All others go straight to fighting.
            if (Worker.Race.RaceType == g_emNpcRaceType.Wisdom && Worker.Race.HasEquip > 0 && !Worker.IsZombie)
            {
                ItemThing equip = Worker.Equip.GetEquip(g_emEquipType.Weapon);
                // The worker re-arms only when it has no weapon or only a normal weapon.
                if (equip == null || Worker.Equip.IsNormalWeapon(equip))
                {
                    // Searches within 10 for an item tagged "_LableWeapon". When one is found, an
                    // EquipItem command is queued, so the equip job runs before the fight toil
                    // below.
                    ItemThing itemThing = Worker.map.Things.FindItem(Worker, 10, null, 0, false, "_LableWeapon", 0, 9999, null, false);
                    if (itemThing != null)
                    {
                        Command cmd = Worker.AddCommand("EquipItem", itemThing);
                        result.Add(new ToilDoJob(JobMgr.Instance.CreateJob("JobEquipItem", cmd)));
                    }
                }
            }
            result.Add(new ToilDoJob(JobMgr.Instance.CreateJob("JobFighting", null)));
            return result;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.FightBody.FightEnd();
        }
    }
}
