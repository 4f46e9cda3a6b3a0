/*
 * Has a worker produce items at the building that owns the command. The worker reserves a work
 * space, walks to it, steps into the building and runs the making toil for the command's
 * ProduceKind. The command is finished only when Did is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobMakeItem : JobBase
{
	/// <summary>
	/// Taken from the command on init and asserted non-null; it is not serialized.
	/// </summary>
	private BuildingThing Building;

	protected override void OnInit(params object[] objs)
	{
		Building = CMD.OwnerThing as BuildingThing;
		GException.G_Assert(Building != null);
	}

	protected override bool OnCheckFaildCondition()
	{
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		CommandMakeItem commandMakeItem = CMD as CommandMakeItem;
		List<ToilBase> list = new List<ToilBase>();
		// One work-space index is shared by the lock, the walk and the jump, so all three use the
		// same slot.
		int num = Building.CheckWorkSpace();
		list.Add(new ToilLockWorkSpace(Building, num));
		list.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch, num));
		list.Add(new ToilJump2Building(Building, num));
		list.Add(new ToilMakeItem(Building, commandMakeItem.ProduceKind));
		return list;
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
