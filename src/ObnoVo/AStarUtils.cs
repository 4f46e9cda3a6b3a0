using System;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 格子地图上的 A* 寻路（八方向，不切墙角）。路径不含起点，含终点
    /// </summary>
    public class AStarUtils
    {
        /// <summary>
        /// Square root of 2, the length of a diagonal step.
        /// </summary>
        private const float DIAGONAL = 1.41421356f;

        private int m_nWidth;
        private int m_nHeight;
        private AStarNode[] m_arrNodes;

        //每次搜索复用的数据
        private float[] m_arrG;
        private int[] m_arrParent;
        private int[] m_arrStamp;
        private bool[] m_arrClosed;
        private int m_nStamp;
        /// <summary>
        /// Lowest priority is dequeued first. A node may be queued several times as its cost
        /// improves; extra copies are skipped when dequeued.
        /// </summary>
        private PriorityQueue<int, float> m_Open = new PriorityQueue<int, float>();

        public AStarUtils(int w, int h)
        {
            m_nWidth = w;
            m_nHeight = h;
            // Keys run row by row: with w=10, cell (3,2) gets key 23.
            m_arrNodes = new AStarNode[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                    m_arrNodes[y * w + x] = new AStarNode(this, x, y, y * w + x);
            }
            m_arrG = new float[w * h];
            m_arrParent = new int[w * h];
            m_arrStamp = new int[w * h];
            m_arrClosed = new bool[w * h];
        }

        public AStarNode GetNode(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_nWidth || y >= m_nHeight)
                return null;
            return m_arrNodes[y * m_nWidth + x];
        }

        public AStarNode GetNode(int key)
        {
            if (key < 0 || key >= m_arrNodes.Length)
                return null;
            return m_arrNodes[key];
        }

        /// <summary>
        /// 只看能否行走（每步代价相同）的最短路径。touch 为真时走到终点或其上下左右即可；stop(x,y) 为真的格子立即作为终点
        /// </summary>
        public List<int> FindGridPath(AStarNode start, AStarNode end, bool touch = false, Func<int, int, bool> stop = null)
        {
            return Search(start, end, touch, stop, false);
        }

        /// <summary>
        /// 按各格行走代价求最省的路径，参数同 FindGridPath
        /// </summary>
        public List<int> FindGridPathEx(AStarNode start, AStarNode end, bool touch = false, Func<int, int, bool> stop = null)
        {
            return Search(start, end, touch, stop, true);
        }

        private List<int> Search(AStarNode start, AStarNode end, bool touch, Func<int, int, bool> stop, bool usecost)
        {
            if (start == null || end == null)
                return null;
            // An empty list means no move is needed, while null (at the end) means no path exists.
            if (start == end || (touch && IsTouch(start, end)))
                return new List<int>();
            // Incrementing the stamp invalidates every cell's data from the previous search at
            // once.
            m_nStamp++;
            m_Open.Clear();
            // A parent of -1 marks the start, which is where BuildPath stops, so the start is left
            // out of the path. The start itself is never checked for walkability.
            Visit(start.key, 0, -1);
            m_Open.Enqueue(start.key, Heuristic(start, end));
            while (m_Open.Count > 0)
            {
                int cur = m_Open.Dequeue();
                // A stale duplicate of a node that was already expanded is skipped. Closed flags
                // were reset for this search in Visit, since every queued key was visited first.
                if (m_arrClosed[cur])
                    continue;
                m_arrClosed[cur] = true;
                AStarNode node = m_arrNodes[cur];
                // The start never satisfies stop, so the search cannot end at once on its own
                // cell.
                if (node != start)
                {
                    // Cells come out in order of cost, so the first cell matching any condition
                    // ends the search with the cheapest path found to it.
                    if (node == end || (touch && IsTouch(node, end)) || (stop != null && stop(node.x, node.y)))
                        return BuildPath(cur);
                }
                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        if (dx == 0 && dy == 0)
                            continue;
                        AStarNode next = GetNode(node.x + dx, node.y + dy);
                        if (next == null || !next.walkable)
                            continue;
                        // Moving from (0,0) to (1,1) needs both (1,0) and (0,1) to exist and be
                        // walkable.
                        if (dx != 0 && dy != 0)
                        {
                            //不切墙角
                            AStarNode a = GetNode(node.x + dx, node.y);
                            AStarNode b = GetNode(node.x, node.y + dy);
                            if (a == null || b == null || !a.walkable || !b.walkable)
                                continue;
                        }
                        int nk = next.key;
                        // The closed flag counts only when the stamp matches; otherwise it is left
                        // over from an earlier search.
                        if (m_arrStamp[nk] == m_nStamp && m_arrClosed[nk])
                            continue;
                        float step = (dx != 0 && dy != 0) ? DIAGONAL : 1f;
                        if (usecost)
                            step *= Math.Max(1, next.Cost);
                        float g = m_arrG[cur] + step;
                        // Records the cell on its first visit in this search, or whenever a
                        // cheaper route to it is found.
                        if (m_arrStamp[nk] != m_nStamp || g < m_arrG[nk])
                        {
                            Visit(nk, g, cur);
                            m_Open.Enqueue(nk, g + Heuristic(next, end));
                        }
                    }
                }
            }
            return null;
        }

        private void Visit(int key, float g, int parent)
        {
            if (m_arrStamp[key] != m_nStamp)
            {
                m_arrStamp[key] = m_nStamp;
                m_arrClosed[key] = false;
            }
            m_arrG[key] = g;
            m_arrParent[key] = parent;
        }

        private List<int> BuildPath(int key)
        {
            List<int> path = new List<int>();
            // Walks parent links back from the goal. Start, A, B gives [A, B] after the reverse.
            while (m_arrParent[key] >= 0)
            {
                path.Add(key);
                key = m_arrParent[key];
            }
            path.Reverse();
            return path;
        }

        private static bool IsTouch(AStarNode a, AStarNode b)
        {
            // Only the same cell or the four orthogonal neighbours count as touching; a diagonal
            // neighbour does not.
            return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) <= 1;
        }

        private static float Heuristic(AStarNode a, AStarNode b)
        {
            int dx = Math.Abs(a.x - b.x);
            int dy = Math.Abs(a.y - b.y);
            // Octile distance: dx=3, dy=1 gives 3 + 0.414 = 3.414, the cost of two straight steps
            // and one diagonal step.
            return Math.Max(dx, dy) + (DIAGONAL - 1f) * Math.Min(dx, dy);
        }
    }
}
