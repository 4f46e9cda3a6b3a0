/*
 * Gets a quantity of something into a worker's bag from one of three sources, chosen by the type
 * argument: 0 an item on the map, 1 a building, 2 a terrain cell. An item is locked, reached and
 * picked straight into the bag. For a building or terrain source, the worker reaches it and runs a
 * ToilDo bound to _OnToilDo. That callback takes water stacks out of a WaterTank's bag, or adds
 * new water for any other source. The command is finished on leave only when Did is set and
 * removecmd is true.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobObtainThing : JobBase
{
	private int type;

	private ItemThing item;

	private BuildingThing building;

	private int terrain;

	private int count;

	private bool removecmd;

	/// <summary>
	/// The arguments are removecmd, type, source and count, in that order; objs[2] is read as an
	/// item, a building or a grid key depending on type.
	/// </summary>
	protected override void OnInit(params object[] objs)
	{
		type = 0;
		item = null;
		building = null;
		terrain = 0;
		count = 0;
		removecmd = (bool)objs[0];
		type = (int)objs[1];
		if (type == 0)
		{
			item = (ItemThing)objs[2];
		}
		else if (type == 1)
		{
			building = (BuildingThing)objs[2];
		}
		else if (type == 2)
		{
			terrain = (int)objs[2];
		}
		count = (int)objs[3];
	}

	protected override bool OnCheckFaildCondition()
	{
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		int num = count;
		List<ToilBase> list = new List<ToilBase>();
		if (type == 0)
		{
			// Takes at most the free count; for example, asking for 10 from a stack with 6 free
			// takes 6.
			num = Mathf.Min(count, item.FreeCount);
			list.Add(new ToilLockThing(item, num));
			ToilGoto toilGoto = ToilGoto.GotoThing(item);
			list.Add(toilGoto);
			toilGoto.SetFogFind();
			list.Add(new ToilLockThing(item, num, unlock: true));
			list.Add(new ToilPickUp(item, num, 0, tobag: true));
		}
		else
		{
			int num2 = 0;
			// Work time for the ToilDo: 10 by default, 2 for a WaterTank.
			float maxWorkToday = 10f;
			List<ItemThing> list2 = null;
			if (type == 1)
			{
				num2 = building.CheckWorkSpace();
				// A building source must have a free work space.
				GException.G_Assert(num2 > 0);
				if (building.def.Name == "WaterTank")
				{
					maxWorkToday = 2f;
					int findCountTotal2;
					list2 = building.Bag.FindItem("Item_Water", num, out findCountTotal2);
					GException.G_Assert(list2 != null);
					// When the found total is positive, num becomes the request minus that total,
					// and the same remainder caps the locks below; for example, wanting 10 with 4
					// found gives 6.
					int num3 = num;
					if (findCountTotal2 > 0)
					{
						num3 -= findCountTotal2;
					}
					num = num3;
					// Locks each found stack's free count until the remainder reaches zero.
					for (int i = 0; i < list2.Count; i++)
					{
						int num4 = Mathf.Min(list2[i].FreeCount, num3);
						list.Add(new ToilLockThing(list2[i], num4));
						num3 -= num4;
						if (num3 <= 0)
						{
							break;
						}
					}
				}
				list.Add(new ToilLockWorkSpace(building, num2));
			}
			if (type == 2)
			{
				ToilGoto toilGoto2 = ToilGoto.GotoGrid(terrain, g_emPathEndMode.Touch);
				list.Add(toilGoto2);
				toilGoto2.SetFogFind();
			}
			if (type == 1)
			{
				ToilGoto toilGoto3 = ToilGoto.GotoThing(building, g_emPathEndMode.Touch, num2);
				list.Add(toilGoto3);
				toilGoto3.SetFogFind();
				list.Add(new ToilJump2Building(building, num2));
			}
			List<int> list4 = null;
			// Only the WaterTank path produces stacks; their IDs go to the ToilDo as P1, and
			// otherwise P1 wraps null.
			if (list2 != null)
			{
				list4 = new List<int>();
				foreach (ItemThing item in list2)
				{
					list4.Add(item.ID);
				}
			}
			list.Add(new ToilDo("_OnToilDo", maxWorkToday, "打水", "gain")
			{
				P1 = ExParam.Create(list4),
				P2 = ExParam.Create(num)
			});
		}
		return list;
	}

	/// <summary>
	/// Static callback for the ToilDo. For a WaterTank it unlocks each listed stack, splits off the
	/// unlocked amount and moves it into the bag until P2's count is covered. Otherwise it adds P2
	/// water to the bag by way of the worker's hand.
	/// </summary>
	public static void _OnToilDo(ToilDo data, bool did)
	{
		Npc npc = data.npc;
		JobObtainThing jobObtainThing = data.Job as JobObtainThing;
		if (jobObtainThing.type == 1 && jobObtainThing.building.def.Name == "WaterTank")
		{
			List<int> otherValue = data.P1.GetOtherValue<List<int>>();
			int num = data.P2.Get<int>();
			for (int i = 0; i < otherValue.Count; i++)
			{
				Thing thing = ThingMgr.Instance.FindThingByID(otherValue[i]);
				// The amount released by UnLockAllByOwner is the amount split off and taken.
				int num2 = thing.Lock.UnLockAllByOwner(data.npc);
				ItemThing itemThing = (thing as ItemThing).Split(num2);
				npc.PickItem(itemThing);
				npc.MoveItemInHand2Bag();
				num -= num2;
				if (num <= 0)
				{
					break;
				}
			}
		}
		else
		{
			ItemThing itemThing2 = npc.Bag.AddItem("Item_Water", data.P2.Get<int>());
			npc.PickItem(itemThing2);
			npc.MoveItemInHand2Bag();
		}
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
		if (Did && CMD != null && removecmd)
		{
			CMD.FinishCommand();
		}
	}
}
