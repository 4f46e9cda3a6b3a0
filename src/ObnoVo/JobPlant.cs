/*
 * Moves the worker onto the command owner's grid and plants the def named by the CommandPlant
 * there, cutting any plant already on that grid first. The existing plant is locked before the
 * walk and again after arrival, before ToilCutoff. The command is finished only when the job
 * completed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobPlant : JobBase
	{
		public JobPlant()
		{
		}

		protected override void OnInit(params object[] objs)
		{
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			// The existing plant is looked up once, when the list is built, so a plant that
			// appears during the walk is not cut.
			Thing thingAtGrid = CMD.OwnerThing.map.Things.GetThingAtGrid(CMD.OwnerThing.Key, g_emThingType.Plant);
			if (thingAtGrid != null)
			{
				list.Add(new ToilLockThing(thingAtGrid, 1, false, null));
			}
			list.Add(ToilGoto.GotoGrid(CMD.OwnerThing.Key, g_emPathEndMode.OnPos, null).SetMoveLock(true));
			if (thingAtGrid != null)
			{
				list.Add(new ToilLockThing(thingAtGrid, 1, true, null));
				list.Add(new ToilCutoff((PlantThing)thingAtGrid, true));
			}
			// The cast assumes the command is a CommandPlant, and its PlantName selects the def
			// passed to ToilPlant.
			CommandPlant commandPlant = CMD as CommandPlant;
			ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Plant, commandPlant.PlantName);
			list.Add(new ToilPlant((SpaceThing)CMD.OwnerThing, def));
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
