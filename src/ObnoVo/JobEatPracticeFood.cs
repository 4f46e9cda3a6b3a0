/*
 * Walks the worker to an item taken from WorkParam1 and eats it, with WorkParam2 choosing the
 * pickup mode. There is no terrain or building source: the item is always locked, reached, locked
 * again with the last flag true, picked up and then eaten.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobEatPracticeFood : JobBase
    {
        private ItemThing item;
        
        private int where;
        
        public JobEatPracticeFood()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            item = null;
            where = (int)CMD.WorkParam2;
            // An as-cast, so item is null when WorkParam1 is not an ItemThing.
            item = CMD.WorkParam1 as ItemThing;
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            list.Add(new ToilLockThing(item, 1, false));
            list.Add(ToilGoto.GotoGrid(item.Key).SetMoveLock(true));
            list.Add(new ToilLockThing(item, 1, true));
            // where 0 uses pickup mode 1 and any other value uses mode 0, the same split
            // JobEatFood makes.
            if (where == 0)
            {
                //选中物品但不删除
                list.Add(new ToilPickUp(item, 1, 1)); //非食材要求直接吃，一个个吃
            }
            else
            {
                list.Add(new ToilPickUp(item, 1, 0));
            }

            //当前位置吃东西
            list.Add(new ToilEatItem());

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
        }

    }
}
