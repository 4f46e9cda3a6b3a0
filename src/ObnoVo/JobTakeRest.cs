/*
 * Sends the worker to rest. When WorkParam0 is below 3 and the worker is healthy, it first heads
 * to its own valid bed. Failing that, a player Wisdom NPC tries a free shareable Sleep building
 * found by search, and then a random Room grid. Otherwise rest starts in place. Entering the job
 * releases the worker's locks on a pending EatFood command, and leaving always jumps the worker
 * out of any building.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobTakeRest : JobBase
	{
		public JobTakeRest()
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
			if ((int)CMD.WorkParam0 < 3 && Worker.HealthState == g_emNpcHealthState.Health)
			{
				Thing thing = null;
				if (Worker.MyBed != null && Worker.MyBed.IsValid)
				{
					thing = Worker.MyBed;
				}
				else if (Worker.IsPlayerThing && Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
				{
					// The search accepts only buildings with a free owner slot that
					// CanShareThisBed rates above 0.
					thing = Worker.map.Things.FindBuilding(Worker, 1000, "Sleep", 0, true, true, 0, 9999, (BuildingThing t) => t.HaveFreeOwner() && GameDefine.CanShareThisBed(t, Worker) > 0, null, false);
				}
				if (thing != null)
				{
					(thing as BuildingThing).FixBed();
				}
				// The bed is used only if it has a walkable touch grid and CheckWorkSpace(true) is
				// positive. Otherwise player Wisdom NPCs fall back to a room grid, and other NPCs
				// rest where they are.
				if (thing != null && (thing as BuildingThing).GetWalkAbleTouchGrid(Worker.Key, false, true, true) > 0 && (thing as BuildingThing).CheckWorkSpace(true) > 0)
				{
					BuildingThing buildingThing = (BuildingThing)thing;
					int num = buildingThing.CheckWorkSpace(false);
					// The slot index is queried again with false. If that returns -1, the assert
					// fires and no movement toils are added.
					if (num != -1)
					{
						list.Add(new ToilLockWorkSpace(buildingThing, num, false));
						list.Add(ToilGoto.GotoThing(thing, g_emPathEndMode.Touch, num, false, null));
						list.Add(new ToilJump2Building(buildingThing, num, false));
					}
					else
					{
						GException.G_Assert(false, "bed error");
					}
				}
				else if (Worker.IsPlayerThing && Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
				{
					int num2 = AreaMgr.Instance.RandomAreaSpace("Room", Worker, true);
					// A result of 0 means no room grid was found, and CheckKeyStayOK must also
					// accept the grid.
					if (num2 != 0 && Worker.CheckKeyStayOK(num2))
					{
						list.Add(ToilGoto.GotoGrid(num2, g_emPathEndMode.OnPos, null));
					}
				}
			}
			list.Add(new ToilTakeRest());
			return list;
		}

		protected override void OnEnterJob(KStateQUnit unit)
		{
			Command command = Worker.CheckCommandSingle("EatFood");
			if (command != null)
			{
				command.UnLockAllByOwner(Worker);
			}
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			Worker.JumpOutFromBuilding(false);
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
