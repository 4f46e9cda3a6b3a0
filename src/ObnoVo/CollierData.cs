/*
 * Converts a collider table into offsets from the center cell, then turns those offsets into grid
 * keys around any chosen center key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 物体占格数据：由 ThingColliderData 的格子表（g_emThingColliderUnit 位标记：1 阻挡，2 中心，4 工作位）得出，
    /// 阻挡格与工作位都以相对中心格的偏移 {dx,dy} 保存（表的第一行在最上面）
    /// </summary>
    public class CollierData
    {
        private List<int[]> m_lisObstacles = new List<int[]>();

        /// <summary>
        /// 工作位偏移
        /// </summary>
        public List<int[]> Workspaces = new List<int[]>();

        /// <summary>
        /// 所有占格相对中心格的几何中心
        /// </summary>
        public Vector2 Center;

        /// <summary>
        /// 贴图相对中心格的偏移
        /// </summary>
        public Vector3 RenderOffset;

        /// <summary>
        /// Resets every output first, so an empty or null table leaves no obstacles, no workspaces,
        /// a zero Center and the raw offset.
        /// </summary>
        public void Init(int[,] data, Vector2 offset)
        {
            m_lisObstacles.Clear();
            Workspaces.Clear();
            Center = Vector2.zero;
            RenderOffset = new Vector3(offset.x, offset.y, 0);
            if (data == null || data.Length == 0)
                return;
            int lines = data.GetLength(0);
            int rows = data.GetLength(1);
            // When no cell has the center bit, the middle of the table is used.
            int cl = lines / 2, cr = rows / 2;
            bool found = false;
            // The first center-marked cell in row-major order wins.
            for (int i = 0; i < lines && !found; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    if ((data[i, j] & (int)g_emThingColliderUnit.EmptyCenter) != 0)
                    {
                        cl = i;
                        cr = j;
                        found = true;
                        break;
                    }
                }
            }
            int count = 0;
            Vector2 sum = Vector2.zero;
            for (int i = 0; i < lines; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    int v = data[i, j];
                    if (v == 0)
                        continue;
                    // X is the column minus the center column, and Y is the center row minus the
                    // row, so rows above the center get positive y. With the center at (1,1), cell
                    // [0,2] gives {1,1}.
                    int[] p = new int[] { j - cr, cl - i };
                    if ((v & (int)g_emThingColliderUnit.Base) != 0)
                        m_lisObstacles.Add(p);
                    // Workspace cells are left out of the Center average; every other nonzero cell
                    // counts toward it.
                    if ((v & (int)g_emThingColliderUnit.EmptyWorkspace) != 0)
                        Workspaces.Add(p);
                    else
                    {
                        sum += new Vector2(p[0], p[1]);
                        count++;
                    }
                }
            }
            if (count > 0)
                Center = sum / count;
            // Shifts the art by the footprint's mean offset, so it sits over the occupied cells
            // rather than over the center cell alone.
            RenderOffset += new Vector3(Center.x, Center.y, 0);
        }

        /// <summary>
        /// 以 key 为中心格时偏移 ws 所在的格子，出界为 -1
        /// </summary>
        public int GetKey(int key, int[] ws)
        {
            int x, y;
            GridMgr.Inst.Key2P(key, out x, out y);
            return GridMgr.Inst.P2Key(x + ws[0], y + ws[1]);
        }

        /// <summary>
        /// 以 key 为中心格时的阻挡格（新列表）；有阻挡格出界时为 null
        /// </summary>
        public List<int> GetObstacle(int key)
        {
            List<int> res = new List<int>(m_lisObstacles.Count);
            for (int i = 0; i < m_lisObstacles.Count; i++)
            {
                int k = GetKey(key, m_lisObstacles[i]);
                // A single out-of-range cell makes the whole placement invalid.
                if (!GridMgr.Inst.KeyVaild(k))
                    return null;
                res.Add(k);
            }
            return res;
        }
    }
}
