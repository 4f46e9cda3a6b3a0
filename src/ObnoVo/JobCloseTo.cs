/*
 * Walks the worker until it touches the thing in WorkParam0 and finishes the command when that
 * succeeds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCloseTo : JobBase
    {
        Thing target;
        protected override void OnInit(params object[] objs)
        {
            target = CMD.WorkParam0 as Thing;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        /// <summary>
        /// The final GotoThing argument is true only when the target is an Npc; the workspace
        /// argument is 0.
        /// </summary>
        protected override List<ToilBase> GetToilList()
        {
            return new List<ToilBase>()
            {
                ToilGoto.GotoThing(target, g_emPathEndMode.Touch, 0, target.ThingType == g_emThingType.Npc)
            };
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
