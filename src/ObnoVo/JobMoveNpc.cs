/*
 * Carries an NPC to a target cell. The worker walks to the NPC that owns the command, runs
 * ToilPickUpNpc on it, walks to the command's Target grid, and then runs ToilPickUpNpc with no
 * NPC. The command is finished on leave whatever the outcome.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobMoveNpc : JobBase
{
	protected override void OnInit(params object[] objs)
	{
	}

	protected override bool OnCheckFaildCondition()
	{
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		return new List<ToilBase>
		{
			ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, false, "前往"),
			new ToilPickUpNpc(CMD.OwnerThing as Npc),
			ToilGoto.GotoGrid((CMD as CommandMoveNpc).Target, g_emPathEndMode.Touch),
			new ToilPickUpNpc(null, true)
		};
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
		CMD.FinishCommand();
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
	}
}
