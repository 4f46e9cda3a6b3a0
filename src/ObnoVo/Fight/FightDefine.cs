/*
 * Holds the fight system's fixed lookup data and small helpers. Skill target selectors are keyed
 * by name, and some carry a scoring function that rates a candidate FightBody against the caster.
 * Alongside them sit the weapon hit-sound paths, the base magic-treasure property values and the
 * display formats for those properties. FitFightRelation filters targets by camp, GetHitSound
 * picks a random sound for a weapon kind, and GetSkillDesc builds a skill's tooltip text. It reads
 * the skill from FightMgr.Instance and looks its selector up in SelectHelpers, so the skill
 * template must be loaded first.
 */
using System.Collections.Generic;
using System;
using ObnoVo.Modifier;
using ObnoVo;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
namespace ObnoVo.Fight
{
	public class FightDefine
	{
		/// <summary>
		/// Describes one way a skill picks its target: a display label, the target type, and an
		/// optional scoring function.
		/// </summary>
		public class SelectHelper
		{
			public string Desc;
			public g_emFightSkillTargetType Type;
			/// <summary>
			/// Takes the caster then the candidate; 0 means the candidate is excluded. Entries
			/// without a scorer leave this null, so callers must check before invoking.
			/// </summary>
			public Func<FightBody, FightBody, float> Con;
		}

