/*
 * Plays a three-second exchange with another NPC. Without fight it is a talk idle with a random
 * gesture. With fight the worker first walks to touch the target, then plays a random attack
 * animation. The target and the fight flag come from the init arguments, and the target is saved
 * and restored by ID. The check returns false once the target is invalid, dead or unable to act.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobTalk : JobBase
	{
		private Npc target;

		private bool fight;

		/// <summary>
		/// ksXL is listed five times, which makes it the most likely gesture pick.
		/// </summary>
		private static List<string> anisM = new List<string>
		{
			"kskd",
			"ksYH",
			"ksjujue",
			"ksLRDL",
			"ksXL",
			"ksXL",
			"ksXL",
			"ksXL",
			"ksXL"
		};

		private static List<string> anisF = new List<string>
		{
			"kskd",
			"ksYH",
			"ksjujue",
			"ksLRDL",
			"ksXL",
			"ksXL",
			"ksXL",
			"ksXL",
			"ksXL",
			"kssq@F",
			"kscry1@F",
			"kshx1@F"
		};

		private static List<string> fightanis = new List<string>
		{
			"kszdjidao1",
			"kszdpugong2",
			"kszdpugong3",
			"kszdpugong1",
			"kszdpugong4"
		};

		public JobTalk()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			target = (objs[0] as Npc);
			// objs[1] must be a boxed bool, otherwise the cast throws.
			fight = (bool)objs[1];
			GException.G_Assert(!(target == null), null);
		}

		protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
		{
			data.nP1 = target.ID;
		}

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
			target = (ThingMgr.Instance.FindThingByID(data.nP1) as Npc);
		}

		protected override bool OnCheckFaildCondition()
		{
			if (!target.IsValid || target.IsDeath || !target.CanDoAction)
			{
				return false;
			}
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			if (!fight)
			{
				if (Worker.Sex == g_emNpcSex.Female)
				{
					list.Add(new ToilIdle(3f, false, "交流", anisF[World.RandomRange(0, anisF.Count)], false, 0f));
				}
				else
				{
					list.Add(new ToilIdle(3f, false, "交流", anisM[World.RandomRange(0, anisM.Count)], false, 0f));
				}
			}
			else
			{
				list.Add(ToilGoto.GotoThing(target, g_emPathEndMode.TouchOnly, 0, true, null));
				list.Add(new ToilIdle(3f, false, "打架", fightanis[World.RandomRange(0, fightanis.Count)], false, 0f));
			}
			return list;
		}

		protected override void OnEnterJob(KStateQUnit unit)
		{
			// The worker faces the target once, on entering the job.
			Worker.view.Face2Pos(target.ViewPos, true);
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
