/*
 * A grid cell that AStarUtils creates once per key. Its cost is the sum of the units placed on it,
 * and its eight neighbours are looked up through the owning grid the first time they are needed.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 寻路格子：代价为其上各 AStarUnit 之和，代价不超过 MAX_WALK_COST 时可走
    /// </summary>
    public class AStarNode
    {
        public const int MAX_WALK_COST = 100;

        public int x { get; private set; }
        public int y { get; private set; }
        /// <summary>
        /// The key equals y * width + x, as set by AStarUtils.
        /// </summary>
        public int key { get; private set; }

        /// <summary>
        /// 使用者自己的标记（如迷雾已打开）
        /// </summary>
        public bool UserData;

        private AStarUtils m_Owner;
        private List<AStarUnit> m_lisUnits = new List<AStarUnit>(1);
        private List<AStarNode> m_lisLinks;

        public int Cost { get; private set; }

        public bool walkable
        {
            // A cell with no units is never walkable, even at cost 0. Units of 60 and 40 (total
            // 100) are walkable; 60 and 41 are not.
            get { return m_lisUnits.Count > 0 && Cost <= MAX_WALK_COST; }
        }

        /// <summary>
        /// 相邻的八个格子
        /// </summary>
        public List<AStarNode> links
        {
            get
            {
                // Built once and cached, including unwalkable neighbours. A corner cell has 3
                // links and an edge cell has 5.
                if (m_lisLinks == null)
                {
                    m_lisLinks = new List<AStarNode>(8);
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            AStarNode n = (dx == 0 && dy == 0) ? null : m_Owner.GetNode(x + dx, y + dy);
                            if (n != null)
                                m_lisLinks.Add(n);
                        }
                    }
                }
                return m_lisLinks;
            }
        }

        public AStarNode(AStarUtils owner, int x, int y, int key)
        {
            m_Owner = owner;
            this.x = x;
            this.y = y;
            this.key = key;
        }

        /// <summary>
        /// 加入一个代价单元；已在格子上的单元则只重新计算代价
        /// </summary>
        public void AddUnit(AStarUnit unit)
        {
            // The total is recomputed from every unit, so after a unit's SetCost, AddUnit must be
            // called with that unit again for Cost and walkable to reflect the change.
            if (!m_lisUnits.Contains(unit))
                m_lisUnits.Add(unit);
            int cost = 0;
            for (int i = 0; i < m_lisUnits.Count; i++)
                cost += m_lisUnits[i].Cost;
            Cost = cost;
        }

        public AStarUnit GetUnit(int index)
        {
            // An index out of range returns null instead of throwing.
            if (index < 0 || index >= m_lisUnits.Count)
                return null;
            return m_lisUnits[index];
        }
    }
}
