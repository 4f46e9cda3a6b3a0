/*
 * Runs a "封闭" demon episode that cannot be interrupted. The worker sits in place with the "dazuo"
 * animation for 300 to 600 seconds. Entry adds the Demon health state, a Sys_Demon modifier of the
 * same duration, and a message. OnStepJob ends the job once the world clock passes overtime.
 * Leaving removes these effects and adds a SysDemonColdDown modifier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Modifier;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobDemonLoseSoul : JobBase
    {
        /// <summary>
        /// Absolute world time for the end of the episode. It is saved so that the remaining time
        /// survives a load.
        /// </summary>
        [JsonProperty]
        private float overtime;

        public JobDemonLoseSoul()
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
            // For example, TolSecond 2000 with a roll of 400 gives overtime 2400.
            float needtime = World.RandomRange(300f, 600f);
            overtime = Worker.world.TolSecond + needtime;
            Worker.AddHealthState(g_emNpcHealthState.Demon);

            var m = Worker.AddModifier("Sys_Demon", 1, false);
            m.Name = "魔(封闭)";
            m.Duration = needtime;
            MsgMgr.Instance.AddMsg(1, Worker, "封闭");
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            
            // A single idle given -1 as its time; no walk toil is added, so the worker stays on
            // its current grid.
            list.Add(new ToilIdle(-1, false, "封闭", "dazuo"));
            

            return list;
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
                CMD.FinishCommand(false);

            // This cleanup runs even when the job ends without Did being set.
            Worker.RemoveHealthState(g_emNpcHealthState.Demon);
            Worker.RemoveModifier("Sys_Demon");
            Worker.AddModifier("SysDemonColdDown", 1f, false);

            MsgMgr.Instance.RemoveMsg(1, Worker);
        }

        override protected void OnStepJob(float deltatime, KStateQUnit unit)
        {
            // This check is the only shown path that ends the episode.
            if (Worker.world.TolSecond >= overtime)
            {
                FinishJob();
            }
        }
    }
}
