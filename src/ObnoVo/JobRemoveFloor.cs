/*
 * Walks the worker to the command's space grid and removes the floor there, finishing the command
 * only if the job completed. OnInit asserts that the owner is a SpaceThing, which GetToilList
 * relies on when it reads space.Key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobRemoveFloor : JobBase
	{
		private SpaceThing space;

		public JobRemoveFloor()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			space = (CMD.OwnerThing as SpaceThing);
			GException.G_Assert(!(space == null), null);
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			return new List<ToilBase>
			{
				ToilGoto.GotoGrid(space.Key, g_emPathEndMode.Touch, null),
				new ToilRemoveFloor(space.Key)
			};
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				CMD.FinishCommand(false, false);
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
