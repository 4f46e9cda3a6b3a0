/*
 * Sends a worker to a building and repairs it. The building comes from the command's owner, and
 * the command is finished when the job leaves after having run.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFixBuilding : JobBase
    {
        /// <summary>
        /// This field has no JsonProperty, so under OptIn serialization it is not saved. It is set
        /// again from the command in OnInit.
        /// </summary>
        private BuildingThing Building;

        public JobFixBuilding()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            this.Building = this.CMD.OwnerThing as BuildingThing;
            // The command's owner must be a BuildingThing. Anything else fails this assertion.
            GException.G_Assert(this.Building != null);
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
                new ToilFixBuilding(Building)
            };
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // The command is finished only if the job actually ran (Did) and a command is present.
            if (Did && CMD != null)
            {
                this.CMD.FinishCommand(false);
            }
        }
    }
}
