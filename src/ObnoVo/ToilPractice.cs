/*
 * Runs a meditation toil for an NPC. It lasts a random 480–720 seconds, or less if the practice
 * need is already satisfied. While it runs, the NPC practices, lowers its practice need and gains
 * tree experience. OnEnterToil sets flags, a LingAbsorbSpeed override, an optional god modifier
 * and an element effect. OnLeaveToil undoes each of them and clears the practice moods. On
 * bad-fengshui rooms at night, a once-per-second roll can injure the NPC's meridians.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilPractice : ToilBase
    {

        /// <summary>
        /// Serialized so a reloaded toil keeps its original duration; the constructor rolls 0.8–1.2
        /// × 600 seconds.
        /// </summary>
        [JsonProperty]
        private float keeptime;

        /// <summary>
        /// Indexed by the Gong's element kind cast to int. A 0 entry means that element binds no
        /// effect.
        /// </summary>
        private static int[] Fazhen = { 0, 90020, 90021, 90022, 90023, 90024, 0 };

        public ToilPractice()
        {
            keeptime = World.RandomRange(0.8f, 1.2f) * 600;
        }

        private GameObject effectobj;
        
        /// <summary>
        /// Accumulates dt so the fengshui injury roll happens at most once per second of toil time.
        /// </summary>
        private float damagecheck;

        public override string ToilAnimation { get { return "dazuo"; } }

        void AddEffect()
        {
            var fazhen = Fazhen[(int)npc.PropertyMgr.Practice.Gong.ElementKind];
            if (fazhen == 0) { return; }
            effectobj = EffectPool.Instance.BindEffect(fazhen, npc, "RotHandle");
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Practice);
            npc.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTIVING, 1);
            npc.PropertyMgr.SetPropertyOverwrite("LingAbsorbSpeed", 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
            if (npc.PropertyMgr.Practice.GodCount > 0)
            {
                npc.AddModifier("SysGodPractice", 1);
            }
            AddEffect();
        }

        /// <summary>
        /// effectobj is not saved, so a toil that was running when saved rebinds its element
        /// effect.
        /// </summary>
        protected override void OnAfterLoad(SL_Toil data)
        {
            if (State == g_emJobToilState.Runing)
            {
                AddEffect();
            }
            base.OnAfterLoad(data);
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {

            // Reaching practice need level 3 or above ends the toil early as a success.
            if (npc.Needs.GetNeedLevel(g_emNeedType.Practice) >= 3)
            {
                unit.IsFinished = true;
                m_bDid = true;
                return;
            }
            
            damagecheck += dt;
            if (damagecheck > 1)
            {
                damagecheck = 0;
                if (npc.AtRoom != null && World.Instance.IsNight())
                {
                    float r = 0;
                    var fengshui = npc.AtRoom.FengShui;
                    // Per-second injury chance by fengshui rank: Bad 0.0001, VeryBad 0.0002, Worst
                    // 0.0005. Over a 600-second night session in a Worst room that is about 0.3
                    // expected injuries.
                    if (fengshui == g_emFengshuiRank.Bad)
                        r = 0.0001f;
                    if (fengshui == g_emFengshuiRank.VeryBad)
                        r = 0.0002f;
                    if (fengshui == g_emFengshuiRank.Worst)
                        r = 0.0005f;

                    if (r > 0 && World.RandomRate(r))
                    {
                        npc.PropertyMgr.BodyData.RandomDamage(1, "LingSpillsInjury", g_emBodyPartKind.Meridian).From = "凶宅";
                    }
                }
            }

            // The need falls by 0.2 per second, about 120 over a 600-second session. Tree
            // experience grows at 1 per second, a third of the skill-practice rate.
            npc.Needs.AddNeedValue(g_emNeedType.Practice, -0.2f * dt);
            npc.PropertyMgr.Practice.DoPractice(dt);
            npc.PropertyMgr.Practice.AddTreeExp(dt*1, false);
            SetProgress(unit.keeptime / keeptime);
            if (unit.keeptime >= keeptime)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("Practice", npc);
        }

        /// <summary>
        /// Reverses every change made in OnEnterToil. The GodCount check must match the one on
        /// entry so the modifier is removed only when it was added.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTIVING, 1);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
            npc.PropertyMgr.RemovePropertyOverwrite("LingAbsorbSpeed");
            npc.PropertyMgr.MoodData.RemoveMoodByGroup("SitCrosslegged");
            npc.PropertyMgr.MoodData.RemoveMoodByGroup("PracticeLing");
            npc.PropertyMgr.MoodData.RemoveMoodByGroup("PracticeElement");

            npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
            if (npc.PropertyMgr.Practice.GodCount > 0)
            {
                npc.RemoveModifier("SysGodPractice");
            }


            if (effectobj != null)
            {
                ResourceLoader.Inst.Recycle(effectobj);
                effectobj = null;
            }
        }

        public override string GetToilKey()
        {
            return "practice";
        }

        public override string GetDesc()
        {
            return string.Format("打坐修行");
        }

    }
}
