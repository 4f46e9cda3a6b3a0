/*
 * Runs fabao crafting from the item in the NPC's hand. Entry fixes the duration and takes the ling
 * cost. Steps only advance a timer. On exit a finished toil calls MakeFaBao, and an interrupted
 * one consumes the material and reports failure. MakeFaBao makes one success roll, then builds the
 * fabao from skill, mind state, luck, fengshui and NPC properties, drops it at the NPC's tile and
 * records achievements and stats. One unit of the material is consumed on every path.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilRefining : ToilBase
    {
        /// <summary>
        /// ID of the material, stored so later methods can find it again through ThingMgr after
        /// entry.
        /// </summary>
        [JsonProperty]
        private int itemID;

        [JsonProperty]
        private float costtime;

        public override string ToilAnimation { get { return "dazuo"; } }

        public ToilRefining()
        {
        }

        
        protected override void OnEnterToil(KStateQUnit unit)
        {
            itemID = npc.ItemInHand.ID;
            var stuff = ThingMgr.Instance.FindThingByID(itemID) as ItemThing;
            // Duration is (Rate × 80 + LingV / 100) / (1 + 0.02 × Manual level + speed bonus).
            // Example: Rate 2, LingV 1000, level 5 and no bonus give 170 / 1.1 ≈ 155 seconds.
            costtime = (stuff.Rate * 80 + stuff.LingV / 100) / (1 + 0.02f * npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual) + npc.GetProperty("FabaoMake_SpeedAddV"));

            // Ling cost grows with the square of the material's Rate: Rate 2 costs 2000 and Rate 3
            // costs 4500.
            int ling = npc.ItemInHand.Rate * npc.ItemInHand.Rate * 500;
            npc.AddLing(-ling);
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            SetProgress(unit.keeptime/costtime);
            if (unit.keeptime >= costtime)
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // m_bDid is true only when the full duration elapsed; any other exit counts as an
            // interrupted craft.
            if (m_bDid)
            {
                MakeFaBao();
            }
            else
            {
                var thing = ThingMgr.Instance.FindThingByID(itemID) as ItemThing;
                // An interrupted craft still consumes one unit of the material.
                thing.SubCount(1);

                MsgMgr.Instance.AddMsg((int)g_emMsgKind.CraftFail, npc);
                if (npc.InBuilding.View != null)
                {
                    npc.InBuilding.View.OnWorkFinished(false);
                }
            }

            if (World.Instance.NewBee)
            {
                TeachMgr.Instance.FinishTask(24);
            }
        }

        public override string GetDesc()
        {
            return "炼器中";
        }
        public override string GetToilKey()
        {
            return "refining";
        }

        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("Refining", npc, null, ThingMgr.Instance.FindThingByID(itemID).GetName());
        }

        private void MakeFaBao()
        {
            // The crafted kind comes from the job's command, which must be a CommandRefiningFabao.
            var kind = (Job.CMD as CommandRefiningFabao).kind;
            var stuff = ThingMgr.Instance.FindThingByID(itemID) as ItemThing;

            // Success chance is 0.6 − 0.4 × Rate + 0.1 × Manual level, plus a mind-state table
            // entry and a property bonus. Example: Rate 2 at level 5 gives 0.3 before the table
            // and the bonus.
            float ranrate = 0.6f - 0.4f * stuff.Rate + 0.1f * npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual) + GameDefine.MindState2Refining[npc.Needs.GetNeedLevel(g_emNeedType.MindState)] + npc.GetProperty("FabaoMake_SuccessRateAddV");
            if (World.RandomRate(ranrate))
            {
                var build = npc.InBuilding;
                // Luck plus the building's fengshui table value sets a random swing of −5× to +10×
                // percent. Example: a sum of 2 gives a multiplier between 0.90 and 1.20, which
                // scales the ling inheritance rate.
                float ludckhaidou = npc.PropertyMgr.Luck * 1f + GameDefine.FengShuiRefining[(int)build.FengShui];
                float haidou = 1 + World.RandomRange(ludckhaidou * -5, ludckhaidou * 10) / 100f;

                float leng = npc.GetProperty("FabaoMake_LingInheritRateAddV") * GameDefine.MindState2RefiningRate[npc.Needs.GetNeedLevel(g_emNeedType.MindState)] * haidou;

                float quality = npc.GetProperty("FabaoMake_QualityAddV") + npc.GetProperty("MadeQualityAddValue") + npc.GetProperty("ManufactureExpectQuality") * World.RandomRange(npc.GetProperty("ManufactureRealQualityPercentMin"), npc.GetProperty("ManufactureRealQualityPercentMax"));

                // The chance of a rate-twelve result scales with the raw mind-state value; a value
                // of 50 leaves the property unchanged.
                float rap = npc.GetProperty("FabaoMake_TwelveRateChance") * npc.Needs.GetNeedValue(g_emNeedType.MindState) / 50;

                var fabao = ThingMgr.Instance.AddFaBao(stuff,kind, leng,quality,rap);
                fabao.SetName(ThingMgr.Instance.RandomFabaoName(stuff, SchoolMgr.Instance.PrestigeRank));
                fabao.NeedClick = true;

                fabao.Author = npc.GetName();
                npc.map.DropItem(fabao, npc.Key);
                MsgMgr.Instance.AddMsg((int)g_emMsgKind.CraftSuccess, fabao, npc.GetName());
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Fabao, 1);
                if (fabao.Rate >= 12)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2001);

                }

                if (fabao.GetQuality() == 1)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2000);
                }

                // Success grants Rate² × 10 tree experience (Rate 3 gives 90), and failure grants
                // a flat 30.
                npc.PropertyMgr.Practice.AddTreeExp(fabao.Rate * fabao.Rate * 10, false);
                if (npc.InBuilding.View != null)
                {
                    npc.InBuilding.View.OnWorkFinished(true);
                }

                GameWatch.Instance.BuryingPoint(BuryingPointType.FabaoSuccess, new Dictionary<string, object>() { { "Stuff", stuff.GetName() }, { "Rate", fabao.Rate } });
                NpcMgr.Instance.TriggerNpcStory("RefiningSucceed", npc, null, fabao.GetName());
            }
            else
            {
                npc.PropertyMgr.Practice.AddTreeExp(30, false);
                NpcMgr.Instance.TriggerNpcStory("RefiningFailed", npc, null, stuff.GetName());
                MsgMgr.Instance.AddMsg((int)g_emMsgKind.CraftFail, npc);
                if (npc.InBuilding.View != null)
                {
                    npc.InBuilding.View.OnWorkFinished(false);
                }
                GameWatch.Instance.BuryingPoint(BuryingPointType.Refining, 0);
            }
            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Refining_Count, 1);
            // Exactly one unit of material is used up, whether the roll succeeded or failed.
            stuff.SubCount(1);
        }

    }
}
