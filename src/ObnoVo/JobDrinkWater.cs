/*
 * Builds the toil sequence for an NPC drinking, with the command's WorkParam2 choosing the water
 * source. Values below 2 mean an item passed in WorkParam1, 2 means a terrain grid key and 3 means
 * a building. OnInit copies the command into the private fields, and GetToilList turns them into
 * an ordered list: lock the source, walk to it, lock again with the last flag set, pick up, jump
 * out of any building, then drink through ToilEatItem. For a building named WaterTank, one
 * Item_Water is taken from the building's bag and then handled like a carried item.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobDrinkWater : JobBase
    {
        /// <summary>
        /// Item to drink. OnInit sets it when where is below 2, and GetToilList replaces it with
        /// the water found in a WaterTank's bag; it stays null for terrain and other buildings.
        /// </summary>
        private ItemThing item;
        /// <summary>
        /// Set only when where is 3; in every other case the final ToilJump2Building receives null.
        /// </summary>
        private BuildingThing building;
        
        /// <summary>
        /// Source selector from WorkParam2: 0 and 1 are items, 2 is terrain and 3 is a building;
        /// any other value leaves all three source fields empty.
        /// </summary>
        private int where;

        private int terrainkey;
        public JobDrinkWater()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            // Clearing every field first keeps a reused instance from carrying a source over from
            // an earlier command.
            item = null;
            building = null;
            where = 0;
            terrainkey = 0;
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
                // A direct cast, unlike the as-cast used for items, so WorkParam1 must really be a
                // BuildingThing here.
                building = (BuildingThing)CMD.WorkParam1;
            }
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // Stays -1 unless where is 3, and that -1 is passed to the final ToilJump2Building.
            int workspaceIndex = -1;
            List<ToilBase> list = new List<ToilBase>();
            if (where < 2)
            {
                //李直接拿食物吃
                list.Add(new ToilLockThing(item, 1, false));
            }

            if (where == 3)
            {
                workspaceIndex = building.CheckWorkSpace();
                // The workspace index must be positive before it is locked.
                GException.G_Assert(workspaceIndex > 0);
                list.Add(new ToilLockWorkSpace(building, workspaceIndex, false));

                if (building.def.Name == "WaterTank")
                {
                    int giveitemcount = 0;
                    // Finds one Item_Water in the tank's bag; the first hit replaces item, so the
                    // lock and pickup further down target it.
                    List<ItemThing> li = building.Bag.FindItem("Item_Water", 1, out giveitemcount, true);
                    GException.G_Assert(li != null);
                    item = li[0];
                    list.Add(new ToilLockThing(li[0], 1, false));
                }
            }

            if (where == 0)
            {
                // Only where 0 walks to the item; where 1 gets no walk and picks the item up where
                // the worker already stands.
                list.Add(ToilGoto.GotoGrid(item.Key).SetMoveLock(true));
            }

            if (where == 2)
            {
                list.Add(ToilGoto.GotoGrid(terrainkey).SetMoveLock(true));
            }

            //去房间
            if (where == 3)
            {
                // Walk to touch the building at the locked workspace, enter it, and run a ToilIdle
                // of length 2 there before the pickup.
                list.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workspaceIndex, false).SetMoveLock(true));
                list.Add(new ToilJump2Building(building, workspaceIndex, false));
                list.Add(new ToilIdle(2, false, "打水", "gain"));
            }

            // The second lock, with its last argument true, comes just before the pickup. Example
            // for where 0: lock, walk to item.Key, lock(true), pickup with mode 9, jump with
            // (null, -1), drink.
            if (item != null)
                list.Add(new ToilLockThing(item, 1, true));
            if (item != null)
            {
                if (where == 0 || where == 3)
                {
                    list.Add(new ToilPickUp(item, 1, 9));
                }
                else
                {
                    list.Add(new ToilPickUp(item, 1, 0));
                }
            }

            list.Add(new ToilJump2Building(building, workspaceIndex));

        
            //当前位置吃东西
            list.Add(new ToilEatItem(null, true, where == 2 ? false : true));

            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                if (Worker.Needs.GetNeedValue(g_emNeedType.Water)>=30)
                {
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
