/*
 * Sends the worker to touch the building that owns the command and runs a ToilBuild on it. Once
 * the job has been done, it finishes the command when the job is left.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobBuild : JobBase
    {
        BuildingThing Building; 

        public JobBuild()
			: base()
        {

        }

        override protected void OnInit(params object[] objs)
        {
            // The owner thing must be a BuildingThing; the assertion stops here otherwise, before
            // GetToilList uses the field.
            Building = CMD.OwnerThing as BuildingThing;

            GException.G_Assert(Building != null);
        }

        override protected bool OnCheckFaildCondition()
        {
            return true;
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();
            list.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch));
            list.Add(new ToilBuild(Building));
            return list;
        }

        override protected void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            // FinishCommand is called only when the job was done, so an interrupted build leaves
            // the command open.
            if (Did)
            {
                if (CMD != null)
                    CMD.FinishCommand(false);
            }
        }
    }
}
