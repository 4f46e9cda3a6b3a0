/*
 * Drains an animal's food value at a biome rate per level, a third as fast while asleep.
 * NeedBase.Step uses GetSubValue, and the Value setter then calls OnLevelChange and OnValueChange:
 * level changes keep the EatFood command's level current, and a value of -4 or lower applies the
 * biome's whole-body damage and resets to 0.
 */
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 动物的需求
    /// </summary>
    public class AnimalFoodNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public AnimalFoodNeed(Npc n) : base(g_emNeedType.Food, n)
        {
            this.NeedDef = n.map.Biomedef.Needs.Food;
        }

        protected override float GetSubValue()
        {
            if (npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
            {
                return 0;
            }
            int l = GetLevel();
            // SubSpeed is indexed by level minus one, so it needs an entry for each of the four
            // default levels.
            float v = NeedDef.SubSpeed[l - 1];
            if (npc.IsSleeping)
            {
                v *= 0.33f;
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
            if (level >= 2 && level == 4 && npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
            {
                npc.JobEngine.InterruptJob("EatFood");
            }
        }

        protected override void OnValueChange(float value, float old)
        {
            if (value <= -4f)
            {
                if (!string.IsNullOrEmpty(NeedDef.Damage))
                {
                    npc.PropertyMgr.BodyData.AddDamage("TheWholeBody", NeedDef.Damage, 1, true);
                }
                // Written to the field so the reset skips the setter's callbacks; Level stays 4,
                // which is also what 0 maps to.
                m_fValue = 0;
            }
        }
    }
}
