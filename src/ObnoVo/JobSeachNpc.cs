/*
 * Walks the worker to a target NPC and idles for five seconds. On completion it unequips
 * everything on the target and finishes the command. The target is the command owner; it is
 * asserted non-null at init and saved and restored by ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobSeachNpc : JobBase
	{
		private Npc Target;

		public JobSeachNpc()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			Target = (CMD.OwnerThing as Npc);
			GException.G_Assert(!(Target == null), null);
		}

		protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
		{
			data.nP1 = Target.ID;
		}

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
			Target = (ThingMgr.Instance.FindThingByID(data.nP1) as Npc);
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			// The goto captures the target's grid key when the list is built, so the walk does not
			// follow the target if it moves afterwards.
			return new List<ToilBase>
			{
				ToilGoto.GotoGrid(Target.Key, g_emPathEndMode.Touch, null),
				new ToilIdle(5f, false, "搜索", "gain", false, 0f)
			};
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				Target.Equip.UnEquipAll(true);
				CMD.FinishCommand(false, false);
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
