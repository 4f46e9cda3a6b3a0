/*
 * A toil step for sleeping: it picks a bed, marks the NPC asleep and refills its rest need each
 * tick. It wakes the NPC when rest is full, the bed vanishes, a nightmare strikes or the school's
 * time plan calls it up. Along the way it adds moods from bed sharing, temperature, dreams and
 * disturbance. At night it may injure sleepers in rooms with bad feng shui. In treat mode it keeps
 * an unhealthy NPC in bed for recovery. A disturbance handler is registered on entry and removed
 * on leave, where the sleeping state set on entry is also undone.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilTakeRest : ToilBase
    {
         public override string ToilAnimation
        {
            get
            {
                //睡觉
                if (npc.Race.RaceType == g_emNpcRaceType.Wisdom)
                {
                    // Wisdom-race NPCs pick sleep001 with a 60% chance on each read, otherwise
                    // sleep002; other races use Sleep.
                    if (World.RandomRate(0.6f))
                        //睡觉
                        return  "sleep001";
                    return "sleep002";
                }

                return "Sleep";
            }
        }

        /// <summary>
        /// Not a JSON property; it is saved as an ID in the toil save data and resolved in
        /// OnAfterLoad.
        /// </summary>
        BuildingThing SleepBuilding;
        [JsonProperty]
        float dreamtime;
        [JsonProperty]
        bool dream;

        [JsonProperty]
        bool isDisturbed;

        [JsonProperty]
        bool treat;

        /// <summary>
        /// Accumulated dt since the last bad feng shui roll; it is not saved.
        /// </summary>
        float damagecheck;

        public ToilTakeRest()
        {

        }

        public ToilTakeRest(bool treatrest=false)
        {
            treat = treatrest;

        }
        protected override void OnGetSaveData(SL_Toil data)
        {
            if (SleepBuilding != null)
                data.nP1 = SleepBuilding.ID;
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            SleepBuilding = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            Job.NeedCMD = false;
            npc.IsSleeping = true;
            // The dream check fires once, when keeptime reaches this value.
            dreamtime = World.RandomRange(30, 100);
            if(treat)
            {
                npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_TREATSLEEP,1);
            }
            // Uses the building the NPC is in as the bed if it is a bed and none was given.
            if (npc.InBuilding != null && npc.InBuilding.def.Building.IsBed>0 && SleepBuilding == null)
                SleepBuilding = npc.InBuilding;
            if (SleepBuilding != null)
            {
                // Rank 0 counts as disturbed. Ranks 2 and 3 take the bed's first other owner as
                // spouse or lover for the mood text.
                int rank = GameDefine.CanShareThisBed(SleepBuilding, npc);
                if (rank == 0)
                {
                    isDisturbed = true;
                    npc.AddMood("SleepWithWhat");
                }
                if (rank == 2 || rank == 3)
                {
                    //夫妻或情人
                    Npc other = null;
                    foreach (Npc npc_ in SleepBuilding.Owners)
                    {
                        if (npc_ != npc)
                        {
                            other = npc_;
                            break;
                        }
                    }
                    if(rank == 2)
                        npc.AddMood("SleepWithSpouse", other.GetName());
                    if (rank == 3)
                        npc.AddMood("SleepWithLover", other.GetName());



                }

            }
            // Paired with RemoveEvent in OnLeaveToil; without that, the handler would outlive the
            // toil.
            EventMgr.Instance.RegisterEvent(g_emEvent.NpcSleepBeDisturbed, OnSleepBeDisturbed);
        }
        private void OnSleepBeDisturbed(Thing t, object[] objs)
        {

            // Only reacts for this NPC, and only while its health state is Normal.
            if (t != npc || npc.HealthState != g_emNpcHealthState.Normal)
                return;
            npc.AddMood("Sleep3");
            isDisturbed = true;
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            bool forcetreat = false;
            // In treat mode an unhealthy NPC cannot be interrupted and is forced to stay. A
            // healthy one stays while its health is below 0.7. A forced stay ignores full rest,
            // nightmares and the time plan, and skips the progress update.
            if(treat)
            {
                if(npc.HealthState != g_emNpcHealthState.Normal)
                {
                    Job.CantInterruptJob = true;
                    forcetreat = true;
                }else
                {
                    Job.CantInterruptJob = false;
                    if(npc.HealthValue<0.7f)
                        forcetreat = true;
                }
            }
            if(!forcetreat)
                SetProgress(npc.Needs.GetNeedValue(g_emNeedType.Rest) / 100);
            // A bed that has become invalid ends the sleep at once, counted as disturbed.
            if (SleepBuilding != null && !SleepBuilding.IsValid)
            {
                //如果床也不见了
                isDisturbed = true;
                npc.AddMood("Sleep3");
                unit.IsFinished = true;
                m_bDid = true;
                SleepBuilding = null;
                return;
            }
            //检查凶宅是否会对主人造成伤害
            damagecheck += dt;
            // Rolls about once per 1 of dt. At night, in a room ranked Bad, VeryBad or Worst, the
            // chance is 0.0001, 0.0002 or 0.0005. Disciples take meridian damage and others a
            // heart palpitation.
            if (damagecheck > 1)
            {
                damagecheck = 0;
                if (npc.AtRoom != null && World.Instance.IsNight())
                {
                    float extracheck = 0;
                    g_emFengshuiRank rank = npc.AtRoom.FengShui;
                    if (rank == g_emFengshuiRank.Bad)
                        extracheck = 0.0001f;
                    if (rank == g_emFengshuiRank.VeryBad)
                        extracheck = 0.0002f;
                    if (rank == g_emFengshuiRank.Worst)
                        extracheck = 0.0005f;
                    if (extracheck > 0 && World.RandomRate(extracheck))
                    {
                        if (npc.IsDisciple)
                        {
                            npc.PropertyMgr.BodyData.RandomDamage(1, "LingSpillsInjury", g_emBodyPartKind.Meridian).From = "凶宅";
                        }
                        else
                        {
                            npc.PropertyMgr.BodyData.AddDamage("Heart", "Palpitation", 1f).From = "凶宅";
                        }
                    }
                }
            }

            // Without a bed, or with a bed reporting no effectiveness, 0.7 is used.
            float buildingEff = 0.7f;
            if (SleepBuilding != null && SleepBuilding.RestEffectiveness > 0)
            {
                buildingEff = SleepBuilding.RestEffectiveness;
            }
            float temp = npc.map.GetTemperature(npc.Key);
            // These temperature checks run on every tick, not just once per sleep.
            if (temp < npc.GetProperty("ComfyTMin") - 10)
            {
                //低于舒适温度的-10度，会被惊醒
                isDisturbed = true;
                npc.AddMood("Sleep4");
            }
            if (temp > npc.GetProperty("ComfyTMax"))
            {
                isDisturbed = true;
                npc.AddMood("Sleep5");
            }
            // The gain per tick is 0.417 × efficiency × dt × FatigueRecoveryConstant. With both
            // factors and dt equal to 1, reaching 100 from zero takes about 240 ticks.
            float beds = npc.Needs.AddNeedValue(g_emNeedType.Rest, 0.417f * buildingEff * dt * npc.GetProperty("FatigueRecoveryConstant"));
            if (beds >= 100 && !forcetreat)
            {
                if (!isDisturbed)
                    npc.AddMood("Sleep1");
                unit.IsFinished = true;
                m_bDid = true;
                return;
            }
            // Both dream rolls happen in the same check, so a nightmare after a nice dream still
            // leaves the NPC disturbed. The nice-dream and nightmare chances add columns 5 and 4
            // of the school's feng shui row.
            if (!dream && unit.keeptime >= dreamtime)
            {
                dream = true;

                float addniceDreamValue = 0;
                float addNightMare = 0;

                if (World.RandomRate(npc.GetProperty("NiceDreamHappenPercent") + addniceDreamValue + GameDefine.SchoolFengShuiEffect[(int)SchoolMgr.Instance.FengShui][5]))
                {
                    //好梦
                    isDisturbed = false;
                    npc.AddMood("Sleep8");
                }

                if (World.RandomRate(npc.GetProperty("NightmareHappenPercent") + addNightMare + GameDefine.SchoolFengShuiEffect[(int)SchoolMgr.Instance.FengShui][4]))
                {
                    //噩梦
                    isDisturbed = true;
                    npc.AddMood("Sleep2");
                    if (!forcetreat)
                    {
                        unit.IsFinished = true;
                        m_bDid = true;
                        return;
                    }

                }
            }
            // Player-owned Wisdom NPCs wake once rest passes 30 if the current time plan is
            // neither None nor Sleep.
            if (npc.IsPlayerThing && npc.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                g_emTimePlanning curplaning = SchoolMgr.Instance.GetTimePlanning();
                if (!forcetreat && curplaning != g_emTimePlanning.None && curplaning != g_emTimePlanning.Sleep)
                {
                    if (beds > 30)
                    {
                        unit.IsFinished = true;
                        m_bDid = true;
                        return;
                    }
                }
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            //唤醒
            npc.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_TREATSLEEP);
            npc.IsSleeping = false;
            npc.JumpOutFromBuilding(false);
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcSleepBeDisturbed, OnSleepBeDisturbed);
            // No bed adds Sleep6, not being in a room adds Sleep7, and waking before completion
            // adds Sleep3.
            if (SleepBuilding == null)
            {
                npc.AddMood("Sleep6");
                isDisturbed = true;
            }
            //不在房间内睡觉
            if (npc.AtRoom == null)
            {
                npc.AddMood("Sleep7");
                isDisturbed = true; ;
            }
            if (!m_bDid)
            {
                npc.AddMood("Sleep3");
            }

        }
        public override string GetDesc()
        {
            return string.Format("睡觉");

        }
        public override string GetToilKey()
        {

            return "sleep";
        }
    }
}