		/// <summary>
		/// Keyed by the string stored in FightSkillDef.SelectType; GetSkillDesc and
		/// SkillRandomMechine index it directly, so every SelectType used by a skill must be a key
		/// here.
		/// </summary>
		public static Dictionary<string, SelectHelper> SelectHelpers = new Dictionary<string, SelectHelper>{ 
			{
				"Self",
				new SelectHelper{ Type = g_emFightSkillTargetType.Self, Desc = "自己" }
			},
		    {
				"Target",
				new SelectHelper{ Type = g_emFightSkillTargetType.Target, Desc = "默认目标" }
			},
		    {
				"SelectThing",
				new SelectHelper{ Type = g_emFightSkillTargetType.Thing, Desc = "手选单位" }
			},
		    {
				"SelectPoint",
				new SelectHelper{ Type = g_emFightSkillTargetType.Point, Desc = "手选目标点" }
			},
		    {
				"SelectArea",
				new SelectHelper{ Type = g_emFightSkillTargetType.Area, Desc = "手选目标范围" }
			},
			{
				"AllNpc",new SelectHelper{
					Type = g_emFightSkillTargetType.AllNpc,
					Desc = "所有可见目标",
					Con = (FightBody m, FightBody t) =>
		        	{
		            // Excludes candidates that fail FB_IsVaild for the caster's Npc. It also
		            // excludes candidates that are not fighting unless they are Wisdom-race Npcs,
		            // so a non-fighting Wisdom Npc still scores 1.
		            if (!t.FB_IsVaild(m.Npc, true) || (!t.IsFighting && (t.Npc == null || t.Npc.Race.RaceType != g_emNpcRaceType.Wisdom))) return 0;
		          		return 1;
		        	}
				}
			},
			{
				"LowLing",new SelectHelper{
					Type = g_emFightSkillTargetType.AutoThing,
					Desc = "灵气最低的目标",
					Con = (FightBody m, FightBody t) =>
		           	{
		            if (!t.IsFighting && (t.Npc == null || t.Npc.Race.RaceType != g_emNpcRaceType.Wisdom)) return 0;
		          	// The score grows as Ling falls: a target with LingV 200 scores 999799, one
		          	// with 5000 scores 994999. The same fighting/Wisdom filter as AllNpc returns
		          	// 0, but no validity check is made here.
		          	return  999999 - t.BindThing.LingV;
		            }
				}
			},
			{
				"Nearest",new SelectHelper{
					Type = g_emFightSkillTargetType.AutoThing,
					Desc = "距离最近的目标",
					Con = (FightBody m, FightBody t) =>
		            {
		            if (!t.IsFighting && (t.Npc == null || t.Npc.Race.RaceType != g_emNpcRaceType.Wisdom)) return 0;
		            // Uses squared grid distance, so the order matches true distance without a
		            // square root; a target at squared distance 16 scores 999983.
		            return  999999 - GridMgr.Inst.sqrDistance(m.BindThing.Key, t.BindThing.Key);
		            }
				}
			}			
		};
		/// <summary>
		/// Weapon kinds with no entry get no hit sound; Glove mixes the bare-hand sounds with one
		/// of its own, so each of its four clips has a one-in-four chance.
		/// </summary>
		public static Dictionary<g_emWeaponKind, string[]> WeaponHitSound = new Dictionary<g_emWeaponKind, string[]>
		{
			{g_emWeaponKind.None,new string[]{"Sound/Fight/ks1","Sound/Fight/ks2","Sound/Fight/ks3",}},
			{g_emWeaponKind.Sword,new string[]{"Sound/Fight/dao1","Sound/Fight/dao2","Sound/Fight/dao3",}},
			{g_emWeaponKind.Spear,new string[]{"Sound/Fight/qiang1","Sound/Fight/qiang2","Sound/Fight/qiang3",}},
			{g_emWeaponKind.Glove,new string[]{"Sound/Fight/ks1","Sound/Fight/ks2","Sound/Fight/ks3","Sound/Fight/shoutao1"}},
			{g_emWeaponKind.Double,new string[]{"Sound/Fight/chui1","Sound/Fight/chui2","Sound/Fight/chui3"}},
		};
		public const float MISSILE_KEEPTIME = 60;
		public const float FABAO_ATTACKRANGE = 50f;
		public const float FIGHTSKILL_ATTACKRANGE = 50f;
		public const int FABAO_BEATTCKCOUNT = 2;
		/// <summary>
		/// Starting property values for an attacking magic treasure; ratio entries such as 0.5 are
		/// shown as percentages by TxtFabaoP.
		/// </summary>
		public static Dictionary<g_emFaBaoP, float> FightFaBaoBaseP = new Dictionary<g_emFaBaoP, float>{
			{g_emFaBaoP.AttackPower,30},
			{g_emFaBaoP.LingRecover,80},
			{g_emFaBaoP.MaxLing,350},
			{g_emFaBaoP.FlySpeed,8},
			{g_emFaBaoP.RotSpeed,120},
			{g_emFaBaoP.KnockBackResistance,0.5f},
			{g_emFaBaoP.KnockBackAddition,0.5f},
			{g_emFaBaoP.TailLenght,7},
			{g_emFaBaoP.Scale,1},
			{g_emFaBaoP.AttackRate,0.5f},
		};
		public static Dictionary<g_emFaBaoP, float> FlyFaBaoBaseP = new Dictionary<g_emFaBaoP, float>{
			{g_emFaBaoP.Scale,1},
			{g_emFaBaoP.MoveSpeed,1},
		};
		public static Dictionary<g_emFaBaoP, float> TreasureFabaoBaseP = new Dictionary<g_emFaBaoP, float>{
			{g_emFaBaoP.Scale,1},
		};
		/// <summary>
		/// Format strings for displaying treasure properties: N0/N1 round to zero/one decimal, and
		/// P0/P1 multiply by 100, so a KnockBackResistance of 0.5 reads as 50%.
		/// </summary>
		public static Dictionary<g_emFaBaoP, string> TxtFabaoP = new Dictionary<g_emFaBaoP, string>{
			{g_emFaBaoP.AttackPower,"法宝威力 : {0:N0}"},
			{g_emFaBaoP.MaxLing,"灵气容量 : {0:N0}"},
			{g_emFaBaoP.LingRecover,"回灵速度 : {0:N1}/秒"},
			{g_emFaBaoP.FlySpeed,"飞行速度 : {0:N1}米/秒"},
			{g_emFaBaoP.RotSpeed,"转弯速度 : {0:N0}度/秒"},
			{g_emFaBaoP.AttackRate,"攻击间隔 : {0:N1}秒"},
			{g_emFaBaoP.KnockBackResistance,"击退抵抗 : {0:P0}"},
			{g_emFaBaoP.KnockBackAddition,"击退强度 : {0:P0}"},
			{g_emFaBaoP.Scale,"体积 : {0:P0}"},
			{g_emFaBaoP.TailLenght,"拖尾长度 : {0:N1}米"},
			{g_emFaBaoP.MoveSpeed,"飞行速度 : {0:P1}"},
		};
		/// <summary>
		/// Dead or invalid targets always fail. Enemy skills need a different camp, Friendly skills
		/// need the same camp, and any other TargetCamp accepts either camp.
		/// </summary>
		public static bool FitFightRelation(Thing c, Thing t, FightSkillDef skill)
		{
			if (t.IsDeath || !t.IsValid) return false;
			if (skill.TargetCamp == g_emFightSkillTargetTeam.Enemy && c.Camp == t.Camp) return false;
			if (skill.TargetCamp == g_emFightSkillTargetTeam.Friendly && c.Camp != t.Camp) return false;
			return true;
		}

