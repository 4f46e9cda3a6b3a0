/*
 * A toil step where the NPC treats one damage on a patient, using a drug passed in or the item in
 * its hand. On leave it always uses up one unit of the drug. On completion, a successful roll sets
 * the damage's treatment value and duration and gives the patient a timed drug modifier. A failed
 * roll may worsen the damage's progress. Medicine experience is granted on every leave where the
 * damage still resolves. The drug and the damage are saved as IDs and resolved after loading.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using System;
using ObnoVo.Modifier;
using System.ComponentModel;


namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilTreat : ToilBase
    {
        ItemThing drug;
        NpcBodyData.NpcDamage damage;
        public ToilTreat()
        {

        }
        public ToilTreat(NpcBodyData.NpcDamage d,ItemThing drugitem = null)
        {
            damage = d;
            drug = drugitem;

        }
         public override string ToilAnimation
        {
            get
            {
                return "assemble";
            }
        }
        /// <summary>
        /// nP1 holds the drug, nP2 the patient owning the damaged part, and nP3 the damage ID on
        /// that patient.
        /// </summary>
        protected override void OnGetSaveData(SL_Toil data)
        {
            if (drug != null)
                data.nP1 = drug.ID;
            if (damage != null)
            {
                data.nP2 = damage.Part.Owner.ID;
                data.nP3 = damage.ID;
            }else
            {
                KLog.Err("OnGetSaveData errr");
            }
        }
        /// <summary>
        /// The damage is looked up on the patient, so a missing patient leaves damage null, and
        /// leaving then only consumes the drug.
        /// </summary>
        protected override void OnAfterLoad(SL_Toil data)
        {
            drug =  ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as ItemThing;
            var patient = ThingMgr.Instance.FindThingByID(TempLoadData.nP2) as Npc;
            if(patient!=null)
            {
                damage = patient.PropertyMgr.BodyData.GetDamage(TempLoadData.nP3);
            }
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            Npc patient = Job.CMD.OwnerThing as Npc;
            npc.view.Face2Pos(patient.ViewPos);
            //取出药
            if (drug == null)
                drug = npc.ItemInHand;
            // A drug that is still null after falling back to the hand is reported through
            // G_Assert.
            GException.G_Assert(drug != null);
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            //治疗速度
            float time = 24 / (npc.GetWorkEfficiency(Job)*npc.GetProperty("TreatSpeed"));
            // The duration is 24 / (efficiency × TreatSpeed), e.g. 1 × 2 gives 12.
            SetProgress(unit.keeptime / time);
            if (unit.keeptime >= time)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            //任何时候都要清理
            if (drug != null)
                drug.SubCount(1);
            if (damage == null)
                return;
            //真正药效处理,和进度计算
            if (m_bDid && World.RandomRate(npc.GetProperty("TreatSuccessChance")))
            {
                // Success needs both completion and a TreatSuccessChance roll; without a drug,
                // only favour is added.
                if (drug != null)
                {
                    // The duration is the drug's Duration times 600. The treatment value is the
                    // drug's Value plus TreatmentExpectQuality times a factor drawn between the
                    // min and max quality percents.
                    damage.TreatDuration = drug.def.Item.Drug.Duration*600;
                    // 计算药物效果
                    damage.Treat = drug.def.Item.Drug.Value+ npc.GetProperty("TreatmentExpectQuality")*World.RandomRange(npc.GetProperty("TreatmentRealQualityPercentMin"),npc.GetProperty("TreatmentRealQualityPercentMax"));

                    // 添加持续时间修饰符
                    var mod = damage.Part.Owner.PropertyMgr.AddModifier("Sys_DrugTime", 1, false);
                    mod.Name = drug.def.ThingName;
                    mod.Desc = string.Format("{0}正在发挥药效", drug.def.ThingName);
                    mod.Duration = damage.TreatDuration;
                }

                damage.Part.Owner.AddFavour(npc, "ThankTreat", null);
            }
            else if(World.RandomRate(0.6f))
            { //治疗失败，产生0-40%的抗药性
                // Example: progress 0.5 with a roll of 0.2 becomes 0.6, while 0.8 with 0.4 would
                // be 1.12 and is clamped to 0.9.
                damage.Progress = Mathf.Clamp(damage.Progress+ damage.Progress*World.RandomRange(0,0.4f),0,0.9f);
            }
            //医术技能值所获得经验(技能经验看技能所属工作的经验获得系数)
            float excontent = 1;
            // Experience is 24 times WorkKindEXPContent_Treat, granted whether treatment
            // succeeded, failed or was interrupted.
            excontent = npc.GetProperty("WorkKindEXPContent_Treat");
            npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Medicine, excontent* 24);
            Job.DoLoveJob();
        }
        public override string GetDesc()
        {
            return string.Format("治疗:{0}上的{1}", damage.Part.def.DisplayName, damage.def.DisplayName);

        }
        public override string GetToilKey()
        {

            return "treat";
        }
        //触发治疗故事
        protected override void OnNpcStoryTrigger()
        {
            // Passes the patient and a text naming the patient's treated body part to the story
            // system.
            NpcMgr.Instance.TriggerNpcStory("Treat", npc, damage.Part.Owner, string.Format("{0}的{1}",damage.Part.Owner.GetName(),damage.Part.def.DisplayName));
        }
    }
}
