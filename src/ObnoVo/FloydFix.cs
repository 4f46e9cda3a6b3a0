/*
 * Shortens a grid path greedily: from each kept point it jumps to the farthest later point still
 * reachable in a straight line, then continues from there.
 */
using System;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 路径平滑：去掉共线的点，再把能直线走通（不更费力）的拐点连成直线
    /// </summary>
    public static class FloydFix
    {
        public static List<int> Floyd(List<int> path, AStarUtils astar)
        {
            // Paths with fewer than 3 points have nothing to shorten.
            if (path == null || path.Count < 3 || astar == null)
                return path;
            List<int> res = new List<int>();
            int cur = 0;
            res.Add(path[0]);
            while (cur < path.Count - 1)
            {
                int next = cur + 1;
                int maxcost = Cost(astar, path[cur]);
                for (int j = cur + 1; j < path.Count; j++)
                {
                    // Each hop may only cross cells no costlier than the costliest point it skips.
                    // A missing node counts as int.MaxValue.
                    maxcost = Math.Max(maxcost, Cost(astar, path[j]));
                    // The next point is always accepted. Scanning stops at the first blocked line,
                    // so later points are not tried. For path A,B,C,D where A to C is clear but A
                    // to D is not, the result is A,C,D.
                    if (j > cur + 1 && !LineWalkable(astar, path[cur], path[j], maxcost))
                        break;
                    next = j;
                }
                res.Add(path[next]);
                cur = next;
            }
            return res;
        }

        private static int Cost(AStarUtils astar, int key)
        {
            AStarNode n = astar.GetNode(key);
            return n == null ? int.MaxValue : n.Cost;
        }

        /// <summary>
        /// 两格中心连线经过的格子都可走，且代价都不超过 maxcost
        /// </summary>
        private static bool LineWalkable(AStarUtils astar, int k1, int k2, int maxcost)
        {
            AStarNode a = astar.GetNode(k1);
            AStarNode b = astar.GetNode(k2);
            if (a == null || b == null)
                return false;
            int dx = b.x - a.x, dy = b.y - a.y;
            // Four samples per cell along the longer axis. For example, dx=3 and dy=1 give 12
            // samples.
            int steps = Math.Max(Math.Abs(dx), Math.Abs(dy)) * 4;
            int lx = a.x, ly = a.y;
            for (int i = 1; i <= steps; i++)
            {
                float t = (float)i / steps;
                int x = (int)Math.Round(a.x + dx * t, MidpointRounding.AwayFromZero);
                int y = (int)Math.Round(a.y + dy * t, MidpointRounding.AwayFromZero);
                // Samples that round to the cell just checked are skipped.
                if (x == lx && y == ly)
                    continue;
                if (!Passable(astar.GetNode(x, y), maxcost))
                    return false;
                // A diagonal move also needs both orthogonal neighbours passable, so the line
                // cannot cut a blocked corner.
                if (x != lx && y != ly && (!Passable(astar.GetNode(lx, y), maxcost) || !Passable(astar.GetNode(x, ly), maxcost)))
                    return false;
                lx = x;
                ly = y;
            }
            return true;
        }

        private static bool Passable(AStarNode n, int maxcost)
        {
            return n != null && n.walkable && n.Cost <= maxcost;
        }
    }
}
