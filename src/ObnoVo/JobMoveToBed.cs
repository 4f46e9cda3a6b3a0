/*
 * Puts a worker to rest, and the job cannot be interrupted. If the command's WorkParam0 is a
 * building the worker is not already in, the worker reserves a work space there, walks to it and
 * steps in. The worker then rests, and the job ends with a ToilJump2Building that has no building.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobMoveToBed : JobBase
{
	protected override void OnInit(params object[] objs)
	{
		CantInterruptJob = true;
	}

	protected override bool OnCheckFaildCondition()
	{
		if (!Worker.CanDoAction)
		{
			return false;
		}
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		List<ToilBase> list = new List<ToilBase>();
		// Skipped when the worker is already inside that building, so resting starts at once.
		if (CMD != null && CMD.WorkParam0 is BuildingThing buildingThing && Worker.InBuilding != buildingThing)
		{
			int num = buildingThing.CheckWorkSpace();
			list.Add(new ToilLockWorkSpace(buildingThing, num));
			list.Add(ToilGoto.GotoThing(buildingThing, g_emPathEndMode.Touch, num));
			list.Add(new ToilJump2Building(buildingThing, num));
		}
		list.Add(new ToilTakeRest(true));
		list.Add(new ToilJump2Building(null, 0, true));
		return list;
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
	}

	protected override void OnEnterJob(KStateQUnit unit)
	{
		// On entry, any locks this worker holds for an EatFood command are released before the
		// base handling runs.
		Command command = Worker.CheckCommandSingle("EatFood");
		if (command != null)
		{
			command.UnLockAllByOwner(Worker);
		}
		base.OnEnterJob(unit);
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
	}
}
