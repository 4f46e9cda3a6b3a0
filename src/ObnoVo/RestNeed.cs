/*
 * Rest need: falls while awake at a biome rate per level, tripled when downed or dying and scaled
 * by FatigueConsumeConstant. It stops once at or below 0 or in a coma. Level changes update
 * TakeRest, interrupt jobs at level 4 outside combat, set Fatigue moods and post message 7 on
 * rising into level 4.
 */
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// 休息
	/// </summary>
	public class RestNeed : NeedBase
	{
		BiomeNeedData NeedDef;
		public RestNeed(Npc n) : base(g_emNeedType.Rest, n)
		{
			this.NeedDef = n.map.Biomedef.Needs.Rest;
			this.Value = 100;
		}
		protected override float GetSubValue()
		{
			if (npc.IsSleeping || npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
			{
				return 0;
			}
			if (RealValue <= 0)
			{
				return 0;
			}

			if (npc.CheckHealthState(g_emNpcHealthState.Coma))
			{
				return 0;
			}
			int l = GetLevel();
			float v = NeedDef.SubSpeed[l - 1];
			if (npc.CheckHealthState(g_emNpcHealthState.Downed) || npc.CheckHealthState(g_emNpcHealthState.Dying))
			{
				v *= 3;
			}
			v *= npc.GetProperty("FatigueConsumeConstant");
			return v;
		}
		protected override void OnLevelChange(int level, int old)
		{
			var cmd = npc.AddCommandIfNotExist("TakeRest");
			cmd.WorkParam0 = level;
			// Only level 4 interrupts, and only when the current job is not this command.
			if (level >= 2 && level == 4 && npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
			{
				if (npc.FightBody == null || !npc.FightBody.IsFighting)
				{
					npc.JobEngine.InterruptJob("TakeRest");
					cmd.DebugFix(npc);
				}
			}

			// Levels 2 to 4 add Fatigue3 to Fatigue1; any other level clears the Fatigue group.
			if (level == 2)
			{
				npc.AddMood("Fatigue3");
			}
			else if (level == 3)
			{
				npc.AddMood("Fatigue2");
			}
			else if (level == 4)
			{
				npc.AddMood("Fatigue1");
			}
			else
			{
				npc.PropertyMgr.MoodData.RemoveMoodByGroup("Fatigue");
			}

			if (old < level && level >= 4&& npc.IsPlayerThing)
			{
				MsgMgr.Instance.AddMsg(7, npc);
			}
		}
	}
}
