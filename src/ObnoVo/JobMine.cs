/*
 * Walks a worker to touch the mine plant that owns the command, runs the mining toil, and finishes
 * the command when Did is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobMine : JobBase
{
	private PlantThing Mine;

	protected override void OnInit(params object[] objs)
	{
		// Asserted non-null; it is not serialized, so it is set from the command on each init.
		Mine = CMD.OwnerThing as PlantThing;
		GException.G_Assert(Mine != null);
	}

	protected override bool OnCheckFaildCondition()
	{
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		return new List<ToilBase>
		{
			ToilGoto.GotoGrid(Mine.Key, g_emPathEndMode.Touch),
			new ToilMine(Mine)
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
