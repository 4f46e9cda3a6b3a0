/*
 * Lets an animal walk to a nearby fertile grid and idle there for five seconds under "进食". When
 * the job ends after being done, it restores 100 Food need. A beast also has a 20% chance of
 * dropping an Item_Shit item named after itself.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    //宠物吃食物
	[JsonObject(MemberSerialization.OptIn)]
    public class JobAnimalEatFood : JobBase
    {
        public JobAnimalEatFood()
			: base()
        {
        }

        override protected void OnInit(params object[] objs)
        {
        }

        override protected bool OnCheckFaildCondition()
        {
            return true;
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            // Picks a random terrain grid around the worker whose definition has Fertility above
            // zero, passing disr 0 and r 3.
            var grid = Worker.map.Terrain.RandomTerrain(Worker.Key, (def, node) => { return def.Fertility > 0; }, true, disr: 0, r: 3);
            list.Add(ToilGoto.GotoGrid(grid));
            list.Add(new ToilIdle(5f, false, "进食"));
            return list;
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            // The rewards apply only when Did is set, so an interrupted meal neither feeds the
            // animal nor drops an item.
            if (Did)
            {
                Worker.Needs.AddNeedValue(g_emNeedType.Food, 100f);
                if (Worker.Race.RaceType == g_emNpcRaceType.Beast && World.RandomRate(0.2f))
                {
                    // The new item's name is the worker's name followed by the item's own name.
                    ItemThing it = ThingMgr.Instance.AddItemThing(0, "Item_Shit", Worker.map);
                    it.SetName(Worker.GetName() + it.GetName());
                    Worker.map.DropItem(it, Worker.Key);
                }
            }
        }

        override protected void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
