/*
 * Sends a worker off the map to explore and then brings them back. GetToilList builds a flight to
 * a reachable cell near a random map edge, flagged Leave, followed by an idle with no set length,
 * flagged Back. OnToilFinish hands the worker to the place explore system when Leave succeeds.
 * When Back succeeds, it queues a return trip flagged Backing. OnToilBegin and OnStepJob share the
 * backing and point fields to decide when the job ends: a plain return ends once the worker is
 * inside the activity scope, while a return with award items runs until its drop-off walk is done.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobLeave2Explore : JobBase
{
	/// <summary>
	/// Set when a toil flagged Backing begins; it is saved with the job, so a reload keeps the
	/// return state.
	/// </summary>
	[JsonProperty]
	private bool backing;

	/// <summary>
	/// True when the return heads for a drop-off building instead of a random cell, which stops
	/// OnStepJob from ending the job early.
	/// </summary>
	[JsonProperty]
	private bool point;

	protected override void OnInit(params object[] objs)
	{
		CantInterruptJob = true;
		backing = false;
		point = false;
	}

	protected override bool OnCheckFaildCondition()
	{
		return true;
	}

	protected override void OnAfterLoad(SL_Job data)
	{
	}

	protected override List<ToilBase> GetToilList()
	{
		List<ToilBase> list = new List<ToilBase>();
		int num = 0;
		// Random offset along an edge between 30% and 60% of the grid size; for example, Size 100
		// gives roughly 30 to 60.
		int num2 = World.RandomRange((int)((float)GridMgr.Inst.Size * 0.3f), (int)((float)GridMgr.Inst.Size * 0.6f));
		int num3 = World.RandomRange(0, 4);
		for (int i = 0; i < 4; i++)
		{
			// The side index wraps by subtracting 3, so a start of 2 visits sides 2, 3, 1, 2. Each
			// pass overwrites num, so the key kept is the one from the last pass.
			int num4 = num3 + i;
			if (num4 >= 4)
			{
				num4 -= 3;
			}
			int num5 = 0;
			num5 = num4 switch
			{
				0 => GridMgr.Inst.P2Key(0, num2 + i), 
				1 => GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, num2 + i), 
				2 => GridMgr.Inst.P2Key(num2 + i, 0), 
				3 => GridMgr.Inst.P2Key(num2 + i, GridMgr.Inst.Size - 1), 
				_ => num5, 
			};
			num = num5;
		}
		// Zero means no edge key was produced, so the Leave flight is not added.
		if (num > 0)
		{
			// Scans within 25 of the edge key; the callback keeps the first node the worker can
			// path to and returns false to end the scan.
			GridMgr.Inst.DoAroundKey(num, 25, delegate(int index, int node)
			{
				if (Worker.map.CheckPath(Worker, node, g_emPathEndMode.OnPos) > 0)
				{
					num = node;
					return false;
				}
				return true;
			});
			ToilGoto toilGoto = ToilGoto.GotoGrid(num, g_emPathEndMode.OnPos);
			toilGoto.justfly = true;
			toilGoto.SetFlag("Leave");
			list.Add(toilGoto);
			toilGoto.FogFind = false;
		}
		// While this idle is current and the worker is not hidden, OnStepJob calls
		// LeaveMapExplore.
		list.Add(new ToilIdle(-1f, d: false, "历练", null).SetFlag("Back"));
		return list;
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
		Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
		if (Worker.DropAllAwardItem())
		{
			MsgMgr.Instance.AddMsg(48, Worker, null, Worker.Key);
		}
	}

	protected override void OnEnterJob(KStateQUnit unit)
	{
		Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT, 1);
	}

	protected override void OnStepJob(float dt, KStateQUnit unit)
	{
		// Only a plain return (point false) ends here, once the worker is back inside the activity
		// scope.
		if (!point && backing && Worker.map.IsInActivityScope(Worker.Key))
		{
			FinishJob();
			Worker.PropertyMgr.BodyData.CheckWaitDie();
			return;
		}
		ToilBase curToil = GetCurToil();
		if (curToil != null && curToil.Flag == "Back" && !Worker.IsHide)
		{
			Worker.LeaveMapExplore();
		}
	}

	protected override void OnToilBegin(ToilBase toil)
	{
		if (toil.Flag == "Backing")
		{
			backing = true;
		}
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
		if (state != g_emJobToilState.Succeeded)
		{
			return;
		}
		if (toil.Flag == "Leave")
		{
			// Leave succeeded at the edge: the worker enters exploration, is registered with the
			// command's place, and the command is completed, so only the Back toil remains.
			Worker.EnterMapExplore();
			CommandGoMapExplore commandGoMapExplore = CMD as CommandGoMapExplore;
			PlacesMgr.Instance.AddNpcMapExplore(Worker, commandGoMapExplore.place);
			NeedCMD = false;
			commandGoMapExplore.FinishCommand();
		}
		else
		{
			if (!(toil.Flag == "Back"))
			{
				return;
			}
			bool flag = true;
			// Drains 10% to 30% of max Ling; for example, MaxLing 200 with a roll of 0.2 adds -40.
			Worker.AddLing((0f - Worker.MaxLing) * World.RandomRange(0.1f, 0.3f));
			if (Worker.AwardItems != null && Worker.AwardItems.Count > 0)
			{
				BuildingThing buildingThing = Worker.map.Things.FindBuilding(Worker, 9999, null, 0, needworkspace: false, true, 0, 9999, null, "ExploreBackPlace");
				if (buildingThing != null)
				{
					ToilGoto toilGoto = ToilGoto.GotoGrid(buildingThing.Key, g_emPathEndMode.Touch, "放下收获");
					toilGoto.SetFlag("Backing");
					AddToil(toilGoto);
					point = true;
					toilGoto.FogFind = false;
					return;
				}
			}
			if (flag)
			{
				// With no drop-off building, the worker flies to a random walkable cell in the
				// life area, falling back to a walkable cell within 5 of it.
				int num = Worker.map.GetRandomWalkAbleKeyinLifeArea();
				if (!Worker.map.CheckGridWalkAble(num))
				{
					num = Worker.map.GetWalkableAround(num, 5);
				}
				ToilGoto toilGoto2 = ToilGoto.GotoGrid(num, g_emPathEndMode.Immediately);
				toilGoto2.justfly = true;
				toilGoto2.SetFlag("Backing");
				AddToil(toilGoto2);
				toilGoto2.FogFind = false;
			}
		}
	}
}
