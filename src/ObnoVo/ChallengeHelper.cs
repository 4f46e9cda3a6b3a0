/*
 * Sends an enemy wave from a random map side every Interval days, counting from the day Enter was
 * called.
 */
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 挑战模式：每隔几天从地图边缘来一波敌人，挑战等级越高间隔越短、敌人越强
    /// </summary>
    public class ChallengeHelper
    {
        public int Index;
        private int m_nLastDay;

        public ChallengeHelper(int index)
        {
            Index = index;
        }

        //两波之间的天数
        public int Interval
        {
            // Index 0 gives 6 days, Index 3 gives 3, and Index 5 or more gives 1.
            get { return Mathf.Max(1, 6 - Index); }
        }

        public void Enter()
        {
            m_nLastDay = World.Instance.DayCount;
        }

        public void Step(float dt)
        {
            World w = World.Instance;
            // Without an earlier call to Enter, m_nLastDay is 0 and counting starts from day 0.
            if (w.DayCount - m_nLastDay < Interval)
                return;
            m_nLastDay = w.DayCount;
            // Grows with elapsed days. For example, Index 2 on day 12 has interval 4, so power is
            // 2 + 12/4 = 5.
            int power = Index + w.DayCount / Interval;
            w.map.AddEnemyAtSide("Human", (g_emThingDir)World.RandomRange(1, 5), power, g_emNpcRichLable.Normal);
        }
    }
}
