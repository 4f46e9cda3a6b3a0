/*
 * Runs a generic action described by a CommandSimpleAction. The worker walks to the owner, either
 * through a reserved workspace on a building or to a grid touching the owner. It then idles for Dt
 * seconds with the command's text and an animation, and applies the effect chosen by Flag. For
 * non-workspace owners the walk is added late: a 0.1 s idle tagged GoThing finishes, and
 * OnToilFinish appends the goto. Command locking and unlocking happen only when MaxDid is
 * positive.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobSimpleAction : JobBase
	{

		/// <summary>
		/// Picks the animation. For Bury it returns ketou when the buried NPC is older than the
		/// worker, is of the Wisdom race type, and either the worker is not a disciple or the
		/// target also is; otherwise ksXL. For God it returns dazuo once the practice stage is
		/// above 0, else ketou. Any other flag uses the command's Ani.
		/// </summary>
		private string GetAni()
		{
			CommandSimpleAction commandSimpleAction = CMD as CommandSimpleAction;
			if (commandSimpleAction.Flag == "Bury")
			{
				Npc target = ThingMgr.Instance.FindThingByID(commandSimpleAction.P1.Get<int>()) as Npc;
				return (target.Age > Worker.Age && target.Race.RaceType == g_emNpcRaceType.Wisdom && (Worker.Rank != g_emNpcRank.Disciple || target.Rank == g_emNpcRank.Disciple)) ? "ketou" : "ksXL";
			}
			if (commandSimpleAction.Flag == "God")
			{
				return (Worker.PropertyMgr.Practice.LogicStage > 0) ? "dazuo" : "ketou";
			}
			return commandSimpleAction.Ani;
		}

		protected override List<ToilBase> GetToilList()
		{
			CommandSimpleAction commandSimpleAction = CMD as CommandSimpleAction;
			List<ToilBase> list = new List<ToilBase>();
			// If the building's workspace index is not positive, the lock and jump are skipped,
			// but the goto still runs with that index.
			if (commandSimpleAction.WorkSpace && commandSimpleAction.OwnerThing is BuildingThing)
			{
				BuildingThing buildingThing = commandSimpleAction.OwnerThing as BuildingThing;
				int num = buildingThing.CheckWorkSpace(false);
				if (num > 0)
				{
					list.Add(new ToilLockWorkSpace(buildingThing, num, false));
				}
				list.Add(ToilGoto.GotoThing(buildingThing, g_emPathEndMode.Touch, num, false, null));
				if (num > 0)
				{
					list.Add(new ToilJump2Building(buildingThing, num, false));
				}
			}
			else
			{
				// Placeholder idle. When it finishes, OnToilFinish adds the real goto, with the
				// touch grid chosen from where the worker stands at that moment.
				list.Add(new ToilIdle(0.1f, false, null, null, false, 0f).SetFlag("GoThing"));
			}
			list.Add(new ToilIdle(commandSimpleAction.Dt, false, commandSimpleAction.Dec, GetAni(), false, 0f).SetFlag("Begin"));
			return list;
		}

		/// <summary>
		/// Asks the map for a walkable grid touching okey as seen from the worker. If the result is
		/// 0 or less, okey itself is returned.
		/// </summary>
		public int GetWalkAbleTouchGrid(int okey)
		{
			int walkAbleTouchGrid = Worker.map.GetWalkAbleTouchGrid(Worker.Key, okey, true);
			if (walkAbleTouchGrid <= 0)
			{
				walkAbleTouchGrid = okey;
			}
			return walkAbleTouchGrid;
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				CommandSimpleAction commandSimpleAction = CMD as CommandSimpleAction;
				// NpcDid runs for every completed action, before the flag-specific effect.
				commandSimpleAction.NpcDid(Worker);
				if (commandSimpleAction.Flag == "ThingStory")
				{
					// ThingStory: P1 indexes the owner's StoryBnts. The random seed is set to the
					// owner's ID before the story selection, so the same thing rolls the same way.
					// The callback reseeds randomly. An empty Place becomes _InMap, and StoryCMD
					// is cleared afterwards.
					MenuData menuData = commandSimpleAction.OwnerThing.def.StoryBnts[commandSimpleAction.P1.Get<int>()];
					World.SetRandomSeed(commandSimpleAction.OwnerThing.ID);
					string story = menuData.Story;
					Npc worker = Worker;
					string place = string.IsNullOrEmpty(menuData.Place) ? "_InMap" : menuData.Place;
					SecretData data = new SecretData
					{
						Bind = commandSimpleAction.OwnerThing.ID
					};
					MapStoryMgr.Instance.TriggerStorySelection(story, worker, place, data, delegate(bool jump)
					{
						World.SetRandomSeed(UnityEngine.Random.Range(-9999999, 9999999));
					});
					commandSimpleAction.OwnerThing.StoryCMD = 0;
				}
				else if (commandSimpleAction.Flag == "Sacrificial")
				{
					Worker.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_SACRIFICIAL, 1);
				}
				else if (commandSimpleAction.Flag == "ZhenOpen")
				{
					BuildingHelperZhen buildingHelperZhen = (CMD.OwnerThing as BuildingThing).Helper as BuildingHelperZhen;
					buildingHelperZhen.Open();
				}
				else if (commandSimpleAction.Flag == "ZhenClose")
				{
					BuildingHelperZhen buildingHelperZhen2 = (CMD.OwnerThing as BuildingThing).Helper as BuildingHelperZhen;
					buildingHelperZhen2.Close();
				}
				else if (commandSimpleAction.Flag == "NeedTeach")
				{
					ShowTeach();
				}
				else if (commandSimpleAction.Flag == "DrewWater")
				{
					Worker.map.DropItems("Item_Water", null, 60, Worker.Key, true, true, 0f, -1f, false);
				}
				else if (commandSimpleAction.Flag == "Alarmbell")
				{
					// Alarmbell queues an Alarmbell command on the bell and interrupts the job of
					// each active player NPC that is not a disciple, then shows an effect at the
					// bell's view position.
					CMD.OwnerThing.AddCommand("Alarmbell", new object[0]);
					List<Npc> playerActiveNpcs = Worker.map.Things.GetPlayerActiveNpcs();
					{
						foreach (Npc npc in playerActiveNpcs)
						{
							if (npc.Rank != g_emNpcRank.Disciple)
							{
								npc.JobEngine.InterruptJob("Alarmbell", true);
							}
						}
					}
					EffectPool.Instance.GetEffect(100004, CMD.OwnerThing.ViewPos, 5f, false);
				}
				else if (commandSimpleAction.Flag == "Firecracker")
				{
					BuildingThing buildingThing = CMD.OwnerThing as BuildingThing;
					BuildingHelperFirecracker buildingHelperFirecracker = buildingThing.Helper as BuildingHelperFirecracker;
					buildingHelperFirecracker.TurnOn(false);
				}
			}
		}

		/// <summary>
		/// Teaching progress is kept in the teacher NPC's TeachFlag as negative steps -1 to -4, and
		/// any value of -4 or below always gets a random teacher line. The branches are checked in
		/// order: no Bonfire, no MaterialWorkPlace, no Room area. For example, flag -2 with both
		/// buildings present but no Room shows lesson 10002 and stores -3.
		/// </summary>
		private void ShowTeach()
		{
			Npc npc = CMD.OwnerThing as Npc;
			int num = npc.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag);
			if (num <= -4)
			{
				Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetRandomTeacher(), null);
				return;
			}
			if (Worker.world.Warehouse.GetBuildingCount("Bonfire") == 0 && num < 2)
			{
				Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetTeacherData(10000), null);
				npc.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -1);
				return;
			}
			if (Worker.world.Warehouse.GetBuildingCount("MaterialWorkPlace") == 0 && num < 3)
			{
				Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetTeacherData(10001), null);
				npc.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -2);
				return;
			}
			if (!AreaMgr.Instance.CheckArea((AreaBase a) => a.def.Name == "Room") && num < 4)
			{
				Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetTeacherData(10002), null);
				npc.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -3);
				return;
			}
			if (num == 4)
			{
				Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetTeacherData(10005), null);
				npc.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -4);
				return;
			}
			Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetRandomTeacher(), null);
		}

		protected override void OnToilBegin(ToilBase toil)
		{
			CommandSimpleAction commandSimpleAction = CMD as CommandSimpleAction;
			// The worker turns to face the owner at the start of the main idle, and only on the
			// non-workspace path.
			if (toil.Flag == "Begin" && !commandSimpleAction.WorkSpace)
			{
				Worker.view.Face2Pos(CMD.OwnerThing.Pos, true);
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
			// Runs once the GoThing placeholder ends. The goto stops a random 0 to 0.5 short of
			// the touch grid, so several workers do not stack on one spot.
			if (toil.Flag == "GoThing")
			{
				int walkAbleTouchGrid = GetWalkAbleTouchGrid(CMD.OwnerThing.Key);
				AddToil(ToilGoto.GotoGrid(walkAbleTouchGrid, g_emPathEndMode.OnPos, null).SetMoveLock(true).SetMinDis(World.RandomRange(0f, 0.5f)));
			}
		}

		public JobSimpleAction()
		{
		}

		protected override void OnInit(params object[] objs)
		{
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		/// <summary>
		/// Lock and unlock share the same MaxDid guard, so they are either both applied or both
		/// skipped.
		/// </summary>
		protected override void LockCommand()
		{
			if ((CMD as CommandSimpleAction).MaxDid > 0)
			{
				base.LockCommand();
			}
		}

		protected override void UnLockCommand()
		{
			if ((CMD as CommandSimpleAction).MaxDid > 0)
			{
				base.UnLockCommand();
			}
		}
	}
}
