/*
 * Moves one item, a list of items, or both, setting each down on a free grid found from the item's
 * own position. OnInit takes the single item from the command owner and the list from the first
 * argument. GetToilList reserves everything first, then for each item walks over, repeats its lock
 * with the flag true, picks it up, moves to a free grid and puts it down. The command is finished
 * only when the job completes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCarryOut : JobBase
    {
        ItemThing Item;
        List<ItemThing> Items;

        protected override void OnInit(params object[] objs)
        {
            Item = null;
            Items = null;
            if (CMD != null)
            {
                Item = CMD.OwnerThing as ItemThing;
            }
            if (objs.Length > 0)
            {
                Items = (List<ItemThing>)objs[0];
            }

            G_Assert(Item != null || Items != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            if (Item != null)
            {
                // Every lock and pickup in this job uses count 0.
                list.Add(new ToilLockThing(Item,0,false));
            }
            if (Items != null)
            {
                for(int a = 0; a < Items.Count; a++)
                {
                    ItemThing item = Items[a];
                    list.Add(new ToilLockThing(item, 0, false));
                }
            }

            if (Item != null)
            {
                list.Add(ToilGoto.GotoGrid(Item.Key, g_emPathEndMode.Touch));
                list.Add(new ToilLockThing(Item, 0, true));
                list.Add(new ToilPickUp(Item, 0));
                // The destination comes from the item's own key rather than from any target on the
                // command.
                list.Add(ToilGoto.GotoFreeGrid(Item.Key));
                list.Add(new ToilPutDown());
            }

            if (Items != null)
            {
                for (int a = 0; a < Items.Count; a++)
                {
                    ItemThing item = Items[a];

                    list.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch));
                    list.Add(new ToilLockThing(item, 0, true));
                    list.Add(new ToilPickUp(item, 0));
                    list.Add(ToilGoto.GotoFreeGrid(item.Key));
                    list.Add(new ToilPutDown());
                }
            }
            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand();
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
