/*
 * Walks the worker until it touches the building that owns the command, dismantles it, and
 * finishes the command when the job completes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobDismantle : JobBase
    {
        BuildingThing Building;
        protected override void OnInit(params object[] objs)
        {
            // The command owner must be a building; OnInit asserts this.
            Building = CMD.OwnerThing as BuildingThing;
            G_Assert(Building != null);
        }
        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            return new List<ToilBase>()
            {
                ToilGoto.GotoThing(Building,g_emPathEndMode.Touch),
                new ToilDismantle(Building)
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
