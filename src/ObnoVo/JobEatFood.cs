/*
 * Builds an eating job that can reserve a table: fetch food from an item or a grid, carry it to
 * the table, eat, then jump out. When WorkParam0 is at most 2, FindBuilding with "PutThing" and
 * 100 searches for a table and a workspace on it is locked. The table toils come after the pickup,
 * so food is carried there first. When the toil flagged InTable finishes, OnToilFinish lets each
 * other NPC in that building interact with the worker.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    //走向桌子吃东西
    [JsonObject(MemberSerialization.OptIn)]
    public class JobEatFood : JobBase
    {
        private ItemThing item;
        
        /// <summary>
        /// 0 and 1 mean an item from WorkParam1; any other value is read as a terrain key, so
        /// WorkParam1 must then hold a boxed int.
        /// </summary>
        private int where;
        
        private int terrainkey;
        
        public JobEatFood()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            item = null;
            terrainkey = 0;
            where = (int)CMD.WorkParam2;
            if (where < 2)
            {
                item = CMD.WorkParam1 as ItemThing;
            }
            else
            {
                terrainkey = (int)CMD.WorkParam1;
            }
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            BuildingThing tablething = null;
            int workindex = 0;
            // WorkParam0 is cast to int without a check, so it must be set; values above 2 skip
            // the table search.
            if ((int)CMD.WorkParam0 <= 2)
            {
                //1. 寻找空位置
                tablething = Worker.map.Things.FindBuilding(Worker, 100, "PutThing") as BuildingThing;
                // Without a table, the toils at the end of the method are left out and the food is
                // eaten where it was picked up.
                if (tablething != null)
                {
                    workindex = tablething.CheckWorkSpace();
                    list.Add(new ToilLockWorkSpace(tablething, workindex, false));
                }
            }

            if (where < 2)
            {
                //李直接拿食物吃
                list.Add(new ToilLockThing(item, 1, false));
            }

            if (where == 0)
            {
                list.Add(ToilGoto.GotoGrid(item.Key).SetMoveLock(true));
            }

            if (where == 2)
            {
                list.Add(ToilGoto.GotoGrid(terrainkey).SetMoveLock(true));
            }
            
            // Only item sources get the second lock and a pickup; a terrain source only walks to
            // its grid before eating.
            if (where < 2)
            {
                list.Add(new ToilLockThing(item, 1, true));
                // Mode 1 is used only for where 0 with no Elixir data; for example, where 1, or an
                // item that has Elixir data, gets mode 0.
                if (where == 0 && item.def.Item.Elixir == null)
                {
                    //选中物品但不删除
                    list.Add(new ToilPickUp(item, 1, 1)); //非食材要求直接吃，一个个吃
                }
                else
                {
                    list.Add(new ToilPickUp(item, 1, 0));
                }
            }

            if (tablething != null)
            {
                list.Add((ToilGoto.GotoThing(tablething, g_emPathEndMode.Touch, workindex, false)));
                // The InTable flag marks this toil for OnToilFinish, which runs the table
                // interaction.
                list.Add(new ToilJump2Building(tablething, workindex, false).SetFlag("InTable"));
            }

        
            //当前位置吃东西
            list.Add(new ToilEatItem());

            // Appended after eating whether or not a table was used.
            list.Add(new ToilJump2Building());

            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (toil.Flag == "InTable")
            {
                // Read when the InTable toil finishes, so InBuilding is the table the worker just
                // entered.
                var tablething = Worker.InBuilding;
                List<Npc> chilist = tablething.NpcsInBuilding();
                foreach (var item in chilist)
                {
                    // The worker itself is skipped, and neither side may carry FLAG_NOCOMMUNICATE;
                    // each other NPC then interacts with a value from World.RandomRange(1, 3).
                    if (item != Worker
                        && !item.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE)
                        && !Worker.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE))
                    {
                        item.PropertyMgr.RelationData.InteractiveToNpc(Worker, World.RandomRange(1, 3));
                    }
                }
            }
        }
    }
}
