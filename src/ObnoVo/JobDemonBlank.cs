/*
 * Runs a "茫然" demon episode that cannot be interrupted. On entry it draws a duration of 600 to
 * 1500 seconds. It adds the Demon health state and a Sys_Demon modifier for that long, and posts a
 * message. Each finished toil queues another short wander and idle, so the NPC keeps drifting
 * until OnStepJob sees the world clock pass the deadline and finishes the job. Leaving removes the
 * state, the modifier and the message, and adds a SysDemonColdDown modifier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Modifier;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobDemonBlank : JobBase
    {
        /// <summary>
        /// Absolute world time in seconds at which the episode ends. It is saved so that a reload
        /// resumes the same deadline.
        /// </summary>
        [JsonProperty]
        private float overtime;

        public JobDemonBlank()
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
            // For example, with TolSecond at 1000 and a roll of 800, overtime is 1800, and the
            // modifier also lasts 800 seconds.
            float needtime = World.RandomRange(600f, 1500f);
            overtime = Worker.world.TolSecond + needtime;
            Worker.AddHealthState(g_emNpcHealthState.Demon);

            var m = Worker.AddModifier("Sys_Demon", 1, false);
            m.Name = "魔(茫然)";
            m.Duration = needtime;

            MsgMgr.Instance.AddMsg(1, Worker, "茫然");
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            list.Add(new ToilIdle(5f, false, "茫然", "fadai2"));

            return list;
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
                CMD.FinishCommand(false);

            // This cleanup runs whether or not the job was done, so an early exit still clears the
            // Demon state and starts the cooldown.
            Worker.RemoveHealthState(g_emNpcHealthState.Demon);
            Worker.RemoveModifier("Sys_Demon");
            Worker.AddModifier("SysDemonColdDown", 1f, false);
                
            MsgMgr.Instance.RemoveMsg(1, Worker);
        }

        override protected void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Looks for a grid within r 10 (disr 2) whose PathCost is at most 4. A result of 0
            // means none was found, and only the idle toil is appended.
            int grid = Worker.map.Terrain.RandomTerrain(Worker.Key, (def, node) => { return def.PathCost <= 4; }, true, disr: 2, r: 10);
            if (grid != 0)
                AddToil(ToilGoto.GotoGrid(grid, g_emPathEndMode.OnPos));
            AddToil(new ToilIdle(5f, false, "茫然"));
        }

        override protected void OnStepJob(float deltatime, KStateQUnit unit)
        {
            // This deadline check is the only exit shown for the endless toil chain.
            if (Worker.world.TolSecond >= overtime)
            {
                FinishJob();
            }
        }
    }
}
