/*
 * Has the worker get food or water and feed it to the NPC that owns the command. objs[0] sets
 * isfood, and WorkParam2 chooses the source as in JobDrinkWater: an item, a terrain grid or a
 * building. Terrain and building sources create the item in the worker's bag through the static
 * ToilDo callbacks named by string, while a WaterTank's own water is locked and picked up. The
 * failure check rejects a target that has become a corpse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFeedHim : JobBase
    {
        private ItemThing item;
        
        private int where;
        
        private int terrainkey;

        private BuildingThing building;
        
        /// <summary>
        /// Overwritten in OnInit from objs[0]; true gives Item_GuanyinMud and false gives
        /// Item_Water.
        /// </summary>
        public bool isfood = true;
        
        public JobFeedHim()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            item = null;
            terrainkey = 0;
            building = null;
            // objs[0] is cast to bool without a check, so callers must always pass it.
            isfood = (bool)objs[0];
            where = (int)CMD.WorkParam2;
            if (where < 2)
            {
                item = CMD.WorkParam1 as ItemThing;
            }
            else if (where == 2)
            {
                terrainkey = (int)CMD.WorkParam1;
            }
            else if (where == 3)
            {
                building = (BuildingThing)CMD.WorkParam1;
            }
            
        }

        protected override bool OnCheckFaildCondition()
        {
            // The command owner is read as an Npc; once it is a corpse the check returns false.
            Npc targetnpc = CMD.OwnerThing as Npc;
            if(targetnpc.IsCorpse){
                return false;
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            int workspaceIndex = -1;
            if (where < 2)
            {
                //可以直接拿食物
                list.Add(new ToilLockThing(item, 1, false));
            }

            if (where == 3)
            {
                workspaceIndex = building.CheckWorkSpace();
                GException.G_Assert(workspaceIndex > 0);
                list.Add(new ToilLockWorkSpace(building, workspaceIndex ,false));

                if (building.def.Name == "WaterTank")
                {
                    int giveitemcount = 0;            
                    List<ItemThing> li = building.Bag.FindItem("Item_Water", 1, out giveitemcount, true);
                    GException.G_Assert(li != null);
                    item = li[0];
                    list.Add(new ToilLockThing(li[0], 1, false));
                }
            }

            if (where == 0)
            {
                // Walks to the item without SetMoveLock, unlike the eating and drinking jobs.
                list.Add(ToilGoto.GotoGrid(item.Key));
            }

            if (where == 2)
            {
                list.Add(ToilGoto.GotoGrid(terrainkey, g_emPathEndMode.OnPos));
                // ToilDo calls the static _OnToilDo1 by name, which puts one unit of food or water
                // into the worker's bag.
                list.Add(new ToilDo("_OnToilDo1", 1, isfood ? "挖土" : "打水", "gain"));
            }

            //去房间
            if (where == 3)
            {
                list.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workspaceIndex, false));
                list.Add(new ToilJump2Building(building, workspaceIndex,false));
                // Inside the building, _OnToilDo2 creates the item; the argument-free
                // ToilJump2Building then takes the worker out before feeding.
                list.Add(new ToilDo("_OnToilDo2", 2, isfood ? "挖土" : "打水", "gain"));
                list.Add(new ToilJump2Building());
            }

            // Only item sources and a WaterTank have an item to lock and pick up; terrain and
            // other building sources rely on the item the callback made.
            if (item != null)
            {
                list.Add(new ToilLockThing(item, 1, true));
                list.Add(new ToilPickUp(item, 1, 0).SetFlag("PickUp"));
            }

            // Walks to touch the owner, then ToilFeed gives it the carried item.
            list.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, false));

            //给自己的主人喂
            list.Add(new ToilFeed(CMD.OwnerThing as Npc));

            
            return list;
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            if (item != null)
            {
                item.Lock.UnLockAllByOwner(CMD);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        public static void _OnToilDo1(ToilDo data, bool did) {
            Npc daner = data.npc;
            JobFeedHim jb = data.Job as JobFeedHim;
            // Puts one unit in the worker's bag and picks it up; did is not read.
            ItemThing item = daner.Bag.AddItem(jb.isfood ? "Item_GuanyinMud" : "Item_Water", 1);
            daner.PickItem(item, false);
        }
        public static void _OnToilDo2(ToilDo data, bool did) {
            Npc daner = data.npc;
            JobFeedHim jb = data.Job as JobFeedHim;
            if (jb.isfood)
            {
                ItemThing item = daner.Bag.AddItem("Item_GuanyinMud", 1);
                daner.PickItem(item, false);
            } else {
                // For water from a WaterTank nothing is created, because the tank's existing water
                // was already locked for pickup.
                if (jb.building.def.Name != "WaterTank") {
                    ItemThing item = daner.Bag.AddItem("Item_Water", 1);
                    daner.PickItem(item, false);
                }
            }
        }
        /// <summary>
        /// Instance form of _OnToilDo2 that reads Worker and this job's fields instead of the
        /// ToilDo data.
        /// </summary>
        protected void _OnToilDo(ToilDo data, bool did) {
            Npc daner = Worker;
            if (isfood)
            {
                ItemThing item = daner.Bag.AddItem("Item_GuanyinMud", 1);
                daner.PickItem(item, false);
            } else {
                if (building.def.Name != "WaterTank") {
                    ItemThing item = daner.Bag.AddItem("Item_Water", 1);
                    daner.PickItem(item, false);
                }
            }
        }
        

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                // Only a CommandEatItem is finished here, and only after a successful run.
                if (CMD is CommandEatItem)
                {
                    CMD.FinishCommand(false);
                }
            }
        }
    }
}
