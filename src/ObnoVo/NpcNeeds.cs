/*
 * Holds one need per type for an NPC, keyed by the type's int value, and passes stepping, saving,
 * loading and value queries on to each need. Saving writes each raw Value. Loading pushes saved
 * values back through ChangeValue, so the upper bound still applies.
 */
using System.Collections.Generic;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class NpcNeeds
    {
        public Dictionary<int, NeedBase> m_mapNeeds;
        public NpcNeeds(Npc npc)
        {
            this.Me = npc;
            m_mapNeeds = new Dictionary<int, NeedBase>();
        }

        public Npc Me { get; private set; }


        public NeedBase GetNeed(g_emNeedType t)
        {
            // Indexer lookup: throws KeyNotFoundException when the type was never added, unlike
            // the query methods below.
            return m_mapNeeds[(int)t];
        }

        public void GetSaveData(SL_Npc data)
        {
            foreach (var item in m_mapNeeds)
            {
                data.Needs.Add((g_emNeedType)item.Key, item.Value.Value);
            }

        }
        public void AfterLoad(SL_Npc data)
        {
            if (data.Needs == null)
            {
                return;
            }
            foreach (var item in data.Needs)
            {
                // Every saved type must already be registered, or the indexer throws.
                m_mapNeeds[(int)item.Key].ChangeValue(item.Value);
            }
        }
        public void AddNeed(NeedBase need)
        {
            // Assigns by key, so adding a second need of the same type replaces the first.
            m_mapNeeds[(int)need.NeedType] = need;
        }
        /// <summary>
        /// 增加数值 负数为减少
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public float AddNeedValue(g_emNeedType type, float value)
        {
            if (!m_mapNeeds.TryGetValue((int)type, out NeedBase need))
            {
                return 0;
            }

            if (value == 0)
            {
                return need.Value;
            }

            // Goes through ChangeValue, so e.g. food at 150 plus 30 is capped at 160, while large
            // negatives are not floored.
            need.ChangeValue(need.Value + value);
            return need.Value;
        }
        /// <summary>
        /// 获取需求数值
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public float GetNeedValue(g_emNeedType type)
        {
            if (!m_mapNeeds.TryGetValue((int)type, out NeedBase n))
            {
                // 默认为 100
                return 100;
            }
            return n.RealValue;
        }

        /// <summary>
        /// 获取需求等级
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetNeedLevel(g_emNeedType type)
        {
            if (!m_mapNeeds.TryGetValue((int)type, out NeedBase n))
            {
                return 0;
            }
            // Recomputes from GetLevel rather than reading the cached Level property.
            return n.GetLevel();
        }


        /// <summary>
        /// 步进
        /// </summary>
        /// <param name="dt"></param>
        public void Step(float dt)
        {
            foreach (var n in m_mapNeeds)
            {
                n.Value.Step(dt);
            }
        }
    }
}
