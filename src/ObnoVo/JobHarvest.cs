/*
 * Walks a worker to a plant taken from the command and harvests it. The command is finished on
 * leave if the job ran.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobHarvest : JobBase
    {
        private PlantThing Plant;

        public JobHarvest()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            // The command's owner must be a PlantThing, which the assertion enforces. This field
            // is not serialized and is restored in OnInit.
            this.Plant = this.CMD.OwnerThing as PlantThing;
            GException.G_Assert(this.Plant != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            return new List<ToilBase>()
            {
                ToilGoto.GotoGrid(Plant.Key,g_emPathEndMode.Touch),
                new ToilHarvest(Plant)
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                this.CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
