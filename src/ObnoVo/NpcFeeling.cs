/*
 * Updates one NPC's health states and moods over time. Step sets Downed, Dying and Coma on every
 * call, then once per five-second cycle refreshes temperature, pain, consciousness and light moods
 * and runs EnvironmentDisease. For player-owned NPCs not in a coma, the cycle goes on to clothing,
 * weather, equipment, tool messages, bedroom and beauty moods. It may call TryFindClothes when
 * temperature or clothing quality calls for it, and it ends with LookAround. TryFindClothes and
 * EnvironmentDisease each keep their own timestamp field and compare it against
 * World.Instance.TolSecond.
 */
using System;
using System.Collections.Generic;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
	public class NpcFeeling
	{
		/// <summary>
		/// The NPC whose feelings are updated; it is set once in the constructor and used by every
		/// method.
		/// </summary>
		private Npc me = null;
		/// <summary>
		/// Game time of the last temperature-disease tick; 0 means the NPC is within tolerance, or
		/// the first out-of-tolerance check has not armed the timer yet.
		/// </summary>
		private float TempDiseaseLastTime = 0;
		/// <summary>
		/// Game time of the last clothing search that got past the 60-second throttle and the
		/// pending-command check.
		/// </summary>
		private float lastWearCheck = 0;

		private void TryFindClothes()
		{
			// Throttle: at most one search per 60 seconds of game time.
			if (World.Instance.TolSecond - lastWearCheck < 60)
				return;

			// A nonzero WearCMD is the ID of an equip command queued by an earlier search. While
			// that command still exists, this returns without touching lastWearCheck. Once the
			// command is gone, the ID is cleared and the search goes on.
			if (me.WearCMD > 0)
			{
				if (CommandMgr.Instance.FindCommandByID(me.WearCMD) != null)
					return;
				me.WearCMD = 0;
			}
			lastWearCheck = World.Instance.TolSecond;

			// State is ±1 outside the comfort range and ±2 beyond tolerance. It uses the map's
			// global temperature, not the tile temperature Step reads.
			int State = 0; // 0=适合 - 温度需要添衣 +温度需要穿薄衣
			// 根据公式获取 温度需要添加的衣物
			float returnMinT = me.GetProperty("ToleranceTMin"), returnMaxT = me.GetProperty("ToleranceTMax");
			// Example: comfort 10..25 and tolerance 0..35 give State 1 at 30, 2 at 40, -1 at 5 and
			// -2 at -3.
			float ComfyMinT = me.GetProperty("ComfyTMin"), ComfyMaxT = me.GetProperty("ComfyTMax");
			float roomT = me.map.GetGlobleTemperature();
			//目标环境的温度
			if (roomT > ComfyMaxT)
			{
				//高温环境
				State = 1;
				if (roomT > returnMaxT)
				{
					State = 2;
				}
			}
			if (roomT < ComfyMinT)
			{
				//低温环境
				State = -1;
				if (roomT < returnMinT)
				{
					State = -2;
				}
			}

			// Non-disciples stop here at a comfortable temperature; disciples go on to look for
			// higher-quality clothing.
			bool IsDC = me.IsDisciple;
			
			if (State == 0 && !IsDC)
			{
				return;
			}

			// 获得riqi穿的衣物
			float[] CValue = new float[3];
			float[] TValue = new float[3];
			ItemThing it = me.Equip.GetEquip(g_emEquipType.Clothes);
			if (it != null)
			{
				float qv = it.GetQualityEquipValue();
				CValue[0] = it.TempMinAdd * qv;
				CValue[1] = it.TempMaxAdd * qv;
				CValue[2] = qv;
			}
			else
			{
				// With nothing worn, 999 and -999 let any labelled candidate pass the temperature
				// comparisons, and quality stays 0 so any positive quality beats it.
				CValue[0] = 999;
				CValue[1] = -999;
			}
			it = me.Equip.GetEquip(g_emEquipType.Trousers);
			if (it != null)
			{
				float qv = it.GetQualityEquipValue();
				TValue[0] = it.TempMinAdd * qv;
				TValue[1] = it.TempMaxAdd * qv;
				TValue[2] = qv;
			}
			else
			{
				TValue[0] = 999;
				TValue[1] = -999;
			}

			// Only disciples reach here at State 0; they search only when either piece is below
			// 0.9 quality, which includes a missing piece at quality 0.
			if (State == 0 && CValue[2] >= 0.9f && TValue[2] >= 0.9f)
			{
				return;
			}

			// 找适合的衣物
			ItemThing si = me.map.Things.FindItem(me, 25, null, 0, false, "_WearAble", 0, 9999, (ItemThing item) =>
			{
				float qv = item.GetQualityEquipValue();
				if (item.TagData.CheckTag("_LableClothes") > 0)
				{
					if (State > 0 && item.TempMaxAdd * qv > CValue[1])
					{
						if (!IsDC || State == 2 || qv > CValue[2])
							return true;
					}
					if (State < 0 && item.TempMinAdd * qv < CValue[0])
					{
						if (!IsDC || State == -2 || qv > CValue[2])
							return true;
					}
					if (State == 0 && item.TempMinAdd * qv <= CValue[0] && item.TempMaxAdd * qv >= CValue[1])
					{
						if (!IsDC || qv > CValue[2])
							return true;
					}
				}
				// This is a separate if, so an item tagged both ways is tested against the
				// trousers slot as well.
				if (item.TagData.CheckTag("_LableTrousers") > 0)
				{
					if (State > 0 && item.TempMaxAdd * qv > TValue[1])
					{
						if (!IsDC || State == 2 || qv > TValue[2])
							return true;
					}
					if (State < 0 && item.TempMinAdd * qv < TValue[0])
					{
						if (!IsDC || State == -2 || qv > TValue[2])
							return true;
					}
					if (State == 0 && item.TempMinAdd * qv <= TValue[0] && item.TempMaxAdd * qv >= TValue[1])
					{
						if (!IsDC || qv > TValue[2])
							return true;
					}
				}
				return false;
			}, false);

			if (si != null)
			{
				// The command ID is kept so later calls wait for this command, as checked at the
				// top.
				Command c = me.AddCommand("EquipItem", si);
				me.WearCMD = c.ID;
			}
		}

		/// <summary>
		/// noeye is true when the caller finds LostEye at 2 or more. Such an NPC runs the loop only
		/// while practicing, and then only the lover check below applies.
		/// </summary>
		private void LookAround(bool noeye)
		{
			if (noeye && !me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTIVING))
				return;

			List<Npc> lisNpcs = me.map.Things.m_lisNpcs;
			bool IsCommunicate = false;
			for (int i = 0; i < lisNpcs.Count; i++)
			{
				Npc n = lisNpcs[i];
				// Only NPCs in the same room are considered; two NPCs with a null AtRoom also
				// match.
				if (n == me || !n.IsValid || n.AtRoom != me.AtRoom)
				{
					continue;
				}

				// Distances are squared grid distances, so 25, 16 and 256 below mean within 5, 4
				// and 16 cells.
				int dd = GridMgr.Inst.sqrDistance(n.Key, me.Key);
				float visionR = me.GetProperty("VisionRadius");
				if (dd > visionR * visionR)
					continue;

				// When both NPCs are practicing within 5 cells and the best relation is Lover, the
				// modifier is added; this happens even when blind.
				if (dd <= 25 && me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTIVING) && n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTIVING))
				{
					string otherName;
					g_emRelationLevel ret = me.PropertyMgr.RelationData.GetMaxRelationLevel(n, out otherName);
					if (ret == g_emRelationLevel.Lover)
					{
						me.AddModifier("Sys_DaoLv", 1);
					}
				}

				// 后续除非开眼，否则不应该往下走
				if (noeye)
					continue;

				// A sleeping NPC does no sight checks or interaction; only a living, moving NPC
				// within 4 cells triggers the disturbance event.
				if (me.IsSleeping)
				{
					if (dd <= 16 && !n.IsDeath && n.IsMoving && me.AtRoom == n.AtRoom)
					{
						EventMgr.Instance.EventTrigger(g_emEvent.NpcSleepBeDisturbed, me);
					}
					continue;
				}
				if (!GameDefine.CanSee(me.Key, n.Key))
				{
					continue;
				}
				// The seer is registered before puppets and zombies are filtered out, so those are
				// still marked as seen.
				if (n.WantSee != null)
					n.WantSee.AddSeer(me);
				if (n.IsPuppet || n.IsZombie)
				{
					if (n.BodyPuppet && !me.IsDisciple)
						me.AddMood("SeeBodyPuppet", string.Empty);

					continue;
				}
				// 接下来是交互部分
				if (n.Camp == me.Camp && dd < 256 && n.Race.RaceType == g_emNpcRaceType.Wisdom && !n.IsSleeping && n.CanDoAction && n.PropertyMgr.Practice.GodCount <= 0)
				{
					if (!IsCommunicate && !n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE) && !me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE))
					{
						me.PropertyMgr.RelationData.InteractiveToNpc(n);
						IsCommunicate = true;
					}
					List<string> rs = me.PropertyMgr.RelationData.GetRelationShip(n);
					if (rs != null)
					{
						if (rs.Contains("Spouse") || rs.Contains("Lover") || rs.Contains("Fancy"))
						{
							me.AddMood("StayWithGood", n.GetName());
						}
					}

				}
			}

		}

		private void EnvironmentDisease(float dt)
		{
			//  按温度计算疾病概率,可能有其它环境导致的疾病，目前先只写温度
			float curT = me.map.GetTemperature(me.Key);
			float minT = me.GetProperty("ToleranceTMin");
			float maxT = me.GetProperty("ToleranceTMax");
			// ct is how far the tile temperature lies outside tolerance; a value exactly on a
			// bound counts as inside and resets the timer.
			float ct = 0;
			List<NpcDamagePackUnit> lisD = null;
			if (curT < minT)
			{
				ct = minT - curT;
				lisD = World.Instance.map.Biomedef.EnvironmentDisease.LowTemp;
			}
			else if (curT > maxT)
			{
				ct = curT - maxT;
				lisD = World.Instance.map.Biomedef.EnvironmentDisease.HighTemp;
			}
			if (ct != 0)
			{
				// The cooldown shrinks as the breach grows. A breach of 1 gives about 221 seconds,
				// 10 gives about 92, and 50 gives about 29.
				float cd = 25f + (10000 / (50 + ct * ct));
				if (World.Instance.TolSecond - TempDiseaseLastTime >= cd)
				{
					// Because the timer starts at 0, the first breaching call usually passes the
					// cooldown. That call only arms the timer, so damage comes after one more full
					// cooldown.
					if (TempDiseaseLastTime == 0)
					{
						TempDiseaseLastTime = World.Instance.TolSecond;
					}
					else
					{
						TempDiseaseLastTime = World.Instance.TolSecond;

						if (lisD != null)
						{
							GameDefine.RandomDamage(me, lisD, 1);
						}
					}
				}
			}
			else
			{
				TempDiseaseLastTime = 0;
			}

			// The base list is applied on every call, whatever the temperature. It is passed 1
			// plus the map's EnvironmentDiseaseAddP.
			lisD = World.Instance.map.Biomedef.EnvironmentDisease.Base;
			if (lisD != null)
			{
				GameDefine.RandomDamage(me, lisD, 1, null, false, 1 + me.map.GetWorldProperty(g_emMapProperty.EnvironmentDiseaseAddP));
			}
		}

		/// <summary>
		/// Starting at 9999 makes the first Step run the five-second block at once and then restart
		/// the cycle from a random offset between 0 and 5.
		/// </summary>
		private float curTime = 9999;
		public NpcFeeling(Npc npc)
		{
			me = npc;
		}
		public void Step(float dt)
		{
			if (me.IsPuppet)
				return;

			if (me.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Movement) <= 0)
				me.AddHealthState(g_emNpcHealthState.Downed);
			else
				me.RemoveHealthState(g_emNpcHealthState.Downed);

			if (me.PropertyMgr.BodyData.Dying)
				me.AddHealthState(g_emNpcHealthState.Dying);
			else
				me.RemoveHealthState(g_emNpcHealthState.Dying);

			float consV = me.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Consciousness);
			// Coma has hysteresis. It starts when consciousness is below 0.15 or health is at most
			// 0.2, and it ends only when health reaches 0.45. In between it is left as it was, so
			// recovering consciousness alone does not clear it.
			if (consV < 0.15f || me.PropertyMgr.BodyData.HealthValue <= 0.2f)
				me.AddHealthState(g_emNpcHealthState.Coma);
			else if (me.PropertyMgr.BodyData.HealthValue >= 0.45f)
				me.RemoveHealthState(g_emNpcHealthState.Coma);

			this.curTime += dt;
			if (curTime >= 5)
			{
				if (curTime >= 9999)
					curTime = World.RandomRange(0, 5);
				else curTime = 0;

				EnvironmentDisease(dt);

				float tv = 0;
				tv = me.map.GetTemperature(me.Key);
				float returnMinT = me.GetProperty("ToleranceTMin"), returnMaxT = me.GetProperty("ToleranceTMax");
				float ComfyMinT = me.GetProperty("ComfyTMin");
				float ComfyMaxT = me.GetProperty("ComfyTMax");
				bool isNeedWear = false;

				// Example with tolerance 0..35 and comfort 12..24: a1 is 4 and a2 is about 3.67.
				// So 3 gives Temperature2, 6 gives 3, 10 gives 4, 26 gives 6, 29 gives 7, 33 gives
				// 8, and 35 or more gives 9. Bands 1 to 3 and 7 to 9 set isNeedWear.
				if (tv < returnMinT)
				{
					me.AddMood("Temperature1");
					isNeedWear = true;
				}
				else if (tv >= returnMinT && tv < ComfyMinT)
				{
					float a1 = (ComfyMinT - returnMinT) / 3.0f;
					if (tv <= returnMinT + a1)
					{
						me.AddMood("Temperature2");
						isNeedWear = true;
					}
					else if (tv <= returnMinT + a1 * 2)
					{
						me.AddMood("Temperature3");
						isNeedWear = true;
					}
					else me.AddMood("Temperature4");
				}
				else if (tv >= ComfyMinT && tv <= ComfyMaxT)
				{
					me.AddMood("Temperature5");
				}
				else if (tv > ComfyMaxT && tv < returnMaxT)
				{
					float a2 = (returnMaxT - ComfyMaxT) / 3.0f;
					if (tv <= ComfyMaxT + a2)
					{
						me.AddMood("Temperature6");
					}
					else if (tv <= ComfyMaxT + a2 * 2)
					{
						me.AddMood("Temperature7");
						isNeedWear = true;
					}
					else
					{
						me.AddMood("Temperature8");
						isNeedWear = true;
					}
				}
				else
				{
					me.AddMood("Temperature9");
					isNeedWear = true;
				}

				// Pain is taken as a share of PainTolerance; 0.1 or less clears the Pain group.
				float painV = me.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Pain) / me.GetProperty("PainTolerance");
				if (painV > 0.8f) me.AddMood("Pain1");
				else if (painV > 0.6f && painV <= 0.8f) me.AddMood("Pain2");
				else if (painV > 0.4f && painV <= 0.6f) me.AddMood("Pain3");
				else if (painV > 0.2f && painV <= 0.4f) me.AddMood("Pain4");
				else if (painV > 0.1f && painV <= 0.2f) me.AddMood("Pain5");
				else me.PropertyMgr.MoodData.RemoveMoodByGroup("Pain");

				// Consciousness is inverted here, so 0.2 or less of missing consciousness clears
				// the group.
				float consScound = 1 - me.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Consciousness);
				if (consScound > 0.8f) me.AddMood("Consciousness1");
				else if (consScound > 0.6f && consScound <= 0.8f) me.AddMood("Consciousness2");
				else if (consScound > 0.4f && consScound <= 0.6f) me.AddMood("Consciousness3");
				else if (consScound > 0.2f && consScound <= 0.4f) me.AddMood("Consciousness4");
				else me.PropertyMgr.MoodData.RemoveMoodByGroup("Consciousness");

				if (me.IsSleeping || me.CheckSpecialFlag(g_emNpcSpecailFlag.LostEye) >= 2)
				{
					me.PropertyMgr.MoodData.RemoveMoodByGroup("Light");
				}
				else
				{
					float lv = me.map.GetLight(me.Key);
					// Brightness above 120 counts only indoors or without an umbrella. Otherwise
					// it falls through and clears the Light group, as does the 50 to 120 range.
					if (lv > 140 && (!me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_HAVEUMBRELLA) || me.AtRoom != null))
						me.AddMood("Light1", string.Empty);
					else if (lv > 120 && lv <= 140 && (!me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_HAVEUMBRELLA) || me.AtRoom != null))
						me.AddMood("Light2", string.Empty);
					else if (lv > 20 && lv <= 50)
						me.AddMood("Light3", string.Empty);
					else if (lv <= 20)
						me.AddMood("Light4", string.Empty);
					else me.PropertyMgr.MoodData.RemoveMoodByGroup("Light");
				}
				// Everything below, including LookAround, runs only for player-owned NPCs.
				if (!me.IsPlayerThing)
					return;
				// 弟子心情
				if (me.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
				{
					float chance = 0;
					// Each cycle has a 3% chance, scaled by InspirationCoefficient, of adding
					// Understand equal to a normal-distributed draw rounded up.
					chance = 0.03f * me.GetProperty("InspirationCoefficient");
					if (World.RandomRate(chance))
					{
						me.PropertyMgr.Practice.AddResource(g_emPracticeResourceType.Understand, Mathf.CeilToInt(World.RandomNumberInNormalDistribution(3, 1)));
					}
				}

				// In a coma, the listed mood groups are cleared and the cycle ends. This skips the
				// clothing search, room, beauty and LookAround, and it drops the temperature mood
				// added earlier in this same cycle.
				if (me.CheckHealthState(g_emNpcHealthState.Coma))
				{
					me.PropertyMgr.MoodData.RemoveMoodByGroup("Temperature");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("Pain");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("Consciousness");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("Light");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("BeautyExpect");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("BedroomExpect");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("NeedTrousers");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("NeedClothes");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("ClothesExpect");
					me.PropertyMgr.MoodData.RemoveMoodByGroup("ClosedRoom");

					return;
				}
				// 门封闭
				if (me.AtRoom != null && !me.AtRoom.IsConnected)
				{
					me.AddMood("ClosedRoom");
				}
				else
				{
					me.PropertyMgr.MoodData.RemoveMoodByGroup("ClosedRoom");
				}


				// 下雨淋湿（不为空为气泡，无表情物）
				if (me.world.Weather.CurWeather != g_emWeatherKind.None && me.world.Weather.CurWeatherWeight > 0.2f)
				{
					if (me.AtRoom == null && me.Rank != g_emNpcRank.Disciple && !me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_HAVEUMBRELLA))
					{
						me.AddMood("GetWet", string.Empty);
					}
				}

				// 裤裙没穿
				ItemThing tt = me.Equip.GetEquip(g_emEquipType.Trousers);
				ItemThing ct = me.Equip.GetEquip(g_emEquipType.Clothes);
				if (tt == null)
				{
					if (me.Sex == g_emNpcSex.Female)
						me.AddMood("INeedTrousersF", string.Empty);
					else
						me.AddMood("INeedTrousersM", string.Empty);
				}
				else
					me.PropertyMgr.MoodData.RemoveMoodByGroup("NeedTrousers");

				if (me.Sex == g_emNpcSex.Female)
				{
					if (ct == null)
					{
						me.AddMood("INeedClothesF", string.Empty);
					}
					else
						me.PropertyMgr.MoodData.RemoveMoodByGroup("NeedClothes");
				}

				// noHave records whether any ClothesExpect mood was added this cycle; if none was,
				// the group is cleared. A disciple with a piece below 0.3 quality gets
				// ClothesExpect1 and also triggers the clothing search.
				bool noHave = false;
				// 衣服的质量感受3>=0.9
				if (tt != null && ct != null)
				{
					if (me.Rank == g_emNpcRank.Disciple)
					{
						if (tt.GetQuality() < 0.3f || ct.GetQuality() < 0.3f)
						{
							me.AddMood("ClothesExpect1", string.Empty);
							noHave = true;
							isNeedWear = true;
						}
					}

					if (tt.GetQuality() >= 0.9f && ct.GetQuality() >= 0.9f)
					{
						me.AddMood("ClothesExpect3", string.Empty);
						noHave = true;
					}
					else
					{
						if (tt.GetQuality() >= 0.3f && ct.GetQuality() >= 0.3f)
						{
							me.AddMood("ClothesExpect2", string.Empty);
							noHave = true;
						}
					}
				}
				if (!noHave)
					me.PropertyMgr.MoodData.RemoveMoodByGroup("ClothesExpect");

				//没有法宝武器
				if (me.Rank == g_emNpcRank.Disciple && !me.IsVistor)
				{
					if (me.Equip.GetEquip(g_emEquipType.AtkFabao) == null)
						me.AddMood("NeedFabao");
					else me.PropertyMgr.MoodData.RemoveMoodByGroup("NeedFabao");

					if (me.Equip.NoWeapon())
						me.AddMood("NeedWeapon");
					else me.PropertyMgr.MoodData.RemoveMoodByGroup("NeedWeapon");
				}

				// 工人缺少工具时的提示
				if (me.Rank == g_emNpcRank.Worker && !me.IsVistor)
				{
					if (!me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME))
					{
						MsgMgr.Instance.RemoveMsg(16, me);
					}

					// 狩猎
					if (!me.JobEngine.CheckBehaviourBan(g_emBehaviourWorkKind.Hunting) && me.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Hunting) && me.Equip.NoWeapon())
					{
						MsgMgr.Instance.AddMsg(29, me);
					}
					else MsgMgr.Instance.RemoveMsg(29, me);
					//伐木
					if (!me.JobEngine.CheckBehaviourBan(g_emBehaviourWorkKind.Cutoff) && me.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Cutoff) && me.Equip.FindTool("Item_SysAxe") == null)
					{
						MsgMgr.Instance.AddMsg(30, me);
					}
					else MsgMgr.Instance.RemoveMsg(30, me);
					// 矿石
					if (!me.JobEngine.CheckBehaviourBan(g_emBehaviourWorkKind.Mine) && me.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Mine) && me.Equip.FindTool("Item_SysPickaxe") == null)
					{
						MsgMgr.Instance.AddMsg(31, me);
					}
					else MsgMgr.Instance.RemoveMsg(31, me);
					// 种植
					if (!me.JobEngine.CheckBehaviourBan(g_emBehaviourWorkKind.Plant) && me.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Plant) && me.Equip.FindTool("Item_SysSickle") == null)
					{
						MsgMgr.Instance.AddMsg(32, me);
					}
					else MsgMgr.Instance.RemoveMsg(32, me);
				}

				// TryFindClothes works out its own temperature state from the map's global
				// temperature, and it has its own 60-second throttle.
				if (me.AutoWear && isNeedWear)
				{
					TryFindClothes();
				}

				// 房间情绪
				if (me.MyRoom == null)
				{
					me.AddMood("BedroomExpect8", string.Empty);
				}
				else
				{
					// The three evaluations are summed; for example, 2.5 gives BedroomExpect6.
					// Below 1.2, only disciples get a mood, and the group is cleared for everyone
					// else.
					float v = me.MyRoom.GetBeautyEvaluate() + me.MyRoom.GetCleanEvaluate() + me.MyRoom.GetImpressionEvaluate();
					if (v >= 2.7f) me.AddMood("BedroomExpect7", string.Empty);
					else if (v >= 2.4f) me.AddMood("BedroomExpect6", string.Empty);
					else if (v >= 1.8f) me.AddMood("BedroomExpect5", string.Empty);
					else if (v >= 1.2f) me.AddMood("BedroomExpect4", string.Empty);
					else if (me.Rank == g_emNpcRank.Disciple)
					{
						if (v >= 0.9f)
							me.AddMood("BedroomExpect3", string.Empty);
						else if (v >= 0.6f)
							me.AddMood("BedroomExpect2", string.Empty);
						else me.AddMood("BedroomExpect1", string.Empty);
					}
					else me.PropertyMgr.MoodData.RemoveMoodByGroup("BedroomExpect");

					float layv = me.MyRoom.LayoutValue;
					if (layv >= 0.6f)
						me.AddMood("BedroomExpect9", string.Empty);
					else if (layv < 0.3f)
						me.AddMood("BedroomExpect10", string.Empty);
					else me.PropertyMgr.MoodData.RemoveMoodByGroup("BedroomLayerExpect");

					//独立房间
					if (me.Rank == g_emNpcRank.Disciple)
					{
						if (!GameDefine.CanShareThisRoom(me.MyRoom, me))
						{
							me.AddMood("IndependentRoomNeed");
						}
						else me.PropertyMgr.MoodData.RemoveMoodByGroup("IndependentRoomNeed");
					}
				}

				// 眼瞎，美感心情不受影响
				if (me.CheckSpecialFlag(g_emNpcSpecailFlag.LostEye) >= 2)
				{
					me.PropertyMgr.MoodData.RemoveMoodByGroup("BeautyExpect");
				}
				else
				{
					// 环境
					float bv = me.map.GetBeauty(me.Key, true);
					// Beauty between -0.5 and 0.5 clears the group; the other ranges each map to
					// one mood.
					if (bv <= -2) me.AddMood("BeautyExpect1", string.Empty);
					else if (bv > -2 && bv <= -0.5f) me.AddMood("BeautyExpect2", string.Empty);
					else if (bv > -0.5f && bv <= 0.5f) me.PropertyMgr.MoodData.RemoveMoodByGroup("BeautyExpect");
					else if (bv > 0.5f && bv <= 1.5f) me.AddMood("BeautyExpect3", string.Empty);
					else if (bv > 1.5f && bv <= 3) me.AddMood("BeautyExpect4", string.Empty);
					else if (bv > 3 && bv <= 8) me.AddMood("BeautyExpect5", string.Empty);
					else if (bv > 8) me.AddMood("BeautyExpect6", string.Empty);
				}

				if (me.Rank == g_emNpcRank.Disciple)
				{
					// 卡瓶颈时间
					if (me.PropertyMgr.Practice.TouchNeck && World.Instance.TolSecond - me.PropertyMgr.Practice.TimeEnterNeck >= 8400)
					{
						me.AddMood("BottleNeck3", string.Empty);
					}

					// 心境状态
					int moodLV = me.Needs.GetNeedLevel(g_emNeedType.MindState);
					// The MindState need level is used as an index into MindState2MoodName.
					me.AddMood(GameDefine.MindState2MoodName[moodLV], string.Empty);
					me.PropertyMgr.Practice.RefuseTreeActive();
				}
				else if (GameWatch.Instance.LoadVersion > 0f && GameWatch.Instance.LoadVersion <= 0.9478f)
					me.PropertyMgr.MoodData.RemoveMoodByGroup("BottleNeck");

				// The blindness flag is passed on as noeye, which cuts LookAround down to the
				// practice check.
				if (me.CanDoAction && me.PropertyMgr.Practice.GodCount <= 0)
					LookAround(me.CheckSpecialFlag(g_emNpcSpecailFlag.LostEye) >= 2);
			}
		}

	}
}
