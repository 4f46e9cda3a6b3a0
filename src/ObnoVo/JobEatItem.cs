/*
 * Runs an eating order from a CommandEatItem: the item is looked up by ItemId, locked, reached,
 * locked again, picked up and eaten. OnEnterJob releases the command's own locks on that item and
 * those held by an "EatFood" command of the worker, and sets FLAG_NOTRUNAWAY. OnLeaveJob removes
 * that flag and then finishes the command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    //吃东西
    [JsonObject(MemberSerialization.OptIn)]
    public class JobEatItem : JobBase
    {
        public JobEatItem()
        {
        }

        protected override void OnInit(params object[] objs)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // CMD must be a CommandEatItem; the item is found again from its ItemId each time the
            // list is built.
            ItemThing it = ThingMgr.Instance.FindThingByID((CMD as CommandEatItem).ItemId) as ItemThing;
            List<ToilBase> list = new List<ToilBase>();
            list.Add(new ToilLockThing(it, 1, false));
            list.Add(ToilGoto.GotoGrid(it.Key).SetMoveLock(true));
            list.Add(new ToilLockThing(it, 1, true));
            list.Add(new ToilPickUp(it, 1, 0));
            list.Add(new ToilEatItem());
            return list;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Undoes the flag set in OnEnterJob, on every way out of the job.
            Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY);

            if (Did)
            {
            }

            if (CMD != null)
            {
                // The command is finished on leave whether the job succeeded or not.
                CMD.FinishCommand(false);
            }
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            ItemThing it = ThingMgr.Instance.FindThingByID((CMD as CommandEatItem).ItemId) as ItemThing;
            // Locks the command placed on the item are cleared so that this job's ToilLockThing
            // steps can take it.
            it.Lock.UnLockAllByOwner(CMD);
            Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY);

            Command cmd = Worker.CheckCommandSingle("EatFood");
            //解锁所有item锁
            if (null != cmd) cmd.UnLockAllByOwner(Worker);
        }
    }
}