        public static string GetHitSound(g_emWeaponKind kind)
        {
			string[] sounds = null;
			if (!WeaponHitSound.TryGetValue(kind, out sounds)) return null;
			// UnityEngine.Random.Range with integers excludes the upper bound, so any index 0 to
			// Length-1 can be drawn.
			return sounds[UnityEngine.Random.Range(0, sounds.Length)];
        }
		public static string GetSkillDesc(string name, Npc npc = null)
		{
			string str = string.Empty;
			FightSkillDef skillDef = FightMgr.Instance.SkillTemplate.GetDef(name);
			// The dictionary indexer throws KeyNotFoundException if the skill's SelectType is not
			// a SelectHelpers key.
			var selectArg = FightDefine.SelectHelpers[skillDef.SelectType];
			// Placeholders are out of order on purpose to match the layout: {4} camp, {3} selector
			// label, {1} cost, {2} interval. With an npc, cost and interval are scaled by 1 + the
			// npc's add-percent, e.g. LingCost 100 with +0.2 shows 120.
			str = string.Format("{0}\n目标阵营：{4}\n目标类型：{3}\n消耗灵气：{1:N0}点\n施法间隔：{2:F1}秒\n", skillDef.DisplayName, npc != null ? skillDef.LingCost * (1 + npc.GetProperty("NpcFight_SpellLingCostAddP")) : skillDef.LingCost, npc != null ? skillDef.CD * (1 + npc.GetProperty("NpcFight_SpellCoolDownAddP")) : skillDef.CD, selectArg.Desc,skillDef.TargetCamp == g_emFightSkillTargetTeam.Friendly ? "友方" : "敌方");
			if (skillDef.Radius > 0)
			{
				str += string.Format("作用半径：{0:F1}米\n", skillDef.Radius);
			}
			// Value2 is shown as the duration; the buff kinds in FightMgr.SkillDamageApply use it
			// as the modifier's Duration.
			if (skillDef.Value2 > 0)
			{
				str += string.Format("持续时间：{0:F1}秒\n", skillDef.Value2);
			}
			switch (skillDef.Kind)
			{
				case g_emFightSkillKind.Damage:
					// Only Damage and Health scale Value by the npc's spell-power bonus; the
					// percentage kinds below print Value unscaled as a percentage.
					str += string.Format("对目标造成{0:F0}点灵气伤害", skillDef.Value * (npc != null ? 1 + npc.GetProperty("NpcFight_SpellPowerAddP") : 1));
					break;

				case g_emFightSkillKind.Fabao:
					str += string.Format("增强法宝威力{0:P0}",skillDef.Value );
					break;
				case g_emFightSkillKind.Health:
				str += string.Format("回复目标{0:F0}点灵气", skillDef.Value * (npc != null ? 1 + npc.GetProperty("NpcFight_SpellPowerAddP") : 1));
				break;
				case g_emFightSkillKind.Sheild:
				str += string.Format("提高护体金光强度{0:P0}", skillDef.Value);
				break;
				case g_emFightSkillKind.Skill:
				str += string.Format("强化术法伤害{0:P0}", skillDef.Value);
				break;
				default:
					break;
			}
			return str;
		}
	}
}
