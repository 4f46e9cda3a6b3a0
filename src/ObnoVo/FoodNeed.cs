/*
 * Food need for NPCs. The value falls at a biome rate per level, scaled by
 * NutritionConsumeConstant, and may rise to 160. Level changes drive the EatFood command, hunger
 * moods and a player message. A value of -4 or lower resets to 0; outside combat it also applies
 * whole-body damage and requests a JobFeedHim lock on EatFood.
 */
using System;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 食物需求
    /// </summary>
    public class FoodNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public FoodNeed(Npc n) : base(g_emNeedType.Food, n)
        {
            this.NeedDef = n.map.Biomedef.Needs.Food;
            this.Range.y = 160;
        }
        protected override float GetSubValue()
        {
            if (npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
            {
                return 0;
            }
            int l = GetLevel();
            float v = NeedDef.SubSpeed[l - 1] * npc.GetProperty("NutritionConsumeConstant");

            // 睡着时能耗减少
            if (npc.IsSleeping)
            {
                v *= 0.33f;
            }
            // 有效值大于阈值后，习功对于能耗提升
            if (Value > 100)
            {
                // E.g. an asleep NPC above 100 drains at 0.33 × 20 = 6.6 times the base rate.
                v *= 20;
            }

            return v;
        }

        protected override void OnLevelChange(int level, int old)
        {
            var cmd = npc.AddCommandIfNotExist("EatFood");
            if (cmd.WorkParam == null || (int)cmd.WorkParam != level)
            {
                cmd.WorkParam0 = level;
                cmd.RefushCreateTime();
            }
            // Interrupts the current job only on reaching level 4, when that job is not this
            // command and the NPC is not fighting.
            if (level >= 2 && level == 4 && npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
            {
                if (npc.FightBody == null || !npc.FightBody.IsFighting)
                {
                    npc.JobEngine.InterruptJob("EatFood");
                    cmd.DebugFix(npc);
                }
            }
            // Levels 2 to 4 add Hungry3 to Hungry1; any other level clears the Hungry group.
            if (level == 2)
            {
                npc.AddMood("Hungry3");
            }
            else if (level == 3)
            {
                npc.AddMood("Hungry2");
            }
            else if (level == 4)
            {
                npc.AddMood("Hungry1");
            }
            else
            {
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("Hungry");
            }

            if (npc.IsPlayerThing)
            {
                // Message 4 is added on rising into level 4 and removed on falling back to 3 or
                // below.
                if (old < level && level >= 4)
                {
                    MsgMgr.Instance.AddMsg(4, npc);
                }
                if (old > level && level <= 3)
                {
                    MsgMgr.Instance.RemoveMsg(4, npc);
                }
            }
        }

        protected override void OnValueChange(float value, float old)
        {
            if (value <= -4f)
            {
                if (npc.FightBody == null || !npc.FightBody.IsFighting)
                {
                    if (!string.IsNullOrEmpty(NeedDef.Damage))
                    {
                        npc.PropertyMgr.BodyData.AddDamage("TheWholeBody", NeedDef.Damage, 1, true);
                        var cmdc = npc.AddCommandIfNotExist("EatFood");
                        cmdc.m_cLock.FixNpcJobLock("JobFeedHim");
                    }
                }
                // Set on the field so no callbacks fire; level 4 still matches a value of 0.
                m_fValue = 0;
            }
        }
    }
}
