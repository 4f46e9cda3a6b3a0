/*
 * Runs one of three skill-practice toils chosen by kind: 1 sends an attack fabao at a practice
 * building or at the NPC itself, 2 loops random spell animations with effects, and 3 shows and
 * repeatedly hits a shield. Each kind lasts a random 480–720 seconds or ends when the practice
 * need is met, grants tree experience three times faster than plain practice, and marks the NPC's
 * tile as a hot free point. Only keeptime, kind and fabaoid are saved; the castskill and hit
 * timers restart at zero after load.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilPracticeSkill : ToilBase
    {
        [JsonProperty]
        private float keeptime;

        /// <summary>
        /// Selects the practice mode: 1 = fabao, 2 = spell casting, 3 = shield. Other values run
        /// only the shared timer and need logic.
        /// </summary>
        [JsonProperty]
        private int kind;

        /// <summary>
        /// ID of the fabao created for kind 1, or 0 if none was made; OnLeaveToil recalls it only
        /// when it is positive.
        /// </summary>
        [JsonProperty]
        private int fabaoid;
        

        /// <summary>
        /// Seconds until the next kind-2 animation; not saved, so it is 0 after load, and the first
        /// step then casts at once.
        /// </summary>
        private float castskill;

        /// <summary>
        /// Seconds until the next kind-3 shield hit. Starting at 0, it makes the first step trigger
        /// a hit, and OpenShield there restores the shield after load.
        /// </summary>
        private float hit;

        public ToilPracticeSkill()
        {
        }
        public ToilPracticeSkill(int k)
        {
            kind = k;
        }
        string[] CastAni = { "LJjineng7", "LJjineng8", "LJjineng9", "LJjineng10", "LJjineng11" };
        protected override void OnEnterToil(KStateQUnit unit)
        {
            // Duration is rolled on entry, not in the constructor, and saved, so a reload does not
            // reroll it.
            keeptime = World.RandomRange(0.8f, 1.2f) * 600;
            npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Skill);
            if (kind == 1)
            {
                var item = npc.Equip.GetEquip(g_emEquipType.AtkFabao);
                if (item != null)
                {
                    var fabao = FightMgr.Instance.FabaoMgr.CreateFaBao(item, npc, 0, g_emFaBaoMode.Practice);
                    BuildingThing atkbuilding = null;
                    // Only 30% of the time is a practice building within range 30 searched for.
                    // Otherwise, or when none is found, the fabao targets the NPC's own FightBody.
                    if (World.RandomRate(0.3f))
                    {
                        atkbuilding = npc.map.Things.FindBuilding(npc, 30, "AtkPractice");
                    }
                    if (atkbuilding != null)
                    {
                        fabao.SetTarget(atkbuilding.FightBody);
                    }
                    else
                    {
                        fabao.SetTarget(npc.FightBody);
                    }
                    fabaoid = fabao.ID;
                }
                npc.PlayAnimation("Fabao");
            }
            else if (kind == 3)
            {
                if (npc.view != null)
                {
                    npc.view.OpenShield();
                }
                npc.PlayAnimation("chuangong1");
            }
            else if (kind == 2)
            {
                // A tiny positive value, so the first spell animation plays on the first step.
                castskill = 0.01f;
            }
            // Paired with RemoveHotFreePoint in OnLeaveToil on the same key.
            npc.map.AddHotFreePoint(npc.Key);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (npc.Needs.GetNeedLevel(g_emNeedType.Practice) >= 3)
            {
                unit.IsFinished = true;
                m_bDid = true;
                return;
            }
            npc.PropertyMgr.Practice.AddTreeExp(dt * 3, false);
            npc.Needs.AddNeedValue(g_emNeedType.Practice, -0.2f * dt);

            SetProgress(unit.keeptime / keeptime);
            if (kind == 3)
            {
                if (hit >= 0)
                {
                    hit -= dt;
                    if (hit <= 0)
                    {
                        if (npc.view != null)
                        {
                            npc.view.OpenShield();
                            npc.view.ShieldHit();
                        }
                        // Later hits come every 0.2–1 seconds.
                        hit = World.RandomRange(0.2f, 1f);
                    }
                }
            }
            else if (kind == 2)
            {
                if (castskill >= 0)
                {
                    castskill -= dt;
                    if (castskill <= 0)
                    {
                        // Picks any entry of CastAni. There is a 1% chance of an Aoe effect and
                        // otherwise a Single effect for the Gong's element. The next cast waits
                        // for the length of the animation played.
                        var ani = CastAni[World.RandomRange(0, CastAni.Length)];
                        npc.PlayAnimation(ani);
                        int efc = 0;
                        if (World.RandomRate(0.01f))
                        {
                            efc = EffectPool.Instance.RandomEffect(g_emSkillShape.Aoe, g_emFightSkillTargetTeam.None, npc.PropertyMgr.Practice.Gong.ElementKind);
                            

                        }else
                        {
                            efc = EffectPool.Instance.RandomEffect(g_emSkillShape.Single, g_emFightSkillTargetTeam.None, npc.PropertyMgr.Practice.Gong.ElementKind);
                        }
                        if (npc.view != null)
                        {
                        // The effect is made only when the NPC has a view, and it is parented to
                        // RotHandle so it follows the model.
                        var effect = EffectPool.Instance.GetEffect(efc, npc.ViewHitPos, 5);

                        effect.transform.SetParent(npc.view.RotHandle);
                        }

                        castskill = NpcMgr.Instance.AniData.GetAnimationData(ani).length;
                    }
                }
            }
            if (unit.keeptime >= keeptime)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        /// <summary>
        /// Cleans up per kind: recalls the kind-1 fabao if it still exists, closes the kind-3
        /// shield, and then removes the hot point, behaviour kind and flags shared by all kinds.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (fabaoid > 0)
            {
                var fabao = FightMgr.Instance.FabaoMgr.GetFaBao(fabaoid);
                if (fabao != null)
                {
                    fabao.Recall(false);
                }
            }

            if (kind == 3)
            {
                if (npc.view != null)
                {
                    npc.view.CloseShield();
                }
            }

            npc.map.RemoveHotFreePoint(npc.Key);
            npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
        }

        /// <summary>
        /// Kind 2 maps to practiceskill1, kind 3 to practiceskill2 and kind 1 to practiceskill3;
        /// any other kind falls back to practiceskill1.
        /// </summary>
        public override string GetToilKey()
        {
            if (kind == 2)
            {
                return "practiceskill1";
            }
            if (kind == 3)
            {
                return "practiceskill2";
            }
            if (kind == 1)
            {
                return "practiceskill3";
            }
            return "practiceskill1";
        }
        public override string GetDesc()
        {
            if (kind == 2)
            {
                return "术法";
            }
            if (kind == 3)
            {
                return "护体";
            }
            if (kind == 1)
            {
                return "御物";
            }
            // Kinds other than 1–3 have an empty description.
            return string.Empty;
        }
    }
}
