/*
 * Command that an NPC can find only when the owning building has a walkable grid touching that
 * NPC's position, after which the base checks apply.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandAlarmbell : Command
	{
		protected override bool CouldBeFind(Npc npc)
		{
			if ((OwnerThing as BuildingThing).GetWalkAbleTouchGrid(npc.Key) == 0)
			{
				return false;
			}
			return base.CouldBeFind(npc);
		}

		protected override void OnInit(params object[] objs)
		{
			base.OnInit(objs);
		}
	}
}
