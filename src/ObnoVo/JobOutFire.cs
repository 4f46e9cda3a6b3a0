/*
 * Sends the worker to put out the fire at the command's grid, and can first take water from a
 * building (WorkParam2 1) or from a terrain grid (WorkParam2 2). OnInit copies the command
 * parameters into fields, and GetToilList builds the toil sequence from them. OnToilBegin sets
 * outfiring when the idle toil tagged "ing" starts, and OnLeaveJob decides the outcome. OnEnterJob
 * raises MoveSpeed by 0.3 and OnLeaveJob lowers it by the same 0.3, so the two calls must stay
 * paired. Only outfiring is serialized; the other fields are refilled from the command in OnInit.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobOutFire : JobBase
	{
		private BuildingThing building;
		private int where;
		private int terrainkey;

		[JsonProperty]
		private bool outfiring;

		public JobOutFire()
		{
		}

		/// <summary>
		/// The fields are reset before they are read, so a reused instance keeps no building or
		/// terrain key from an earlier command. Any WorkParam2 other than 1 or 2 leaves both unset.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			building = null;
			where = 0;
			terrainkey = 0;
			where = (int)CMD.WorkParam2;
			if (where == 1)
			{
				building = (BuildingThing)CMD.WorkParam1;
			}
			else if (where == 2)
			{
				terrainkey = (int)CMD.WorkParam1;
			}
		}

		/// <summary>
		/// Until the fire toil starts this returns true. After outfiring is set, a building-sourced
		/// job returns the building's IsValid, so a removed water building makes the check return
		/// false.
		/// </summary>
		protected override bool OnCheckFaildCondition()
		{
			if (outfiring)
			{
				if (where == 1)
				{
					return building.IsValid;
				}
				return true;
			}
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			// Workspace index from CheckWorkSpace, shared by the lock, goto and jump toils so they
			// all target the same slot. It stays 0 when no building is used.
			int num = 0;
			if (where == 1)
			{
				num = building.CheckWorkSpace(false);
				list.Add(new ToilLockWorkSpace(building, num, false));
				list.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, num, false, null));
				list.Add(new ToilJump2Building(building, num, false));
			}
			if (where == 2)
			{
				list.Add(ToilGoto.GotoGrid(terrainkey, g_emPathEndMode.Touch, null));
			}
			if (where == 1 || where == 2)
			{
				list.Add(new ToilDo("_OnToilDo", 2f, "打水", "assemble"));
				list.Add(new ToilJump2Building(building, num, true));
			}
			list.Add(ToilGoto.GotoGrid(CMD.GridKey, g_emPathEndMode.TouchOnly, null));
			// With a water source the idle lasts 0.5 s. Without one it lasts 15 / (efficiency ×
			// DisasterFightingSpeed), capped at 5 s. For example, 1.5 and 1 give 10, which is
			// capped to 5, while 2 and 2 give 3.75.
			list.Add(new ToilIdle((where != 0) ? 0.5f : Mathf.Min(5f, 15f / (Worker.GetWorkEfficiency(this) * Worker.GetProperty("DisasterFightingSpeed"))), false, "灭火", (Worker.Rank == g_emNpcRank.Disciple) ? "OutFireD" : "kszdpugong2", false, 0f).SetFlag("ing"));
			return list;
		}

		/// <summary>
		/// ToilDo callback named above. It passes 5 to the OutFireCount flag, and OnLeaveJob later
		/// passes -1 for jobs that fetched water.
		/// </summary>
		public static void _OnToilDo(ToilDo data, bool did)
		{
			data.npc.AddSpecialFlag(g_emNpcSpecailFlag.OutFireCount, 5);
		}

		protected override void OnEnterJob(KStateQUnit unit)
		{
			Worker.PropertyMgr.ModifierProperty("MoveSpeed", 0f, 0.3f, 0f, 0f);
			base.OnEnterJob(unit);
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			// The outcome applies only when the job completed and the command still exists. The
			// MoveSpeed reset at the end runs in every case.
			if (Did && CMD != null)
			{
				// Disciples always succeed. They start a 60-second DOutFire cooldown only if the
				// previous one has expired, then pass 0 to AddFireAtKey for the fire grid and for
				// every grid within radius 3.
				if (Worker.Rank == g_emNpcRank.Disciple)
				{
					if (Worker.DOutFire - Worker.world.TolSecond < 0f)
					{
						Worker.DOutFire = Worker.world.TolSecond + 60f;
					}
					Worker.map.Spread.AddFireAtKey(CMD.GridKey, 0, false);
					CMD.FinishCommand(false, false);
					List<int> aroundGrid = GridMgr.Inst.GetAroundGrid(CMD.GridKey, 3, false);
					foreach (int key in aroundGrid)
					{
						Worker.map.Spread.AddFireAtKey(key, 0, false);
					}
				}
				else
				{
					// The success chance is 1 unless the worker had no water source (where 0), in
					// which case DisasterFightingSuccessChance is used.
					float num = 1f;
					if (where > 0 && where < 4)
					{
						Worker.AddSpecialFlag(g_emNpcSpecailFlag.OutFireCount, -1);
					}
					if (where == 0)
					{
						num = Worker.GetProperty("DisasterFightingSuccessChance");
					}
					// On success, each radius-1 neighbour that still has fire spread power and a
					// path gets its own OutFire command, so the fire is chased grid by grid. When
					// where is 4, the neighbours are cleared directly instead.
					if (World.RandomRate(num))
					{
						CMD.FinishCommand(false, false);
						Worker.map.Spread.AddFireAtKey(CMD.GridKey, 0, false);
						List<int> aroundGrid2 = GridMgr.Inst.GetAroundGrid(CMD.GridKey, 1, false);
						foreach (int item in aroundGrid2)
						{
							if (where == 4)
							{
								Worker.map.Spread.AddFireAtKey(item, 0, false);
							}
							else if (Worker.map.Spread.GetSpreadPower(item, g_emSpreadKind.Fire) > 0 && Worker.map.CheckPath(Worker, item, g_emPathEndMode.OnPos, false, true) > 0)
							{
								CommandMgr.Instance.AddSingleCMD("OutFire", item, new object[0]);
							}
						}
					}
					else
					{
						// On failure the worker is scalded. Scald3 overrides at 20%, otherwise
						// Scald2 at 50%, otherwise Scald1, giving 20%, 40% and 40%. Severity is
						// random between 0.3 and 0.8.
						string ruleID = "Scald1";
						if (World.RandomRate(0.5f))
						{
							ruleID = "Scald2";
						}
						if (World.RandomRate(0.2f))
						{
							ruleID = "Scald3";
						}
						NpcBodyData.NpcDamage npcDamage = Worker.PropertyMgr.BodyData.RandomDamage(World.RandomRange(0.3f, 0.8f), ruleID, g_emBodyPartKind.Flesh);
						if (npcDamage != null)
						{
							npcDamage.From = "灭火失败";
						}
					}
				}
			}
			Worker.PropertyMgr.ModifierProperty("MoveSpeed", 0f, -0.3f, 0f, 0f);
		}

		protected override void OnToilBegin(ToilBase toil)
		{
			if (toil.Flag == "ing")
			{
				// Because outfiring is serialized, the building check it enables in
				// OnCheckFaildCondition still holds after a save.
				outfiring = true;
				NpcMgr.Instance.TriggerNpcStory("OutFire", Worker, null, null, false, false);
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
