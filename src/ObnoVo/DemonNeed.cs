/*
 * Tracks a disciple's demon value, which starts at 0, rises while mood stays below 30 and may
 * start an IamDemon command as it rises. GetSubValue returns a negative rate so Step raises the
 * value, OnValueChange rolls a chance on each rise at level 1 or more, and starting a new command
 * halves the value.
 */
using UnityEngine;


namespace ObnoVo
{
    public class DemonNeed : NeedBase
    {
        public DemonNeed(Npc n) : base(g_emNeedType.Demons, n)
        {
            this.Value = 0;
        }

        /// <summary>
        /// Levels: below 30 is 0, [30,50) is 1, [50,80) is 2, 80 and up is 3.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 30 && RealValue < 50)
            {
                return 1;
            }
            else if (RealValue >= 50 && RealValue < 80)
            {
                return 2;
            }
            else if (RealValue >= 80)
            {
                return 3;
            }
            return 0;
        }

        protected override float GetSubValue()
        {
            // 只有弟子才有心魔
            if (npc.Rank != g_emNpcRank.Disciple)
            {
                return 0;
            }

            if (npc.PropertyMgr.MoodData.RealMoodValue < 30)
            {
                // Negative so that Step, which subtracts, increases the value; the rate scales
                // with the MindState2Demon entry for the current mind-state level.
                return -0.01f * GameDefine.MindState2Demon[npc.Needs.GetNeedLevel(g_emNeedType.MindState)];
            }
            else
            {
                return 0;

            }
        }
        protected override void OnLevelChange(int level, int old)
        {
        }

        protected override void OnValueChange(float value, float old)
        {
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }
            // 加载前会强制设置为 0 ，且加载完成后会存储所有心魔需求值，此时跳过即可
            if (value == 100 && old == 0)
            {
                return;
            }
            if (value > old && Level > 0)
            {
                float diff = value - old;
                // The chance grows with the square of the step, e.g. diff 0.5 at Value 60 gives
                // (0.25 + 0.02) / 100 = 0.0027.
                float rate = (diff * diff + Value / 3000) / 100f;
                if (World.RandomRate(rate) && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NoDemon))
                {
                    var cmd = npc.CheckCommandSingle("IamDemon");
                    if (cmd == null)
                    {
                        npc.JobEngine.InterruptJob("IamDemon");
                        cmd = npc.AddCommandIfNotExist("IamDemon");
                        // Re-enters the setter, which recomputes Level before the next line reads
                        // it; the nested OnValueChange sees a fall and does nothing. E.g. 60
                        // becomes 30, at level 1.
                        Value = Value / 2;
                    }
                    cmd.WorkParam0 = Level;
                    if (npc.IsPlayerThing && !npc.IsVistor)
                    {
                        GameWatch.Instance.Achievement.UnLockAchievement(2017);// 触发成就-来自心魔的警告
                        UILogicMgr.Instance.ShowMiniHelp(32, true);//心魔一定程度时弹出小提示
                    }
                }
            }
        }
    }
}
