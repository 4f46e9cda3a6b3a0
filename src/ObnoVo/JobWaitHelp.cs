/*
 * Drives a wandering NPC that waits for help, a visitor or a watcher, with type, description and
 * event id passed on init. The worker goes to the gate building or a random reachable spot, waits
 * up to ten minutes, and while free-walking stops early on reaching the life area out of the dark.
 * Watchers also tour up to five spots. Begin and finish hooks pop the event window, show hints,
 * add a message and subscribe or unsubscribe a key-change handler. Leaving clears the helper flag
 * and, for visitors, turns them into player-camp disciples.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobWaitHelp:JobBase
    {
        [JsonProperty]
        private int type;
        /// <summary>
        /// True while the "FreeWalk" toil runs; saved so OnAfterLoad can resubscribe the key-change
        /// handler.
        /// </summary>
        [JsonProperty]
        private bool free;
        [JsonProperty]
        private string desc;
        [JsonProperty]
        private int eventid;
        public JobWaitHelp()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            free = false;
            type = (int)objs[0];
            desc = (string)objs[1];
            eventid = (int)objs[2];
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();
            BuildingThing building = null;
            // Type 2 always heads for the gate; other types below 10 do so on a 30% roll, and
            // types 10 and above never do.
            if (type == 2 || (type < 10 && World.RandomRate(0.3f)))
            {
                building = Worker.map.Things.FindBuilding(Worker, 9999, "TheGate");
            }

            if(building!=null)
            {
                int workPos = building.CheckWorkSpace();
                lis.Add(new ToilLockWorkSpace(building, workPos));
                ToilGoto goTo = ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workPos);
                lis.Add(goTo);
                goTo.SetFogFind(false);
                lis.Add(new ToilJump2Building(building, workPos));
                // Types 10 and above skip the waiting idle. Types 2 and 3 get one label and the
                // rest the other, and "ketou" plays only for type 2 once the school exists.
                if (type < 10)
                {
                    lis.Add(new ToilIdle(10 * 60, false, (type == 2 || type == 3)?"等待收留": "等待帮助", (type == 2 && SchoolMgr.Instance.Created)?"ketou":"Idle").SetFlag("Idle"));
                }
            }
            else
            {
                int key = Worker.map.GetRandomWalkAbleKeyinLifeArea();

                // A random life-area key is shifted to a walkable cell within 10. If no path
                // exists, a 1-second idle stands in so the list is never empty.
                key = Worker.world.map.GetWalkableAround(key, 10);
                if(Worker.map.CheckPath(Worker,key,g_emPathEndMode.OnPos)!= 0)
                {
                    ToilGoto goTo = ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos);
                    goTo.SetFlag("FreeWalk");
                    lis.Add(goTo);
                    goTo.SetFogFind(false);

                    if (type < 10)
                    {
                        lis.Add(new ToilIdle(10 * 60, false, (type == 2 || type == 3) ? "等待收留" : "等待帮助", (type == 2 && SchoolMgr.Instance.Created) ? "ketou" : "Idle").SetFlag("Idle"));
                    }
                }
                else
                {
                    lis.Add(new ToilIdle(1));
                }

             
            }

            if(type== (int)g_emHelpType.Watcher)
            {
                // Watchers make five tries, and each reachable spot adds a walk plus a 10-second
                // observation. A try without a path adds nothing, so a watcher may get fewer than
                // five stops.
                for(int i=0;i<5;i++)
                {
                    int key = Worker.map.GetRandomWalkAbleKeyinLifeArea();

                    key = Worker.world.map.GetWalkableAround(key, 10);
                    if (Worker.map.CheckPath(Worker, key, g_emPathEndMode.OnPos) != 0)
                    {
                        ToilGoto goTo = ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos);
                        goTo.SetFlag("Watcher");
                        lis.Add(goTo);
                        goTo.SetFogFind(false);
                        lis.Add(new ToilIdle(10, false, "观察"));
                    }


                }

            }

            return lis;
        }
        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            if (free)
            {
                Worker.EventOnChangeKey += this.OnWorkerChangeKey;
            }
        }
        protected override void OnEnterJob(KStateQUnit unit )
        {
            // Watchers get the flying-away flag instead of a helper type; OnLeaveJob subtracts the
            // same count.
            if(type== (int)g_emHelpType.Watcher)
            {
                Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY,1);
                return;
            }
            // Exposes the wait type on the worker, where JobWalkerHelp reads it.
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.HelperType, type);

        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.HelperType, 0);
            if (type == (int)g_emHelpType.Vistor)
            {
                // Visitors pop their event again on leaving, pointing it at the worker's current
                // key.
                if(eventid>0)
                    GameEventMgr.Instance.PopEvent(eventid, Worker)?.SetTarget(Worker.Key);
                //modifier来宾修饰
                Worker.AddModifier("SysVistorModifier", 1, false, 1).Duration= World.RandomRange(0.5f, 5f) * 600;//0.5-5天后到期
                //升级等级
                Worker.ChangeRank(g_emNpcRank.Disciple, true, false, true);
                Worker.SetCamp(ObnoVo.Fight.g_emFightCamp.Player);
                Worker.AutoWear = true;

            }
            if (type == (int)g_emHelpType.Watcher)
            {
                Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY, 1);

            }

            // Removes message 43, which the "Idle" toil added.
            MsgMgr.Instance.RemoveMsg(43, Worker);
        }
        private void OnWorkerChangeKey(int k)
        {
            // Any key change once the worker is in the life area and not in the dark finishes the
            // current toil, cutting the free walk short.
            if (Worker.IsInAreaLife && !Worker.InDark)
                GetCurToil().FinishToil(true);
        }
        protected override void OnToilBegin(ToilBase toil)
        {
            if(toil.Flag == "FreeWalk")
            { 
                free = true;
                // Subscribed only for the free walk. OnToilFinish unsubscribes it and OnAfterLoad
                // resubscribes it after a load.
                Worker.EventOnChangeKey += this.OnWorkerChangeKey;
            }
            else if(toil.Flag == "Idle")
            {
                if (eventid > 0)
                {
                    var wnd = GameEventMgr.Instance.PopEvent(eventid, Worker);
                    wnd?.SetTarget(Worker.Key);
                }
                // Only beggars and visitors show the meeting hint.
                if (type == (int)g_emHelpType.Begger || type== (int)g_emHelpType.Vistor)
                {
                    UILogicMgr.Instance.ShowMiniHelp((int)g_emMiniHelpType.Meet,true);
                }
                MsgMgr.Instance.AddMsg(43,null,null, Worker.Key);
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (toil.Flag == "FreeWalk")
            {
                free = false;
                Worker.EventOnChangeKey -= this.OnWorkerChangeKey;
                //观察者
                if(type== (int)g_emHelpType.Watcher)
                {
                    if (eventid > 0)
                    {
                        var wnd = GameEventMgr.Instance.PopEvent(eventid, Worker);
                        wnd?.SetTarget(Worker.Key);
                    }
                }
             
            }
        }
        public override string GetDesc()
        {
            if (string.IsNullOrEmpty(desc))
                return base.GetDesc();
            // Prefixes the current toil's description with the stored text, e.g. "(desc)<toil
            // text>..".
            return $"({desc}){m_lisToils[curTolisIndex].GetDesc()}..";
        }
    }
}
