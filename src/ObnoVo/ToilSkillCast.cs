/*
 * Drives one NPC's skill cast through the sing, cast and cast-end phases inside a timed toil.
 * Entering takes the queued WaitCast request into Casting, picks a weapon attack animation for
 * normal attacks and starts singing. Each step then advances CastState by comparing the unit's
 * keeptime with the skill's timings. At the hit moment the static Cast applies damage, drains a
 * fabao or spawns missiles, and the toil finishes after the skill's cast time. Only the
 * JSON-marked fields are saved, so the skill definition is looked up again after loading.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;
using ObnoVo.UI;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilSkillCast : ToilBase
    {
        /// <summary>
        /// Index into the weapon's attack animation list. It stays -1 for any skill other than the
        /// normal attack, so the cast phases fall back to the skill's own CastAni and add no
        /// hit-point delay.
        /// </summary>
        [JsonProperty] private int normalAtkIndex = -1;
        [JsonProperty] private bool casted = false;
        /// <summary>
        /// Saved so that a loaded game resumes in the same phase. Free matches none of the step
        /// cases, so stepping does nothing until SingBegin sets Sing.
        /// </summary>
        [JsonProperty] private emSkillState CastState = emSkillState.Free;
        /// <summary>
        /// Saved so that the chosen animation index still refers to the same weapon's list after
        /// loading.
        /// </summary>
        [JsonProperty] private ThingDef WeaponDef = null;
        /// <summary>
        /// Not serialized, so OnEnterToil or OnAfterLoad must fill it before any step reads it.
        /// </summary>
        private FightSkillDef skilldef;

        public ToilSkillCast() : base()
        {
        }

        public ToilSkillCast(string skill) : base()
        {
            // 从Doer传递的参数不能保存到json(除了ID), 改为从状态机数据里获取
        }

        protected override bool OnCheckCondition()
        {
            // The toil only holds while a cast is in progress.
            if (npc.FightBody.Casting == null)
            {
                return false;
            }
            return true;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            // There is nothing to rebuild when no cast was underway at save time.
            if (npc.FightBody.Casting == null)
                return;

            skilldef = FightMgr.Instance.SkillTemplate.GetDef(npc.FightBody.Casting.Skill);
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            // Moving the request and clearing WaitCast consumes it once, so a later toil does not
            // start it again.
            npc.FightBody.Casting = npc.FightBody.WaitCast;
            npc.FightBody.WaitCast = null;
            if (npc.FightBody.Casting == null)
            {
                // 挣扎时会打断施法, tips的释放询问时被clear了WaitCast
                unit.IsFinished = true;
                return;
            }

            skilldef = FightMgr.Instance.SkillTemplate.GetDef(npc.FightBody.Casting.Skill);
            // For the normal attack, a weapon with 5 attack animations gets a random index. With
            // the hand-loss flag at 2 or more it uses index 3, or the last index when the list has
            // fewer than 4 entries, e.g. index 1 for a 2-entry list.
            if (npc.FightBody.Casting.Skill == npc.FightBody.NormalAttack)
            {
                WeaponDef = npc.Equip.GetWeapon().def;
                List<EquipData.AtkAniData> AtkAnis = WeaponDef.Item.Equip.AtkAnis;
                if (AtkAnis != null)
                    normalAtkIndex = World.RandomRange(0, AtkAnis.Count);
                if (AtkAnis != null && npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
                    normalAtkIndex = Mathf.Clamp(3, 0, AtkAnis.Count - 1);// 断手，使用脚踢
            }
            SingBegin();
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Keeps the NPC turned toward its fabao while it casts the fabao skill.
            if (skilldef.Name == "NormalFabao")
            {
                FabaoBase FB = FightMgr.Instance.FabaoMgr.GetFaBao(npc.FightBody.FabaoID);
                if (FB != null)
                    npc.view.Face2Pos(FB.Pos, false);
            }
            // The shield shows only while the shield skill is being cast and is hidden for every
            // other skill.
            if (skilldef.Name == "NormalShield")
            {
                npc.view.OpenShield();
            }
            else
            {
                npc.view.HideShield();
            }
            switch (CastState)
            {
                case emSkillState.Sing: SingStep(dt, unit); break;
                case emSkillState.Cast: CastStep(dt, unit); break;
                case emSkillState.CastEnd: CastEndStep(dt, unit); break;
            }
        }

        private void SingBegin()
        {
            // Spends the skill's cost and flags the NPC as singing. CastBegin removes the flag
            // again when the sing time ends.
            npc.FightBody.CostSkillLing(npc.FightBody.Casting.Skill);
            CastState = emSkillState.Sing;
            npc.AddSpecialFlag(g_emNpcSpecailFlag.SkillSing, 1);
            if (!string.IsNullOrEmpty(skilldef.SingAni))
            {
                npc.PlayAnimation(skilldef.SingAni, true);
            }
        }

        private void SingStep(float dt, KStateQUnit unit)
        {
            // keeptime counts from entering the toil, so this ratio rises from 0 to 1 over
            // SingTime.
            SetProgress(unit.keeptime / skilldef.SingTime);
            if (unit.keeptime >= skilldef.SingTime)
            {
                CastBegin();
            }
        }

        private void CastBegin()
        {
            npc.SubSpecialFlag(g_emNpcSpecailFlag.SkillSing, 1);
            CastState = emSkillState.Cast;
            // 动作适配
            if (normalAtkIndex >= 0)
            {
                List<EquipData.AtkAniData> AtkAnis = WeaponDef.Item.Equip.AtkAnis;
                npc.PlayAnimation(AtkAnis[normalAtkIndex].Name, true);
            }
            else if (!string.IsNullOrEmpty(skilldef.CastAni))
            {
                npc.PlayAnimation(skilldef.CastAni, true);
            }
        }

        private void CastStep(float dt, KStateQUnit unit)
        {
            float OffTime = 0f;
            if (normalAtkIndex >= 0)
            {
                List<EquipData.AtkAniData> AtkAnis = WeaponDef.Item.Equip.AtkAnis;
                // HitPoint is scaled by 0.033333, so a HitPoint of 9 delays the hit by about 0.3
                // s. With a SingTime of 1, the damage lands at a keeptime of about 1.3.
                OffTime = AtkAnis[normalAtkIndex].HitPoint * 0.033333f;
            }
            if (unit.keeptime >= skilldef.SingTime + OffTime)
            {
                // Cast runs once here because CastEndBegin moves the state out of Cast right after
                // it.
                Cast(npc);
                CastEndBegin();
            }
        }

        private void CastEndBegin()
        {
            CastState = emSkillState.CastEnd;
        }

        private void CastEndStep(float dt, KStateQUnit unit)
        {
            float OffTime = 0f;
            if (normalAtkIndex >= 0)
            {
                List<EquipData.AtkAniData> AtkAnis = WeaponDef.Item.Equip.AtkAnis;
                // Normal attacks wait an extra 0.1 s past the hit delay. With a HitPoint of 9, the
                // toil ends about 0.4 s after the skill's cast time.
                OffTime = AtkAnis[normalAtkIndex].HitPoint * 0.033333f + 0.1f;
            }

            if (unit.keeptime >= FightMgr.Instance.GetSkillCastTime(skilldef.Name, npc) + OffTime)
            { 
                unit.IsFinished = true;
                // Marks the toil as completed rather than cut short.
                m_bDid = true;
            }
        }

        /// <summary>
        /// Applies the effect of the skill in npc.FightBody.Casting, and a positive fid aims it at
        /// that fabao instead of the skill's own targets. The cooldown restarts first, so Air
        /// skills, which do nothing else, still go on cooldown.
        /// </summary>
        public static void Cast(Npc npc, int fid = 0)
        {
            npc.FightBody.RecoverCD(npc.FightBody.Casting.Skill);

            FightSkillDef skilldef = FightMgr.Instance.GetSkillDef(npc.FightBody.Casting.Skill);
            if (skilldef.Shape == g_emSkillShape.Air)
            {
                return;
            }
            else if (skilldef.Shape != g_emSkillShape.Missile)
            {
                if (fid > 0)
                {
                    FabaoBase FB = FightMgr.Instance.FabaoMgr.GetFaBao(fid);
                    if (FB != null)
                    {
                        // Drains ling from the fabao. The skill Value is raised by the spell power
                        // bonus only for Npc-type casters, e.g. Value 100 with a 0.2 bonus removes
                        // 120.
                        float OffLing = skilldef.Value * (npc != null && npc.ThingType == g_emThingType.Npc ? 1f + npc.GetProperty("NpcFight_SpellPowerAddP") : 1f);
                        if (FB.IsJieCloud)
                            OffLing *= 1f;
                        FB.AddLing(-OffLing);
                        if (skilldef.BombEffect > 0)
                            EffectPool.Instance.GetEffect(skilldef.BombEffect, FB.FB_TargetPos);
                        if (skilldef.HitEffect > 0)
                            EffectPool.Instance.GetEffect(skilldef.HitEffect, FB.FB_TargetPos);
                    }
                }
                else
                {
                    int TargetGrid = 0;
                    List<FightBody> Targets = npc.FightBody.GetSkillTargets(npc.FightBody.Casting, out TargetGrid);
                    // A grid of 0 means no target cell was found, so no bomb effect is placed.
                    if (skilldef.BombEffect > 0 && TargetGrid > 0)
                    {
                        EffectPool.Instance.GetEffect(skilldef.BombEffect, GridMgr.Inst.Grid2Postion(TargetGrid));
                    }
                    if (Targets != null && Targets.Count > 0)
                    {
                        foreach (var target in Targets)
                        {
                            // Skills with a NormalAtk value deal melee damage. Other skills apply
                            // skill damage once to disciples and to targets without an Npc, and
                            // five times to other NPCs.
                            if (skilldef.NormalAtk > 0)
                            {
                                FightMgr.Instance.MeleeDamage(target, npc, skilldef);
                            }
                            else
                            {
                                int repeat = 1;
                                if (target.Npc != null && false == target.Npc.IsDisciple)
                                {
                                    repeat = 5;
                                }
                                for (int i = 0; i < repeat; i++)
                                    FightMgr.Instance.SkillDamageApply(target, npc, skilldef);
                            }
                        }
                    }
                    else if (skilldef.HitEffect > 0)
                        EffectPool.Instance.GetEffect(skilldef.HitEffect, GridMgr.Inst.Grid2Postion(TargetGrid));
                }
            }
            else
            {
                if (fid > 0)
                {
                    // With a fabao id, a single missile is created toward that fabao.
                    FightMgr.Instance.MissileMgr.CreateMissile(skilldef, npc, 0, 0, fid);
                }
                else
                {
                    // Targeted selections send one missile per target, or, when none are found and
                    // the casting Key is set, one missile toward that Key. Point selections send a
                    // single missile at the cast Key and ThingID.
                    FightDefine.SelectHelper Selecthelper = FightDefine.SelectHelpers[skilldef.SelectType];
                    if (Selecthelper.Type != g_emFightSkillTargetType.Point)
                    {
                        int TargetGrid = 0;
                        List<FightBody> Targets = npc.FightBody.GetSkillTargets(npc.FightBody.Casting, out TargetGrid);
                        if (Targets != null && Targets.Count > 0)
                        {
                            foreach (var target in Targets)
                            {
                                FightMgr.Instance.MissileMgr.CreateMissile(skilldef, npc, target.BindThing.Key, target.BindThing.ID);
                            }
                        }
                        else if (npc.FightBody.Casting.Key > 0)
                        {
                            FightMgr.Instance.MissileMgr.CreateMissile(skilldef, npc, npc.FightBody.Casting.Key);
                        }
                    }
                    else
                        FightMgr.Instance.MissileMgr.CreateMissile(skilldef, npc, npc.FightBody.Casting.Key, npc.FightBody.Casting.ThingID);
                }
            }
        }

        /// <summary>
        /// Leaving in any phase, whether finished or cut short, returns the NPC to Idle and ends
        /// the cast, so OnCheckCondition fails afterward.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            npc.SubSpecialFlag(g_emNpcSpecailFlag.SkillSing, 1);
            npc.PlayAnimation("Idle", true);
            npc.FightBody.Casting = null;
        }

        public override string GetDesc()
        {
            return "施放";
        }
    }
}
