/*
 * Rest drain for animals that replaces RestNeed's overrides with a simpler version: biome rest
 * rates without the fatigue property or the empty-value check, and level changes that only update
 * TakeRest, with no moods or messages.
 */
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 动物的需求
    /// </summary>
    public class AnimalRestNeed : RestNeed
    {
        BiomeNeedData NeedDef;
        public AnimalRestNeed(Npc n) : base(n)
        {
            this.NeedDef = n.map.Biomedef.Needs.Rest;
            // Value is already 100 from the base constructors, so this assignment hits the
            // setter's equal-value early return.
            this.Value = 100;
        }

        protected override float GetSubValue()
        {
            if (npc.IsSleeping || npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
            {
                return 0;
            }

            if (npc.CheckHealthState(g_emNpcHealthState.Coma))
            {
                return 0;
            }

            int l = GetLevel();
            float v = NeedDef.SubSpeed[l - 1];
            if (npc.CheckHealthState(g_emNpcHealthState.Downed) || npc.CheckHealthState(g_emNpcHealthState.Dying))
            {
                // Downed or dying triples the drain, e.g. a rate of 0.2 becomes 0.6 per unit of
                // time.
                v *= 3;
            }
            return v;
        }
        protected override void OnLevelChange(int level, int old)
        {
            var cmd = npc.AddCommandIfNotExist("TakeRest");
            cmd.WorkParam0 = level;
            if (level >= 2 && level == 4 && npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
            {
                npc.JobEngine.InterruptJob("TakeRest");
            }
        }
    }
}
