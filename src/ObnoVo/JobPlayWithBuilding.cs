/*
 * Has the worker use a building for a fun activity: reserve a workspace, walk there, jump in, run
 * the fun toil, then jump out. The building comes from the first init argument and is saved and
 * restored by ID. The fun entry comes from FunID, or from the command's WorkParam1 when FunID is
 * not positive.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobPlayWithBuilding : JobBase
	{
		public int FunID;
		private BuildingThing build;

		public JobPlayWithBuilding()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			// Resetting FunID to 0 makes GetToilList fall back to WorkParam1 unless FunID is
			// assigned after init.
			FunID = 0;
			build = (objs[0] as BuildingThing);
		}

		protected override bool OnCheckFaildCondition()
		{
			// Returns false when the building is missing or no longer valid. This also covers a
			// failed ID lookup after load.
			if (build == null || !build.IsValid)
			{
				return false;
			}
			return true;
		}

		protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
		{
			if (build != null)
			{
				data.nP1 = build.ID;
			}
		}

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
			build = (ThingMgr.Instance.FindThingByID(data.nP1) as BuildingThing);
		}

		protected override List<ToilBase> GetToilList()
		{
			FunBase funBase = Worker.Fun.GetFunBase((FunID <= 0) ? ((int)CMD.WorkParam1) : FunID);
			List<ToilBase> list = new List<ToilBase>();
			// One workspace index is shared by the lock, goto and jump toils so all three target
			// the same slot.
			int num = build.CheckWorkSpace(false);
			list.Add(new ToilLockWorkSpace(build, num, false));
			list.Add(ToilGoto.GotoThing(build, g_emPathEndMode.Touch, num, false, null).SetMinDis(0.5f));
			list.Add(new ToilJump2Building(build, num, false));
			list.Add(new ToilGetFun(funBase, g_emFunLookSkyType.None));
			list.Add(new ToilJump2Building(null, 0, true));
			return list;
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
