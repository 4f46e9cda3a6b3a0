/*
 * Defines a command job that plans no toils. It finishes its command on leave, if it ran.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobGetFun : JobBase
    {
        public JobGetFun()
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
            // Returns an empty list, so this job queues no toils.
            List<ToilBase> result = new List<ToilBase>();

            return result;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Finishing requires the job to have run (Did) and a command to exist.
            if (Did && CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
