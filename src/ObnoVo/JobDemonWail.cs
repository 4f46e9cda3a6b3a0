/*
 * Runs a "恸哭" demon episode lasting 200 to 600 seconds. If the worker has its own room and a path
 * to a random grid in it, it walks there first. It then idles with an animation chosen by sex.
 * Entry adds the Demon state, a Sys_Demon modifier and a message. OnStepJob finishes the job at
 * the deadline. Leaving removes these effects and adds a SysDemonColdDown modifier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Modifier;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobDemonWail : JobBase
    {
        /// <summary>
        /// Absolute world time at which the episode ends; it is saved with the job.
        /// </summary>
        [JsonProperty]
        private float overtime;

        public JobDemonWail()
			: base()
        {

        }

        /// <summary>
        /// Unlike the other demon jobs, nothing is set here, so whether the job can be interrupted
        /// is left to JobBase.
        /// </summary>
        override protected void OnInit(params object[] objs)
		{
            
        }

        override protected bool OnCheckFaildCondition()
        {
            return true;
        }

        override protected void OnEnterJob(KStateQUnit unit)
        {
            float needtime = World.RandomRange(200f, 600f);
            Worker.AddHealthState(g_emNpcHealthState.Demon);

            var m = Worker.AddModifier("Sys_Demon", 1, false);
            m.Name = "魔(恸哭)";
            m.Duration = needtime;
            overtime = Worker.world.TolSecond + needtime;
            MsgMgr.Instance.AddMsg(1, Worker, "恸哭");
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            // An NPC with no room, or with no path to the drawn grid, cries where it stands.
            if (Worker.MyRoom != null)
            {
                int grid = Worker.MyRoom.RandomGrid();
                if (Worker.map.CheckPath(Worker, grid, g_emPathEndMode.OnPos, true, true) != 0)
                    list.Add(ToilGoto.GotoGrid(grid, g_emPathEndMode.OnPos));
            }

            // Female workers use "kscry2@F"; all others use "fadai2".
            list.Add(new ToilIdle(-1f, false, "恸哭", Worker.Sex == g_emNpcSex.Female ? "kscry2@F" : "fadai2"));

            return list;
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
                CMD.FinishCommand(false);

            // This cleanup runs whether or not the job was done.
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
