/*
 * Two jobs that keep an NPC moving on its own, each starting from one short idle toil and
 * extending itself from OnToilFinish. JobFreeFollow walks the worker after a target NPC. At each
 * toil end it checks that Follow is still usable, re-runs FindFollow when it is not, and queues a
 * goto toward it. OnStepJob adds up elapsed time and clears the target after 600. JobFreePatrol
 * runs only for workers with FLAG_NYFOLLOW. At each toil end it picks a random activity grid,
 * searches around it for a reachable cell outside any Room area, and queues a walk there or a
 * two-second idle.
 */
using Newtonsoft.Json;
using ObnoVo.Modifier;

namespace ObnoVo
{

    [JsonObject(MemberSerialization.OptIn)]
    public class JobFreeFollow : JobBase
    {
        /// <summary>
        /// With OptIn serialization and no JsonProperty, neither Follow nor keep is saved. OnInit
        /// sets both back to empty at the start of a job.
        /// </summary>
        public Npc Follow;
        float keep;

        public JobFreeFollow() : base() { }


        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            base.OnAfterLoad(data);
        }

        protected override void OnInit(params object[] objs)
        {
            Follow = null;
            keep = 0;
        }

        /// <summary>
        /// Prefers the target already stored in the worker's own SysNewYearLink modifier. If there
        /// is none, it takes the first active NPC that can act and has FLAG_NYFOLLOW, moves to the
        /// last NPC in that NPC's link chain, hands the worker to SetLink on that tail's modifier,
        /// and follows the tail's owner. Follow stays null when no candidate or no modifier is
        /// found.
        /// </summary>
        void FindFollow()
        {
            Follow = null;
            Modifier_Link ml = Worker.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;

            if (ml != null)
            {
                Follow = ThingMgr.Instance.FindThingByID(ml.Follow) as Npc;
                // A stored link is used only if its ID still resolves to an Npc; otherwise the
                // search falls through to the scan.
                if (Follow != null) return;
            }


            var npcs = Worker.map.Things.GetActiveNpcs();

            Npc newF = null;



            foreach (var item in npcs)
            {
                if (!item.CanDoAction)
                    continue;

                if( !item.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NYFOLLOW))
                    continue;

                newF = item;
                break;
            }

            if(newF != null)
            {
                Modifier_Link ml2 = newF.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
                if (ml2 != null)
                {
                    newF = ml2.GetLastLink();
                }
            } 

            // The modifier is looked up again on newF because GetLastLink may have replaced newF
            // with another NPC.
            if(newF != null)
            {
                Modifier_Link ml2 = newF.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
                if (ml2 != null)
                {
                    ml2.SetLink(Worker);
                    Follow = (ml2.Mgr.me as Npc);
                }
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }


        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            return new System.Collections.Generic.List<ToilBase>
            {
                     new ToilIdle(0.1f, false, null, null, false),
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Did marks a job that ran to completion; only then is the worker taken out of the
            // world.
            if (Did)
            {
                ThingMgr.Instance.RemoveThing(Worker);
            }
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            base.OnStepJob(dt, unit);
            // keep is never reset in this class. Once it passes 600, every step clears Follow, so
            // every later toil end runs FindFollow again.
            keep += dt;
            if( keep > 600)
            {
                Follow = null;
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Any of these cases makes the current target unusable: missing, invalid, dead or
            // unable to act.
            if (Follow == null || !Follow.IsValid || Follow.IsDeath || !Follow.CanDoAction)
            {
                FindFollow();
            }

            // If FindFollow found nothing, no toil is added here.
            if (Follow != null)
            {
                (AddToil(ToilGoto.GotoThing(Follow, g_emPathEndMode.OnPos).SetMinDis(0.7f)) as ToilGoto).SetFogFind(false);
            }
        }
    }



    [JsonObject(MemberSerialization.OptIn)]
    public class JobFreePatrol : JobBase
    {

        public JobFreePatrol() : base() { }


        protected override void OnInit(params object[] objs)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);
        }

        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            return new System.Collections.Generic.List<ToilBase>
            {
                new ToilIdle(1.5F, false, null, null, false),
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Workers without the flag get no new toil from here, so patrolling stops after the
            // current one.
            if (!Worker.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NYFOLLOW))
                return;

            var all = Worker.map.GetActivityScope();
            int key = all[World.RandomRange(0, all.Count)];

            // Looks at nodes within 25 of the random key. The callback returns false after the
            // first node that is outside a Room and has a path, and true for every other node.
            GridMgr.Inst.DoAroundKey(key, 25, (int i, int node) =>
            {
                if (AreaMgr.Instance.CheckArea(node, "Room") != null)   //走到一半拿东西会走到房间里
                    return true;

                if (Worker.map.CheckPath(Worker, node, g_emPathEndMode.OnPos, false, false) > 0)
                {
                    key = node;

                    return false;
                }
                return true;
            });

            // If no node passes, key keeps the random pick. The idle branch therefore runs only
            // when that pick is not positive.
            if (key > 0)
            {
                (AddToil(ToilGoto.GotoGrid(key)) as ToilGoto).SetFogFind(false);
            }
            else
            {
                AddToil(new ToilIdle(2.0f, false, null, null, false));
            }
        }
    }
}
