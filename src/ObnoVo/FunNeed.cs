/*
 * Fun need: starts at 100 and falls at a biome rate scaled by HappyConsumeConstant while the NPC
 * is awake and not incapacitated, stopping once at or below 0. Value changes pick one of six
 * Entertainment moods by band. Level changes update GetFun, interrupt jobs at level 3 outside
 * combat and post a player message.
 */
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 娱乐
    /// </summary>
    public class FunNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public FunNeed(Npc n) : base(g_emNeedType.Fun, n)
        {
            this.NeedDef = n.map.Biomedef.Needs.Fun;
            this.Value = 100;
        }
        protected override float GetSubValue()
        {
            if (npc.IsSleeping || npc.IsBrokenNeck|| npc.CheckHealthState(g_emNpcHealthState.Dying) || npc.CheckHealthState(g_emNpcHealthState.Coma) || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
            {
                return 0;
            }
            if (RealValue <= 0)
            {
                // Stops draining once empty; a single step may still overshoot slightly below 0.
                return 0;
            }
            int l = GetLevel();
            return NeedDef.SubSpeed[l - 1] * npc.GetProperty("HappyConsumeConstant");
        }

        /// <summary>
        /// Levels: 30 and up is 1, [0.01,30) is 2, anything lower is 3.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 30)
            {
                return 1;
            }
            else if (RealValue >= 0.01f && RealValue < 30)
            {
                return 2;
            }
            else
            {
                return 3;
            }
        }
        protected override void OnValueChange(float value, float old)
        {
            // 相同值时，不进行处理
            if ((int)value == (int)old && (value < 0.01f) == (old < 0.01f))
            {
                return;
            }
            if (value < 0.01)
            {
                npc.AddMood("Entertainment1");
            }
            else if (value >= 0.01 && value < 30)
            {
                npc.AddMood("Entertainment2");
            }
            else if (value >= 30 && value < 50)
            {
                npc.AddMood("Entertainment3");
            }
            else if (value >= 50 && value < 70)
            {
                npc.AddMood("Entertainment4");
            }
            else if (value >= 70 && value < 90)
            {
                npc.AddMood("Entertainment5");
            }
            else if (value >= 90)
            {
                npc.AddMood("Entertainment6");
            }
        }
        protected override void OnLevelChange(int level, int old)
        {
            var cmd = npc.AddCommandIfNotExist("GetFun");
            cmd.WorkParam0 = level;
            if (level >= 2 && level == 3 && npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
            {
                if (npc.FightBody == null || !npc.FightBody.IsFighting)
                {
                    npc.JobEngine.InterruptJob("GetFun");
                }
            }
            // Message 5 is posted only when rising into level 3.
            if (old < level && level == 3 && npc.IsPlayerThing)
            {
                MsgMgr.Instance.AddMsg(5, npc);
            }
        }
    }
}
