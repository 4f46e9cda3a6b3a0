/*
 * Practice energy from 0 to 9999, starting at 200, that refills only while sleeping, at a rate set
 * by PracticeFoodRecoveryConstant. Every 10 units spent raise NpcLingMaxValue once. Level 3 adds a
 * scanty-practice mood, which other levels remove.
 */
using System;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 修行能量: 对来自于人物角色的期望，值的范围在0-9999，生成时需设定最大值
    /// </summary>
    public class PracticeNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public PracticeNeed(Npc n) : base(g_emNeedType.Practice, n)
        {
            this.NeedDef = n.map.Biomedef.Needs.Rest;
            this.Value = 200;
            this.Range.x = 0;
            this.Range.y = 9999;
        }

        /// <summary>
        /// Levels: 30 and up is 1, [1,30) is 2, below 1 is 3.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 30)
            {
                return 1;
            }
            else if (RealValue >= 1 && RealValue < 30)
            {
                return 2;
            }
            return 3;

        }
        protected override float GetSubValue()
        {
            if(!npc.IsSleeping)
            {
                return 0;
            }

            // 注意负数!
            // 负数：能耗降低，为 正面影响
            var v = -0.01f * npc.GetProperty("PracticeFoodRecoveryConstant");

            return v;
        }
        protected override void OnValueChange(float value, float old)
        {
            // 消耗经口能量的10点触发1次深度修行.

            if (old > value)
            {
                this.offset += (old - value);
                float v = 10f;//总经口值达到 v 时触发属性变动
                // At most one increase per call: a drop of 25 from 0 gives one increase and leaves
                // 15 for the next drop.
                if (this.offset >= v)
                {
                    this.offset -= v;
                    npc.PropertyMgr.ModifierProperty("NpcLingMaxValue", 0, 0, 0.1f * npc.GetProperty("DeepPracticeSpeedSpecialCoefficient"));
                }
            }

            if (value < 0)
            {
                // Floors values below 0 that ChangeValue lets through, without firing callbacks.
                m_fValue = 0;
            }
        }

        /// <summary>
        /// Held only in memory; NpcNeeds saves just Value, so a new instance restarts the count at
        /// 0.
        /// </summary>
        float offset = 0;

        protected override void OnLevelChange(int level, int old)
        {
            var cmd = npc.AddCommandIfNotExist("PracticeFood");
            cmd.WorkParam0 = level;

            if (level == 3)
            {
                npc.AddMood("Mood_PracticeFoodScanty");
            }
            else
            {
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("Mood_PracticeFoodScanty");
            }
        }
    }
}
