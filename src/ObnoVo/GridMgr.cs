/*
 * Maps a square grid of Size by Size cells to integer keys and back, and answers neighbourhood,
 * range, rectangle and distance queries in key form. One lazily created shared instance serves all
 * callers. Init sets Size and GridCount and must run before lookups, because with Size 0 every
 * coordinate maps to -1 and no key is valid. Most queries turn a key into (x,y) with Key2P, shift
 * it, and convert back through P2Key, where -1 marks a cell off the map. The constructor builds
 * the ring-ordered offset table once, and DoAroundKey and Base50ToKey reuse it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 地图格子：格子 (x,y) 的 key 为 y*Size+x，位置 (x,y,0) 为格子中心；key 0 兼作“无”
    /// </summary>
    public class GridMgr
    {
        private static GridMgr m_Inst;
        public static GridMgr Inst
        {
            get
            {
                if (m_Inst == null)
                    m_Inst = new GridMgr();
                return m_Inst;
            }
        }

        public const int AROUND_BASE = 50;

        public int Size { get; private set; }
        public int GridCount { get; private set; }

        /// <summary>
        /// 以 (0,0) 为中心、半径 50 内的偏移 {dx,dy}，一圈一圈由内向外排列（第 0 个为中心）
        /// </summary>
        public List<int[]> baseAround50 { get; private set; }

        public GridMgr()
        {
            // The capacity is the full 101 by 101 square, which is exactly what rings 0 to 50 add
            // up to: ring r holds 8r cells, and 1 + 8(1+...+r) = (2r+1)^2.
            baseAround50 = new List<int[]>((2 * AROUND_BASE + 1) * (2 * AROUND_BASE + 1));
            for (int r = 0; r <= AROUND_BASE; r++)
                AddRing(baseAround50, r);
        }

        /// <summary>
        /// 第 r 圈的偏移：从左下角起逆时针
        /// </summary>
        private static void AddRing(List<int[]> list, int r)
        {
            if (r == 0)
            {
                list.Add(new int[] { 0, 0 });
                return;
            }
            // Each side takes 2r cells and stops one short of the next corner, so no corner is
            // repeated. For r = 1 the order is
            // (-1,-1),(0,-1),(1,-1),(1,0),(1,1),(0,1),(-1,1),(-1,0).
            for (int x = -r; x < r; x++)
                list.Add(new int[] { x, -r });
            for (int y = -r; y < r; y++)
                list.Add(new int[] { r, y });
            for (int x = r; x > -r; x--)
                list.Add(new int[] { x, r });
            for (int y = r; y > -r; y--)
                list.Add(new int[] { -r, y });
        }

        public void Init(int size)
        {
            Size = size;
            GridCount = size * size;
        }

        public void Clear()
        {
            Size = 0;
            GridCount = 0;
        }

        public bool KeyVaild(int key)
        {
            // Key 0 is rejected along with negative keys and keys past the map, so the cell (0,0)
            // never passes this check.
            return key > 0 && key < GridCount;
        }

        /// <summary>
        /// 坐标转 key；出界时 clamp 为真则取边上的格子，否则返回 -1
        /// </summary>
        public int P2Key(int x, int y, bool clamp = false)
        {
            if (clamp)
            {
                // For a positive Size, clamping first makes the bounds check below pass: with Size
                // 10, (12,-3) becomes (9,0), which is key 9.
                x = Mathf.Clamp(x, 0, Size - 1);
                y = Mathf.Clamp(y, 0, Size - 1);
            }
            if (x < 0 || y < 0 || x >= Size || y >= Size)
                return -1;
            return y * Size + x;
        }

        public void Key2P(int key, out int x, out int y)
        {
            // Guards the modulo and division against Size 0 before Init, and returns (0,0) in that
            // case.
            if (Size <= 0)
            {
                x = 0;
                y = 0;
                return;
            }
            // Row-major inverse of P2Key: with Size 10, key 23 gives x = 3 and y = 2, and
            // P2Key(3,2) gives back 2*10+3 = 23.
            x = key % Size;
            y = key / Size;
        }

        public int[] Key2P(int key)
        {
            int x, y;
            Key2P(key, out x, out y);
            return new int[] { x, y };
        }

        public Vector3 Grid2Postion(int key)
        {
            int x, y;
            Key2P(key, out x, out y);
            return new Vector3(x, y, 0);
        }

        public Vector3 Grid2Postion(int x, int y)
        {
            return new Vector3(x, y, 0);
        }

        /// <summary>
        /// 位置所在格子；round 为真时取最近的格子中心，否则向下取整
        /// </summary>
        public int Postion2Key(Vector3 pos, bool round = false)
        {
            // Cell centres sit on whole coordinates, so rounding picks the nearest centre: (2.6,
            // 3.4) gives (3,3), while flooring gives (2,3).
            if (round)
                return P2Key(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
            return P2Key(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
        }

        public int GetGrid(int key, g_emGridDir dir, bool clamp = false)
        {
            int x, y;
            Key2P(key, out x, out y);
            return GetGrid(x, y, dir, clamp);
        }

        public int GetGrid(int x, int y, g_emGridDir dir, bool clamp = false)
        {
            // Up is +y and Down is -y. A direction not listed leaves x and y unchanged, so the
            // cell's own key comes back.
            switch (dir)
            {
                case g_emGridDir.Up: y++; break;
                case g_emGridDir.Right: x++; break;
                case g_emGridDir.Down: y--; break;
                case g_emGridDir.Left: x--; break;
                case g_emGridDir.LeftUp: x--; y++; break;
                case g_emGridDir.LeftDown: x--; y--; break;
                case g_emGridDir.RightUp: x++; y++; break;
                case g_emGridDir.RightDown: x++; y--; break;
            }
            return P2Key(x, y, clamp);
        }

        /// <summary>
        /// 上右下左四个格子，出界为 -1
        /// </summary>
        public List<int> GetFourWay(int key)
        {
            int x, y;
            Key2P(key, out x, out y);
            List<int> res = new List<int>(4);
            // The list always has four entries in the order up, right, down, left, and an off-map
            // cell stays in place as -1 so callers can index by direction. Unlike the methods
            // below, key 0 is not filtered out.
            res.Add(P2Key(x, y + 1));
            res.Add(P2Key(x + 1, y));
            res.Add(P2Key(x, y - 1));
            res.Add(P2Key(x - 1, y));
            return res;
        }

        /// <summary>
        /// 四个斜角的格子（不含出界的）
        /// </summary>
        public List<int> GetSideNeighbor(int key)
        {
            int x, y;
            Key2P(key, out x, out y);
            List<int> res = new List<int>(4);
            // The order is left-up, right-up, right-down, left-down, and AddVaild drops both
            // off-map cells and key 0.
            AddVaild(res, P2Key(x - 1, y + 1));
            AddVaild(res, P2Key(x + 1, y + 1));
            AddVaild(res, P2Key(x + 1, y - 1));
            AddVaild(res, P2Key(x - 1, y - 1));
            return res;
        }

        /// <summary>
        /// 周围八个格子（不含出界的）
        /// </summary>
        public List<int> GetNeighbor(int key)
        {
            int x, y;
            Key2P(key, out x, out y);
            List<int> res = new List<int>(8);
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (dx != 0 || dy != 0)
                        AddVaild(res, P2Key(x + dx, y + dy));
                }
            }
            return res;
        }

        /// <summary>
        /// 半径 r 的方形范围内的格子（含中心）；circle 为真时只取圆内的
        /// </summary>
        public List<int> GetAroundGrid(int key, int r, bool circle = false)
        {
            int x, y;
            Key2P(key, out x, out y);
            List<int> res = new List<int>();
            for (int dy = -r; dy <= r; dy++)
            {
                for (int dx = -r; dx <= r; dx++)
                {
                    // Squared lengths are compared to avoid square roots. With r = 2, offset (2,1)
                    // gives 5 > 4 and is skipped, while (2,0) gives 4 and is kept.
                    if (circle && dx * dx + dy * dy > r * r)
                        continue;
                    AddVaild(res, P2Key(x + dx, y + dy));
                }
            }
            return res;
        }

        /// <summary>
        /// 从中心一圈一圈向外遍历半径 r 内的格子；act(序号, key) 返回 false 时停止。序号按圈数排列，出界的格子也占序号
        /// </summary>
        public void DoAroundKey(int key, int r, Func<int, int, bool> act)
        {
            // Only the key range is checked, so key 0 is still accepted as a centre.
            if (key < 0 || key >= GridCount)
                return;
            int x, y;
            Key2P(key, out x, out y);
            int count = (2 * r + 1) * (2 * r + 1);
            List<int[]> offsets = baseAround50;
            // Radii above 50 build a fresh table for this call only. (2r+1)^2 entries make up
            // exactly rings 0 to r.
            if (r > AROUND_BASE)
            {
                offsets = new List<int[]>(count);
                for (int i = 0; i <= r; i++)
                    AddRing(offsets, i);
            }
            for (int i = 0; i < count; i++)
            {
                int k = P2Key(x + offsets[i][0], y + offsets[i][1]);
                // A skipped cell still uses up its index i, so i is the position in ring order,
                // not a count of visited cells.
                if (!KeyVaild(k))
                    continue;
                if (!act(i, k))
                    return;
            }
        }

        /// <summary>
        /// key 加上 baseAround50 中第 index 个偏移，出界为 -1
        /// </summary>
        public int Base50ToKey(int key, int index)
        {
            // Valid indices run from 0 to 10200, which matches the size of the cached table.
            if (index < 0 || index >= baseAround50.Count)
                return -1;
            int x, y;
            Key2P(key, out x, out y);
            return P2Key(x + baseAround50[index][0], y + baseAround50[index][1]);
        }

        /// <summary>
        /// 两个位置之间矩形内的格子（含边）
        /// </summary>
        public List<int> GetRectGrid(Vector3 begin, Vector3 end)
        {
            return GetRectGrid(Mathf.FloorToInt(begin.x), Mathf.FloorToInt(begin.y), Mathf.FloorToInt(end.x), Mathf.FloorToInt(end.y));
        }

        public List<int> GetRectGrid(int x1, int y1, int x2, int y2)
        {
            List<int> res = new List<int>();
            // The bounds are sorted and clipped to the map, so the corners may come in any order,
            // and a rectangle wholly off the map yields an empty list. Keys are listed row by row
            // from the lowest y, and key 0 is not filtered out.
            int minx = Mathf.Max(Mathf.Min(x1, x2), 0), maxx = Mathf.Min(Mathf.Max(x1, x2), Size - 1);
            int miny = Mathf.Max(Mathf.Min(y1, y2), 0), maxy = Mathf.Min(Mathf.Max(y1, y2), Size - 1);
            for (int y = miny; y <= maxy; y++)
            {
                for (int x = minx; x <= maxx; x++)
                    res.Add(y * Size + x);
            }
            return res;
        }

        /// <summary>
        /// 从起点沿较长的一边拉出的直线上的格子
        /// </summary>
        public List<int> GetLinearGrid(int x1, int y1, int x2, int y2)
        {
            // Ties go horizontal. From (1,1) to (4,2), |dx| = 3 >= |dy| = 1, so the cells (1,1) to
            // (4,1) on row y1 are returned, and the end point's other coordinate is ignored.
            if (Mathf.Abs(x2 - x1) >= Mathf.Abs(y2 - y1))
                return GetRectGrid(x1, y1, x2, y1);
            return GetRectGrid(x1, y1, x1, y2);
        }

        public int sqrDistance(int key1, int key2)
        {
            int x1, y1, x2, y2;
            Key2P(key1, out x1, out y1);
            Key2P(key2, out x2, out y2);
            // This is the squared Euclidean distance in cells: (0,0) and (3,4) give 25, and
            // Distance returns 5.
            return (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
        }

        public float Distance(int key1, int key2)
        {
            return Mathf.Sqrt(sqrDistance(key1, key2));
        }

        private void AddVaild(List<int> list, int key)
        {
            if (KeyVaild(key))
                list.Add(key);
        }
    }
}
