/*
 * Plans moving or setting up a building from a MoveBuilding command by clearing the target
 * footprint first. Each grid key in the target building's obstacle list is checked for a plant to
 * cut or an item to carry away. Plants are dealt with before items, and only when both lists stay
 * empty does the npc get the move or setup job itself. A single obstacle item with no free count
 * aborts the whole plan with null.
 */
using System;
using System.Collections.Generic;

namespace ObnoVo
{
	public class BehaviourMoveBuilding : BehaviourBase
	{
		public BehaviourMoveBuilding(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
			: base(kind, workkind, MPriority)
		{
		}

		public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
		{
			JobBase ret = null;

			CommandMoveBuilding cmditem = CommandMgr.Instance.FindCommand("MoveBuilding", npc.Key, seachr, npc) as CommandMoveBuilding;
			if (cmditem == null)
				return ret;

			// MoveToID names the target building; if it cannot be resolved to a BuildingThing, no
			// job is produced.
			BuildingThing thing = ThingMgr.Instance.FindThingByID(cmditem.MoveToID) as BuildingThing;
			if (thing == null)
				return ret;

			// 检查障碍物
			List<Int32> keys = thing.GetObstacleKeys();
			List<PlantThing> TriggerPlants = null;
			List<ItemThing> carryItem = null;


			for (int i = 0; i < keys.Count; i++)
			{
				// 植物
				PlantThing T = npc.map.Things.GetThingAtGrid(keys[i], g_emThingType.Plant) as PlantThing;
				// A plant counts as an obstacle only when its lock has exactly one free slot and
				// it is not ready to harvest. Any other plant falls through to the item check for
				// that grid.
				if (T != null && T.Lock.FreeCount == 1 && T.PlantState != g_emPlantState.ReadyHarvest)
				{
					if (TriggerPlants == null)
						TriggerPlants = new List<PlantThing>();

					TriggerPlants.Add(T);
				}
				else if (!thing.IsVirtualBuilding)
				{
					ItemThing item = npc.map.Things.GetItemAtGrid(keys[i]);
					if (item != null)
					{
						if (item.FreeCount > 0)
						{
							if (carryItem == null)
								carryItem = new List<ItemThing>();

							carryItem.Add(item);
						}
						else
						{
							// An item with a FreeCount of 0 or less blocks the grid, and no job of
							// any kind is returned.
							return null;
						}
					}
				}
			}

			// 先砍树
			if (TriggerPlants != null)
			{
				// Cutting needs an axe. As with the other tools, an equip job is returned first
				// when a fitting axe is found within 9999.
				if (npc.Equip.FindTool("Item_SysAxe") == null)
				{
					ItemThing newtool = npc.map.Things.FindItem(npc, 9999, "Item_SysAxe");
					if (newtool != null && npc.CheckEquipCell(newtool) != g_emEquipType.None)
					{
						Command cmd = npc.AddCommand("EquipItem", new object[] { newtool });
						ret = JobMgr.Instance.CreateJob("JobEquipItem", cmd);

						return ret;
					}
				}
				// All collected plants go into a single cut job. Carrying waits until a later
				// Check finds no plants left.
				ret = JobMgr.Instance.CreateJob("JobCutoff", null, TriggerPlants, true);
				return ret;
			}

			// 搬东西
			if (carryItem != null)
			{
				ret = JobMgr.Instance.CreateJob("JobCarryOut", null, carryItem);
				return ret;
			}

			// The same command leads to JobMoveBuilding when its owner is already a building, and
			// to JobSetupBuilding otherwise. OwnerThing is dereferenced here, so the command must
			// have an owner.
			if (cmditem.OwnerThing.ThingType == g_emThingType.Building)
				ret = JobMgr.Instance.CreateJob("JobMoveBuilding", cmditem);
			else
				ret = JobMgr.Instance.CreateJob("JobSetupBuilding", cmditem);

			return ret;
		}
	}
}
