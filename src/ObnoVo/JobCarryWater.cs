/*
 * Fetches water for a carry command and carries it to the command's owner, where it is put down,
 * optionally into a bag request. WorkParam0 picks the source: 1 is a terrain cell and 2 is a
 * building. OnInit fixes the source and amount, and OnPreStart and GetToilList trim the amount to
 * what a WaterTank building can supply and reserve those stacks. _OnToilDo puts the water in the
 * worker's hand. A CommandCarryWater is locked and finished as one trip, while any other command
 * is handled as a bag request counted in WaterCount units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCarryWater : JobBase
    {
        int where;
        int terrainkey;
        BuildingThing building;
        /// <summary>
        /// Bag request the water goes into; saved as owner and request IDs rather than as a JSON
        /// property.
        /// </summary>
        public ThingsBag.GetingData getdata;
        [JsonProperty]
        int WaterCount = 60;
        protected override void OnGetSaveData(SL_Job data)
        {
            if (getdata != null)
            {
                data.nP1 = getdata.OwnerID;
                data.nP2 = getdata.ID;
            }
        }
        protected override void OnAfterLoad(SL_Job data)
        {
            // Both IDs must be positive; a missing owner or bag leaves getdata null without
            // logging.
            if (data.nP1 > 0 && data.nP2 > 0)
            {
                Thing result = ThingMgr.Instance.FindThingByID(data.nP1);
                if (result == null || result.Bag == null)
                {
                    return;
                }

                getdata = result.Bag.GetGetingData(data.nP2);
            }
        }

        protected override void OnInit(params object[] objs)
        {
            where = 0;
            terrainkey = 0;
            building = null;
            getdata = null;
            WaterCount = 60;
            // With a bag request, the amount becomes whatever the carry command still needs.
            if (objs.Length > 0)
            {
                getdata = objs[0] as ThingsBag.GetingData;
                CommandCarry CarryCmd = CMD as CommandCarry;
                WaterCount = CarryCmd.FreeCount;
            }

            where = (int)CMD.WorkParam0;
            if (where == 1)
            {
                terrainkey = (int)CMD.WorkParam1;
            }
            else if (where == 2)
            {
                building = (BuildingThing)CMD.WorkParam1;
            }

        }

        protected override void OnPreStart(Npc npc)
        {
            if (where == 2)
            {
                if (building.def.Name == "WaterTank")
                {
                    int free;
                    // Subtracts the free value that FindItem reports; for example, 60 with free 15
                    // leaves 45. The returned list is not used here.
                    List<ItemThing> cItemList = building.Bag.FindItem("Item_Water", WaterCount, out free);
                    if(free>0)
                        WaterCount -= free;
                }
            }
        }
        protected override void LockCommand()
        {
            // A CommandCarryWater is locked for one trip, and any other command is cast to a bag
            // request and locked for WaterCount; UnLockCommand mirrors these amounts.
            CommandCarryWater cmd = CMD as CommandCarryWater;
            if (cmd != null)
                cmd.Lock(Worker, 1);
            else
            {
                CommandBagBegItem bagBeg = CMD as CommandBagBegItem;
                bagBeg.Lock(Worker, WaterCount);
            }
        }
        protected override void UnLockCommand()
        {
            CommandCarryWater cmd = CMD as CommandCarryWater;
            if (cmd != null)
                cmd.UnLock(Worker, 1);
            else
            {
                CommandBagBegItem bagBeg = CMD as CommandBagBegItem;
                bagBeg.UnLock(Worker, WaterCount);
            }
        }
        protected override bool OnCheckFaildCondition()
        {
            if (!CMD.OwnerThing.IsValid)
            {
                return false;
            }
            if (getdata != null && !getdata.IsVaild)
            {
                return false;
            }

            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();

            int workspace = 0;
            List<ItemThing> HasLockItem = null;
            // Drawing takes 10 by default and 2 at a WaterTank.
            float waterTime = 10;
            if (where == 2)
            {
                workspace = building.CheckWorkSpace(false);
                G_Assert(workspace > 0);

                if (building.def.Name == "WaterTank")
                {
                    waterTime = 2;
                    int free = 0;
                    // This FindItem call passes true as a fourth argument, and the stacks it
                    // returns are the ones reserved below; WaterCount is trimmed by free again.
                    HasLockItem = building.Bag.FindItem("Item_Water", WaterCount, out free, true);
                    G_Assert(HasLockItem != null);
                    int cWaterCount = WaterCount;
                    if (free > 0)
                        cWaterCount -= free;
                    WaterCount = cWaterCount;
                    // Each stack is reserved for what it can give, up to the remaining need. For
                    // example, a need of 45 from stacks with 30 and 20 free reserves 30, then 15,
                    // and stops.
                    for (int a = 0; a < HasLockItem.Count; a++)
                    {
                        int freeCount = Mathf.Min(HasLockItem[a].FreeCount, cWaterCount);

                        list.Add(new ToilLockThing(HasLockItem[a], freeCount));

                        cWaterCount -= freeCount;

                        if (cWaterCount <= 0)
                        {
                            break;
                        }
                    }
                }
                list.Add(new ToilLockWorkSpace(building, workspace, false));
            }
            if (where == 1)
            {
                list.Add(ToilGoto.GotoGrid(terrainkey));
            }
            if (where == 2)
            {
                list.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workspace));
                list.Add(new ToilJump2Building(building, workspace, false));
            }

            // The reserved stacks reach _OnToilDo as a list of IDs in P1, which stays null when no
            // stacks were reserved.
            List<int> cAlreadyGetItemIDLIst = null;
            if (HasLockItem != null)
            {
                cAlreadyGetItemIDLIst = new List<int>();

                foreach (var t in HasLockItem)
                    cAlreadyGetItemIDLIst.Add(t.ID);
            }
            list.Add(new ToilDo("_OnToilDo", waterTime, "打水", "assemble") { P1 = ExParam.Create(cAlreadyGetItemIDLIst) });


            list.Add(new ToilJump2Building(building, workspace, true));
            list.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch));
            list.Add(new ToilPutDown(0, CMD.OwnerThing, getdata));

            return list;
        }

        public static void _OnToilDo(ToilDo data, bool did)
        {
            Npc npc = data.npc;
            JobCarryWater JobSelf = (JobCarryWater)data.Job;
            if (JobSelf.where == 2 && JobSelf.building.def.Name == "WaterTank")
            {
                // Each reserved stack is unlocked for everything this worker held on it, that many
                // units are split off and picked up, and the loop stops once WaterCount is
                // covered.
                List<int> cAlreadyGetItemIDLIst = data.P1.GetOtherValue<List<int>>();
                int Count = JobSelf.WaterCount;
                for (int a = 0; a < cAlreadyGetItemIDLIst.Count; a++)
                {
                    ItemThing item = ThingMgr.Instance.FindThingByID(cAlreadyGetItemIDLIst[a]) as ItemThing;
                    int unlockcount = item.Lock.UnLockAllByOwner(data.npc);
                    ItemThing luckitem = item.Split(unlockcount, true);
                    npc.PickItem(luckitem);
                    Count -= unlockcount;
                    if (Count <= 0)
                        break;
                }
            }
            else
            {
                // Other sources create WaterCount units directly in the worker's bag.
                ItemThing item = npc.Bag.AddItem("Item_Water", JobSelf.WaterCount);
                npc.PickItem(item);
            }
            // CarryKind is set to 3 here and reset to 0 in OnLeaveJob.
            data.npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 3);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CommandCarryWater cmd = CMD as CommandCarryWater;
                if (cmd != null)
                    cmd.FinishCount(1);
                else
                {
                    CommandBagBegItem bagBeg = CMD as CommandBagBegItem;
                    bagBeg.FinishCount(WaterCount);
                }
            }

            // On failure, any item still in hand is put down and then removed from the world
            // instead of being left lying there.
            if (!Did && Worker.ItemInHand != null)
            {
                var item = Worker.PutDownItem();
                ThingMgr.Instance.RemoveThing(item, false, false);
            }

            Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 0);
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }
    }
}
