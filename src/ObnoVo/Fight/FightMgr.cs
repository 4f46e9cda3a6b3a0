/*
 * Central fight manager that owns the skill template store, the missile manager and the
 * magic-treasure manager, and forwards lifecycle calls to them in a fixed order. It keeps a
 * per-camp registry of FightBody objects for area queries, and loads the per-damage-source injury
 * tables from an XML settings file. It computes skill cooldown and cast time from skill
 * definitions and npc bonuses. It applies melee and spell effects, which roll hit, dodge and
 * damage and add modifiers. A static Instance is set during Init and cleared in Destroy for other
 * code to reach it.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Collections;
using ObnoVo.UI;
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;
namespace ObnoVo.Fight
{
	public class FightMgr:IManagerModule
	{
		public static FightMgr Instance
		{
			get;
			private set;
		}
		private KTabObject FightDamage;
		private FightDef FightDef;
		/// <summary>
		/// Lists are keyed by the camp cast to int and created on first AddFightBody; a camp that
		/// never had a body has no entry.
		/// </summary>
		private Dictionary<int, List<FightBody>> m_mapFightBodyList = new Dictionary<int, List<FightBody>>();
		public FightSkilTemplate SkillTemplate = new FightSkilTemplate();
		public MissileMgr MissileMgr = new MissileMgr();
		public FabaoMgr FabaoMgr = new FabaoMgr();
		public override void Init()
		{
			// Instance is assigned before the sub-managers initialise, so it is already set while
			// they run.
			Instance = this;
			InitFightDef();
			SkillTemplate.Init();
			MissileMgr.Init();
			FabaoMgr.Init();
		}
		private void InitFightDef()
		{
			try
			{
				string fightDef = GFileUtil.ReadTXT("Settings/Fight/FightDef.xml", false);
				XmlSerializer serializer = new XmlSerializer(typeof(FightDef));
				FightDef = (FightDef)serializer.Deserialize(new StringReader(fightDef));
			}
			catch (Exception ex)
			{
				// On failure the error is only logged and FightDef keeps its prior value (null on
				// first Init). The GetFightDamages_* methods read FightDef directly, so they
				// depend on this load succeeding.
				KLog.Err(ex.ToString());
			}
		}
		public override void Save(SL_GAME data)
		{
			SkillTemplate.Save(data);
			MissileMgr.Save(data);
			FabaoMgr.Save(data);
		}
		/// <summary>
		/// Each sub-load is yielded in turn, so missiles load only after skill templates finish and
		/// treasures after missiles.
		/// </summary>
		public override IEnumerator Load(SL_GAME data)
		{
			yield return SkillTemplate.Load(data);
			yield return MissileMgr.Load(data);
			yield return FabaoMgr.Load(data);
		}

		public override void AfterLoad(SL_GAME data)
		{
			SkillTemplate.AfterLoad(data);
			MissileMgr.AfterLoad(data);
			FabaoMgr.AfterLoad(data);
		}
		/// <summary>
		/// Returns null, not an empty list, for a camp with no registered bodies, so callers must
		/// check.
		/// </summary>
		public List<FightBody> GetFightBodys(g_emFightCamp camp)
		{
			List<FightBody> bodys = null;
			m_mapFightBodyList.TryGetValue((int)camp, out bodys);
			return bodys;
		}
		public override void Step(float dt)
		{
			MissileMgr.Step(dt);
						FabaoMgr.Step(dt);
		}
		public override void Destroy()
		{
			SkillTemplate.Destroy();
			MissileMgr.Destroy();	
			FabaoMgr.Destroy();
			Instance = null;
		}
		public FightSkillDef GetSkillDef(string name)
		{
			return SkillTemplate.GetDef(name);
		}
		public List<NpcDamagePackUnit> GetFightDamages_Fabao()
		{
			return FightDef.FightDamages.FaBao;
		}
		public List<NpcDamagePackUnit> GetFightDamages_Skill()
		{
			return FightDef.FightDamages.Skill;
		}
		public List<NpcDamagePackUnit> GetFightDamages_Element(g_emElementKind kind)
		{
			switch (kind)
			{
				case g_emElementKind.Jin:
					return FightDef.FightDamages.Jin;
				case g_emElementKind.Mu:
					return FightDef.FightDamages.Mu;
				case g_emElementKind.Shui:
					return FightDef.FightDamages.Shui;
				case g_emElementKind.Huo:
					return FightDef.FightDamages.Huo;
				case g_emElementKind.Tu:
					return FightDef.FightDamages.Tu;
			}
			return null;
		}
		/// <summary>
		/// No duplicate check: adding the same body twice leaves two entries in its camp list.
		/// </summary>
		public void AddFightBody(FightBody body)
		{
			List<FightBody> bodys = null;
			if (!m_mapFightBodyList.TryGetValue((int)body.Camp, out bodys))
			{
				bodys = new List<FightBody>();
				m_mapFightBodyList[(int)body.Camp] = bodys;	
			}
			bodys.Add(body);
		}
		/// <summary>
		/// body.Camp must already hold the new camp. The old list is read with the indexer, which
		/// throws if that camp was never registered.
		/// </summary>
		public void ChangeCamp(FightBody body,g_emFightCamp oldcamp)
		{
			if(oldcamp != g_emFightCamp.None)
			{
				m_mapFightBodyList[(int)oldcamp].Remove(body);	
			}
			AddFightBody(body);
		}
		/// <summary>
		/// Uses the body's current Camp, so call this before changing Camp or the body stays in its
		/// old list.
		/// </summary>
		public void RemoveFightBody(FightBody body)
		{
			List<FightBody> bodys = null;
			if (!m_mapFightBodyList.TryGetValue((int)body.Camp, out bodys)) return;
			m_mapFightBodyList[(int)body.Camp].Remove(body);
		}
		public float GetSkillCD(FightSkillDef def,Npc npc)
		{
			// The multiplier is 1 + the npc's add-percent, e.g. CD 10 with -0.2 gives 8 seconds; a
			// null npc returns the base CD.
			return def.CD *(npc != null ? (1 + npc.GetProperty("NpcFight_SpellCoolDownAddP")):1);
		}
		public float GetSkillCD(string name,Npc npc)
		{
			FightSkillDef def = GetSkillDef(name);
			return GetSkillCD(def,npc);
		}
		public float GetSkillCastTime(string name, Npc npc)
		{
			FightSkillDef def = GetSkillDef(name);
			return def.SingTime * (npc != null ? (1 + npc.GetProperty("NpcFight_SpellCastTimeAddP")) : 1);
		}

		//近战伤害
		public void MeleeDamage(FightBody Target,Npc npc,FightSkillDef skilldef)
		{
			// Effects and sounds need the target's BindThing and the attacking npc, so the method
			// returns early without either.
			if (skilldef == null) return;
			if (Target == null) return;
			if (Target.BindThing == null) return;
			if (npc == null) return;
			//特效
			if (skilldef.HitEffect > 0)
			{
				var networkobj = EffectPool.Instance.GetEffect(skilldef.HitEffect, Target.BindThing.ViewHitPos, 5);
			}
			// The hit effect is spawned before this validity check, so it plays even when the
			// attack is then dropped.
			if (Target == null || !Target.FB_IsVaild(npc, false)) return;
			ItemThing weapon = null;
			if( npc != null)
			{
				weapon = npc.Equip.GetWeapon();
			}
			float hitrate = npc != null ? npc.GetProperty("NpcFight_BaseHitChance") :1;
			// Hit chance has a floor of 30%, so an npc with 0.1 base hit chance still hits 30% of
			// the time.
			hitrate = Mathf.Max(0.3f,hitrate);
			if (World.RandomRate(hitrate))
			{
				float dodgertae = 0;
				if (Target.BindThing.ThingType == g_emThingType.Npc)
				{
					var npcTarget = Target.BindThing as Npc;
					// A hit on an Npc whose health state is neither Normal nor Demon kills it
					// outright, skipping dodge and damage.
					if(npcTarget != null && npcTarget.HealthState != g_emNpcHealthState.Normal && npcTarget.HealthState != g_emNpcHealthState.Demon && !npcTarget.IsDeath)
					{
						//直接击杀
						npcTarget.PropertyMgr.BodyData.Kill();
						return;
					}
					dodgertae = npcTarget.GetProperty("NpcFight_BaseDodgeChance");
				}
				if (!World.RandomRate(dodgertae))
				{
					if (weapon != null)
					{
						// Example: weapon Damage 20, Rate 2, quality value 1.5 gives 20 × (1 +
						// 0.3) = 26, then ±20% random.
						float Damage = weapon.def.Item.Equip.Damage * (1 + weapon.Rate * 0.1f * weapon.GetQualityEquipValue()) * World.RandomRange(0.8f, 1.2f); //灵器
						Target.BindThing.ReduceDamage(Damage, npc);
						var networkobj2 = EffectPool.Instance.GetEffect(10001, Target.BindThing.ViewHitPos, 2);
					}
					if (Target.BindThing != null && Target.BindThing.ThingType == g_emThingType.Npc)
					{
						// Applies the skill's own damage to Npc targets with a bonus of 0–0.2 plus
						// the weapon's rate-quality term. If that call returns true and a weapon
						// is held, the weapon's attribute injury table is rolled as well. The
						// source name includes the weapon name only for non-normal weapons.
						if (Target.BindThing.ReduceDamage(skilldef, npc, World.RandomRange(0, 0.2f) + (weapon != null ? weapon.Rate * 0.1f * weapon.GetQualityEquipValue() : 0), weapon == null || weapon.IsNormalWeapon ? null : weapon.GetName()) && weapon != null)
						{
							//属性伤害
							GameDefine.RandomDamage(Target.BindThing as Npc, weapon.def.Item.Equip.AtkDamage, World.RandomRange(0, 0.2f) + weapon.Rate * 0.1f * weapon.GetQualityEquipValue(),
								npc.GetName()+ (weapon.IsNormalWeapon ? null : "的" + weapon.GetName()));
						}
					}
					string hitsound = FightDefine.GetHitSound(weapon != null ? weapon.def.Item.Equip.WeaponKind : g_emWeaponKind.None);
					if(!string.IsNullOrEmpty(hitsound) && npc.view != null)
					{
						npc.view.PlayAudio(hitsound);
					}
				}
				else
				{
					// A dodged or missed attack still calls ReduceDamage with 0 and the attacker,
					// so the target registers being attacked without losing anything.
					Target.BindThing.ReduceDamage(0,npc);
				}
			}
			else
			{
				Target.BindThing.ReduceDamage(0,npc);
			}

		}
		//法术伤害
		public void SkillDamageApply(FightBody Target, Npc npc, FightSkillDef skilldef)
		{
			//特效
			if (skilldef.HitEffect > 0)
			{
				// No null checks here: Target, its BindThing, npc and skilldef must all be
				// non-null.
				var networkobj = EffectPool.Instance.GetEffect(skilldef.HitEffect, Target.BindThing.ViewPos, 5);
			}
			if (skilldef.Kind == g_emFightSkillKind.Damage)
			{
				if(Target.BindThing.ThingType == g_emThingType.Npc)
				{
					var npcTarget = Target.BindThing as Npc;
					// Unlike melee, a Demon-state Npc is not exempt: any non-Normal, living Npc is
					// killed outright by a damage spell.
					if(npcTarget != null && npcTarget.HealthState != g_emNpcHealthState.Normal && !npcTarget.IsDeath)
					{
						//直接击杀
						npcTarget.PropertyMgr.BodyData.Kill();
						return;
					}
				}
				// When the spell lands, two injury rolls follow: one from the general skill table
				// and one from the table of the spell's element.
				if (Target.BindThing.ReduceDamage(skilldef, npc))
				{
					//属性伤害
					GameDefine.RandomDamage(Target.BindThing as Npc, GetFightDamages_Skill(), 1f, npc.GetName() +"释放的" + skilldef.DisplayName);
					GameDefine.RandomDamage(Target.BindThing as Npc, GetFightDamages_Element(skilldef.Element), 1f, npc.GetName() +"释放的" + skilldef.DisplayName);
				}
				
				// Targets that are not Npcs make the ?. expression null, which counts as not
				// flying, so they can also ignite. A non-flying target has a 20% chance to set
				// fire on its grid key.
				if ((skilldef.Element == g_emElementKind.Huo) && (Target.BindThing as Npc)?.IsFlying != true)
				{
					//火伤引燃地面
					if (World.RandomRate(0.2f))
					{
						if(npc != null)
						npc.map.Spread.AddFireAtKey(Target.BindThing.Key, 1);
					}
				}
			}
			else if (skilldef.Kind == g_emFightSkillKind.Health)
			{
				// Heals Ling by Value scaled with the caster's spell-power bonus, matching the
				// figure shown by GetSkillDesc.
				Target.BindThing.AddLing(skilldef.Value * (1 + npc.GetProperty("NpcFight_SpellPowerAddP")));
			}
			else if (skilldef.Kind == g_emFightSkillKind.Fabao)
			{
				// The Fabao, Skill and Sheild kinds cast the target to Npc, so their targets must
				// be Npcs. Value is the modifier strength and Value2 its duration, and the
				// FightModifier flag is set on each.
				var modifier = (Target.BindThing as Npc).AddModifier("Sys_FabaoPowerAdd", skilldef.Value);
				modifier.Duration = skilldef.Value2;
				modifier.FightModifier = true;
			}
			else if (skilldef.Kind == g_emFightSkillKind.Skill)
			{
				var modifier = (Target.BindThing as Npc).AddModifier("Sys_SkillPowerAdd", skilldef.Value);
				modifier.Duration = skilldef.Value2;
				modifier.FightModifier = true;
			}else if(skilldef.Kind == g_emFightSkillKind.Sheild)
			{
				var modifier = (Target.BindThing as Npc).AddModifier("Sys_SheildPowerAdd", skilldef.Value);
				modifier.Duration = skilldef.Value2;
				modifier.FightModifier = true;
			}
		}
		public List<FightBody> GetFightBodyByRadius(g_emFightCamp camp,Vector3 pos,float r)
		{
			List<FightBody> ret = new List<FightBody>();
			var bodys = GetFightBodys(camp);
			if(bodys != null)
			{
				foreach(var b in bodys)
				{
					if(!b.FB_IsVaild(null, true))continue;
					// Distance is measured in view space and the radius is inclusive; bodies that
					// fail FB_IsVaild with no attacker are skipped.
					if(Vector3.Distance(pos,b.BindThing.ViewPos) > r)continue;
					ret.Add(b);
				}
			}
			return ret;
		}
	}
}
