/*
 * Runs a "幽闭" demon episode that cannot be interrupted and lasts 300 to 600 seconds. The worker
 * goes to a random grid in its own room, or into a random "Room" area when it has none, and stays
 * there. Entry adds the Demon state, a Sys_Demon modifier lasting the same time, and a message.
 * OnStepJob finishes the job when the world clock reaches overtime. Leaving undoes these effects
 * and adds a SysDemonColdDown modifier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Modifier;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobDemonClaustrophobia : JobBase
    {
        /// <summary>
        /// Absolute world time at which OnStepJob ends the episode; it is saved with the job.
        /// </summary>
        [JsonProperty]
        private float overtime;

        public JobDemonClaustrophobia()
			: base()
        {

        }

        override protected void OnInit(params object[] objs)
		{
            CantInterruptJob = true;
            overtime = 0;
        }

        override protected bool OnCheckFaildCondition()
        {
            return true;
        }

        override protected void OnEnterJob(KStateQUnit unit)
        {
            // The modifier duration and the deadline use the same roll, for example 450 seconds
            // for both.
            float needtime = World.RandomRange(300f, 600f);
            Worker.AddHealthState(g_emNpcHealthState.Demon);
            var m = Worker.AddModifier("Sys_Demon", 1, false);
            m.Name = "魔(幽闭)";
            overtime = Worker.world.TolSecond + needtime;

            m.Duration = needtime;

            MsgMgr.Instance.AddMsg(1, Worker, "幽闭");
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            if (Worker.MyRoom != null)
            {
                int grid = Worker.MyRoom.RandomGrid();
                // The walk is added only when CheckPath returns nonzero; otherwise the worker
                // idles where it stands.
                if (Worker.map.CheckPath(Worker, grid, g_emPathEndMode.OnPos, true, true) != 0)
                    list.Add(ToilGoto.GotoGrid(grid, g_emPathEndMode.OnPos));
            }
            else
            {
                // With no room of its own, the worker walks to a random "Room" area space; this
                // grid is not path-checked first.
                int grid = AreaMgr.Instance.RandomAreaSpace("Room", Worker);
                list.Add(ToilGoto.GotoGrid(grid, g_emPathEndMode.OnPos));
            }

            // The idle is given -1 rather than a positive time. The episode's end comes from the
            // deadline check in OnStepJob.
            list.Add(new ToilIdle(-1f, false, "幽闭", "fadai3"));

            return list;
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
                CMD.FinishCommand(false);

            // Cleanup does not depend on Did, so interrupted and finished episodes both start the
            // cooldown.
            Worker.RemoveHealthState(g_emNpcHealthState.Demon);
            Worker.RemoveModifier("Sys_Demon");
            Worker.AddModifier("SysDemonColdDown", 1f, false);

            MsgMgr.Instance.RemoveMsg(1, Worker);
        }

        override protected void OnStepJob(float deltatime, KStateQUnit unit)
        {
            if (Worker.world.TolSecond >= overtime)
            {
                FinishJob();
            }
        }
    }
}
