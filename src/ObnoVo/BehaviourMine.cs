/*
 * Turns a Mine command into a JobMine job. When the npc has no pickaxe equipped and a usable one
 * is found on the map, it returns a job to equip that pickaxe instead.
 */
using System;

namespace ObnoVo
{
	public class BehaviourMine : BehaviourBase
	{
		public BehaviourMine(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
			: base(kind, workkind, MPriority)
		{
		}

		public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
		{
			JobBase job = null;

			Command item = CommandMgr.Instance.FindCommand("Mine", npc.Key, seachr, npc);
			if (item == null)
				return job;

			// If no pickaxe is equipped and one found within 9999 fits an equip cell, a
			// JobEquipItem job is returned and the Mine command found is not used this time.
			// Without a usable pickaxe the npc mines anyway.
			if (npc.Equip.FindTool("Item_SysPickaxe") == null)
			{
				ItemThing newtool = npc.map.Things.FindItem(npc, 9999, "Item_SysPickaxe");
				if (newtool != null && npc.CheckEquipCell(newtool) != g_emEquipType.None)
				{
					Command cmd = npc.AddCommand("EquipItem", new object[] { newtool });
					job = JobMgr.Instance.CreateJob("JobEquipItem", cmd);

					return job;
				}
			}

			job = JobMgr.Instance.CreateJob("JobMine", item);

			return job;
		}
	}
}
