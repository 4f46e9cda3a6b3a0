/*
 * Walks a worker off the map and then removes them. If the first init argument is true, the job
 * raids first: with a 30% chance it targets a building outside any room to set on fire. It also
 * picks an item outside rooms and outside stone boxes to lock, reach, hesitate over and carry
 * away. It then looks for a reachable cell near the map edges, falling back to the birth grid, or
 * to a digging idle when no path exists. OnToilFinish turns the Fire, RobingItem and RobItem flags
 * into a fire and messages, and OnLeaveJob destroys the worker when Did is set and releases any
 * item lock.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobLeaveMap : JobBase
{
	/// <summary>
	/// Only IDs are saved; the targets are looked up again through ThingMgr when needed.
	/// </summary>
	[JsonProperty]
	private int BuildingId;

	[JsonProperty]
	private int ItemID;

	/// <summary>
	/// Not serialized, so a reloaded job does not keep the raid setting.
	/// </summary>
	private bool Rob;

	protected override void OnInit(params object[] objs)
	{
		Rob = false;
		if (objs.Length > 0)
		{
			Rob = (bool)objs[0];
		}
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
		if (Rob)
		{
			if (World.RandomRate(0.3f))
			{
				// Each candidate passes the filter only on a further 30% roll, so the building
				// chosen is partly random.
				BuildingThing buildingThing = Worker.map.Things.FindBuilding(Worker, 20, null, 0, needworkspace: false, false, 0, 9999, (BuildingThing b) => b.AtRoom == null && World.RandomRate(0.3f));
				if (buildingThing != null)
				{
					BuildingId = buildingThing.ID;
					list.Add(ToilGoto.GotoThing(buildingThing).SetFlag("Fire"));
				}
			}
			ItemThing itemThing = Worker.map.Things.FindItem(Worker, 100, null, 0, issort: true, "_Rate", 0, 9999, (ItemThing it) => it.AtRoom == null && it.TagData.CheckTag("_StoneBox") <= 0);
			if (itemThing != null)
			{
				ItemID = itemThing.ID;
				// Carries at most 30, capped by the free stack count and the worker's carry limit;
				// for example, 50 free with a carry limit of 20 gives 20.
				int num = Mathf.Min(30, itemThing.FreeCount, Worker.GetCarryCount(itemThing.def));
				// The amount is locked before the walk; the ToilLockThing with unlock true
				// releases it just before the pickup.
				itemThing.Lock.Lock(Worker, num);
				list.Add(ToilGoto.GotoGrid(itemThing.Key, g_emPathEndMode.Touch).SetFlag("RobingItem"));
				list.Add(new ToilIdle(5f, d: false, "犹豫不决", "ksLRDL"));
				list.Add(new ToilLockThing(itemThing, num, unlock: true));
				list.Add(new ToilPickUp(itemThing, num).SetFlag("RobItem"));
			}
		}
		int num2 = 0;
		int num3 = World.RandomRange((int)((float)GridMgr.Inst.Size * 0.3f), (int)((float)GridMgr.Inst.Size * 0.6f));
		int num4 = World.RandomRange(0, 4);
		// All four passes run. Each looks for a reachable node within 3 of an edge key, and a
		// later hit overwrites num2, so the last reachable node wins.
		for (int i = 0; i < 4; i++)
		{
			int num5 = num4 + i;
			if (num5 >= 4)
			{
				num5 -= 3;
			}
			int num6 = 0;
			num6 = num5 switch
			{
				0 => GridMgr.Inst.P2Key(0, num3 + i), 
				1 => GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, num3 + i), 
				2 => GridMgr.Inst.P2Key(num3 + i, 0), 
				3 => GridMgr.Inst.P2Key(num3 + i, GridMgr.Inst.Size - 1), 
				_ => num6, 
			};
			GridMgr.Inst.DoAroundKey(num6, 3, delegate(int index, int node)
			{
				if (Worker.map.CheckPath(Worker, node, g_emPathEndMode.OnPos) > 0)
				{
					num2 = node;
					return false;
				}
				return true;
			});
		}
		if (num2 > 0)
		{
			ToilGoto item = ToilGoto.GotoGrid(num2, g_emPathEndMode.OnPos);
			list.Add(item);
			item.FogFind = false;
		}
		else
		{
			// No edge cell was reachable, so the worker returns to its birth grid if a path
			// exists, and otherwise idles 5 seconds digging.
			num2 = Worker.BornGrid;
			if (Worker.map.CheckPath(Worker, num2, g_emPathEndMode.OnPos) > 0)
			{
				ToilGoto item2 = ToilGoto.GotoGrid(num2, g_emPathEndMode.OnPos);
				list.Add(item2);
				item2.FogFind = false;
			}
			else
			{
				list.Add(new ToilIdle(5f, d: false, "挖地离开", "wakeng"));
			}
		}
		return list;
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
		if (Did)
		{
			// When Did is set, the worker is removed from the game on leaving.
			Worker.DestroySelf();
		}
		if (ItemID != 0)
		{
			// Releases any lock still held on the raided item, for example when the job stops
			// before the pickup.
			ThingMgr.Instance.FindThingByID(ItemID)?.Lock.UnLockAllByOwner(Worker);
		}
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
		if (state == g_emJobToilState.Succeeded)
		{
			if (toil.Flag == "Fire")
			{
				Thing thing = ThingMgr.Instance.FindThingByID(BuildingId);
				if (thing != null)
				{
					// Sets the fire only if the building still exists.
					Worker.map.Spread.AddFireAtKey(thing.Key, 1, false);
				}
			}
			else if (toil.Flag == "RobingItem")
			{
				MsgMgr.Instance.AddMsg(53, Worker);
			}
			else if (toil.Flag == "RobItem" && Worker.ItemInHand != null)
			{
				MsgMgr.Instance.AddMsg(44, Worker, Worker.ItemInHand.GetName());
			}
		}
	}
}
