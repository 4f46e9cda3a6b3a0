/*
 * Sends the worker to touch the command's target thing and then searches it. A plant gets a
 * ToilSeach, and anything else gets an idle toil. On success, a non-plant target that is still
 * valid has its bag's DropAll called, and the command is then finished.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// 搜索非角色的目标（"Seach"命令在物品、植物、建筑上）：植物按调查处理，其他目标搜出其包中的物品
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobSeachItem : JobBase
	{
		private Thing Target;

		public JobSeachItem()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			// The job must be created with a command, because the target is taken from
			// CMD.OwnerThing.
			Target = CMD.OwnerThing;
			GException.G_Assert(!(Target == null), null);
		}

		protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
		{
			// The target is saved as its ID in nP1 and looked up again by that ID after load.
			data.nP1 = Target.ID;
		}

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
			Target = ThingMgr.Instance.FindThingByID(data.nP1);
		}

		protected override bool OnCheckFaildCondition()
		{
			return Target != null && Target.IsValid;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			list.Add(ToilGoto.GotoThing(Target, g_emPathEndMode.Touch));
			if (Target is PlantThing)
			{
				list.Add(new ToilSeach(Target as PlantThing));
			}
			else
			{
				list.Add(new ToilIdle(5f, false, "搜索", "gain", false, 0f));
			}
			return list;
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				if (!(Target is PlantThing) && Target.IsValid && Target.Bag != null)
				{
					Target.Bag.DropAll();
				}
				CMD.FinishCommand(false, false);
			}
		}
	}
}
