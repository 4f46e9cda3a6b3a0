/*
 * Sends the worker to an item and equips it: lock, walk to its grid, lock again, then
 * ToilEquipItem. The item comes from the first Init argument or, when none was given, from the
 * CommandEquipItem's ItemId once the toils are built. OnEnterJob clears the command's locks on the
 * item, and OnLeaveJob finishes the command on every exit.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    //装备
    [JsonObject(MemberSerialization.OptIn)]
    public class JobEquipItem : JobBase
    {
        private ItemThing item;
        public JobEquipItem()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            item = null;
            // Init arguments are optional; with none, item stays null until GetToilList looks it
            // up.
            if (objs.Length > 0) {
                item = objs[0] as ItemThing; 
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // Falls back to the command only when no item was passed in; CMD must then be a
            // CommandEquipItem.
            if (item == null && CMD != null) {
                item = ThingMgr.Instance.FindThingByID((CMD as CommandEquipItem).ItemId) as ItemThing;
            }
            return new List<ToilBase>() {
                new ToilLockThing(item, 1, false),
                ToilGoto.GotoGrid(item.Key),
                new ToilLockThing(item, 1, true),
                new ToilEquipItem(item),
            };
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did) {
            }

            if (CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Clears the command's own locks on the item so that this job's lock toils can take
            // it.
            item.Lock.UnLockAllByOwner(CMD);
        }
    }
}
