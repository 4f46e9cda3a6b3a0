/*
 * Runs one idle toil whose length, animation and description come from OnInit arguments. GetDesc
 * returns that description, and the command is finished on leave if the job ran.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobIdle : JobBase
    {
        [JsonProperty]
        public float keep;
        [JsonProperty]
        public string ani;
        [JsonProperty]
        public string desc;

        public JobIdle()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // Exactly three arguments are needed, in this order: a boxed float, then two strings.
            // Fewer arguments, or other types, throw.
            keep = (float)objs[0];
            ani = (string)objs[1];
            desc = (string)objs[2];
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            return new List<ToilBase>()
            {
                new ToilIdle(keep, false, null, ani, true, 0f),
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if(Did && CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }

        public override string GetDesc()
        {
            return desc;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
