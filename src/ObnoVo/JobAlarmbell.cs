/*
 * Sends the worker toward the building that owns the command and then has it idle for 8 to 12
 * seconds under the label "不安". GetToilList first tries a random walkable grid inside the
 * building's room. If that fails, it walks to a grid touching the building. The other hooks are
 * empty, so the job has no effect beyond this movement and idling.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobAlarmbell : JobBase
    {
        public JobAlarmbell()
			: base()
        {

        }

        override protected void OnInit(params object[] objs)
        {
        }

        override protected void OnGetSaveData(SL_Job data)
        {
        }

        override protected void OnAfterLoad(SL_Job data)
        {
        }

        override protected bool OnCheckFaildCondition()
        {
            return true;
        }

        /// <summary>
        /// Asks the map for a walkable grid that touches okey, searching from the worker's own key.
        /// A result of zero or less means none was found, so okey itself is returned as the target.
        /// </summary>
        public int GetWalkAbleTouchGrid(int okey)
        {
            int grid = Worker.map.GetWalkAbleTouchGrid(Worker.Key, okey);
            if (grid <= 0)
                grid = okey;

            return grid;
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            BuildingThing bd = CMD.OwnerThing as BuildingThing;
            int grid = 0;
            // The room branch runs only when the building is in a connected room and a 60% roll
            // succeeds. The cast to BuildingThing is used without a null check, so the owner thing
            // must be a building.
            if (bd.AtRoom != null && bd.AtRoom.IsConnected && World.RandomRate(0.6f))
            {
                grid = bd.AtRoom.RandomGridWableAble(Worker);
                if (grid > 0)
                    list.Add(ToilGoto.GotoGrid(grid));
            }

            // Reached when the room branch was skipped or found no grid. The walk is move-locked
            // and stops within a random 0 to 0.5 distance of the touch grid.
            if (grid <= 0)
            {
                grid = GetWalkAbleTouchGrid(CMD.OwnerThing.Key);
                list.Add(ToilGoto.GotoGrid(grid).SetMoveLock(true).SetMinDis(World.RandomRange(0f, 0.5f)));
            }

            list.Add(new ToilIdle(World.RandomRange(8f, 12f), false, "不安"));

            return list;
        }

        override protected void LockCommand()
        {
        }

        override protected void UnLockCommand()
        {
        }

        override protected void OnEnterJob(KStateQUnit unit)
        {
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
        }

        override protected void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
