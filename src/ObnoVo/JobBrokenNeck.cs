/*
 * Runs a bottleneck breakthrough: the worker reserves a work space in the command's building,
 * fetches any required items it lacks, then goes there or to the command's grid key. A normal
 * breakthrough runs ToilBrokenNeck and a short idle. The god variant, set by an init argument,
 * runs three flagged idles whose begin and finish hooks trigger an onlooker action, an effect,
 * hiding the worker and the breakthrough. A BrokenNeck flag marks the worker while the job runs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobBrokenNeck : JobBase
    {
        /// <summary>
        /// Building and key are looked up only in OnInit and are not serialized.
        /// </summary>
        private BuildingThing building;
        private int key;
        /// <summary>
        /// Chooses the god sequence; it is serialized so a loaded job keeps it.
        /// </summary>
        [JsonProperty]
        private bool god;
        public JobBrokenNeck()
        {
           
        }

        protected override void OnInit(params object[] objs)
        {
            CommandBrokenNeck c = CMD as CommandBrokenNeck;
            key = c.targetkey;
            building =(BuildingThing) ThingMgr.Instance.FindThingByID(c.buildingID);
            god = false;
            if (objs.Length > 0) god = (bool)objs[0];
        }

      
        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();
            int workPos = 0;
            // The work space is locked before the item fetches, so it stays reserved while the
            // worker gathers materials.
            if (building != null && Worker.InBuilding != building)
            {
                workPos = building.CheckWorkSpace();
                lis.Add(new ToilLockWorkSpace(building, workPos));
                
            }

            //检查材料
            var gs = Worker.PropertyMgr.Practice.CurNeck;
            if(gs.ItemCost!=null)
            {
                foreach(var v in gs.ItemCost)
                {
                    int n;
                    // An item already in the bag needs no fetch. Otherwise one is found within
                    // 9999 on the map, asserted to exist, and fetched by a nested JobObtainThing
                    // run through ToilDoJob.
                    if(Worker.Bag.FindItem(v.name, 1, out n, false, v.tag, v.minlevel, v.maxlevel, 0)!=null)
                    {
                        continue;
                    }
                    ItemThing item = Worker.map.Things.FindItem(Worker, 9999, v.name, 0, true, v.tag, v.minlevel, v.maxlevel);
                    GException.G_Assert(item != null);
                    var cmd= JobMgr.Instance.CreateJob("JobObtainThing", null, false,0, item,1);
                    lis.Add(new ToilDoJob(cmd));
                }
            }

            if (building != null && Worker.InBuilding != building)
            {
                lis.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workPos));
                lis.Add(new ToilJump2Building(building, workPos));
            }
            else
            {
                lis.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos));
            }

            if (god)
            {
                // God sequence: 110 seconds of idle, then 3 and 5 more. Each is flagged so
                // OnToilBegin and OnToilFinish can act on it.
                lis.Add(new ToilIdle(110, false, "感悟天地","dazuo").SetFlag("God1"));
                lis.Add(new ToilIdle(3, false, "飞升", "dazuo").SetFlag("God2"));
                lis.Add(new ToilIdle(5, false, "飞升", "dazuo").SetFlag("God3"));

            }
            else
            {
                lis.Add(new ToilBrokenNeck());
                lis.Add(new ToilIdle(5, false, "感悟天地", "dazuo"));
            }

            return lis;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.BrokenNeck);
            CMD.FinishCommand();
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Only successful finishes count. God2 hides the worker and God3 then calls BrokenNeck
            // with god set.
            if(toil.Flag=="God2" && state == g_emJobToilState.Succeeded)
            {
                Worker.view.SetVisable(false);
            }
            if (toil.Flag == "God3" && state == g_emJobToilState.Succeeded)
            {
                Worker.PropertyMgr.Practice.BrokenNeck(god);
            }

            if (toil.Flag == "God1" && state == g_emJobToilState.Succeeded)
            {
                EffectPool.Instance.GetEffect(10004, Worker.Pos);
            }
        }
        protected override void OnToilBegin(ToilBase toil)
        {
            if(toil.Flag == "God1")
            {
                // When God1 begins, the worker queues a "ketou" simple action bound to this
                // command.
                Worker.AddSimpleActionCommand(120, "ketou", "观礼", "God",0,CMD);
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            //解锁
            if(building!=null)
                building.Lock.UnLockAllByOwner(CMD);

            Worker.AddSpecialFlag(g_emNpcSpecailFlag.BrokenNeck);

            var gs = Worker.PropertyMgr.Practice.CurNeck;
            // Thunder and God bottlenecks cannot be interrupted once entered. The flag added above
            // is removed in OnLeaveJob however the job ends.
            CantInterruptJob = gs.Kind == g_emGongBottleNeckType.Thunder || gs.Kind == g_emGongBottleNeckType.God;
        }
    }
}
