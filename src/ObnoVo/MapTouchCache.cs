/*
 * Answers whether two grid cells lie in the same walkable region by flood-filling regions on
 * demand and caching a region number per cell. GetFlag fills the whole four-way-connected walkable
 * area around an unlabelled cell with a fresh number, and CheckPathable compares the numbers of
 * two cells, treating unwalkable cells as reaching nothing. Walkability comes from the world map,
 * using its fog-aware check when the cache was built with fog set. Clear() defers the reset to the
 * next Step, while Clear(int) resets at once; after a reset every cell is recomputed lazily.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 地图可达性检查，相同的Flag的走区域相同
    /// </summary>
    public class MapTouchCache
    {
        /// <summary>
        /// Region number per grid key: 0 means not yet examined, -1 means not walkable, and a
        /// positive value is the region the cell was filled into.
        /// </summary>
        private int[] Data = new int[0];
        private int size;

        /// <summary>
        /// Visited set for the current fill. Cells that already carry the current flag still count
        /// as walkable, so without this set they would be queued again.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> mapGrids = new Dictionary<int, int>();

        private System.Collections.Generic.Queue<int> check = new Queue<int>();
        private int flagmid = 1;
        private bool fog;

        public MapTouchCache(int s, bool isfog)
        {
            size    = s;
            Data    = new int[size * size];
            fog     = isfog;
        }

        private bool clearfog;

        public void Clear()
        {
            clearfog = true;
        }

        public void Clear(int key)
        {
            DoClear();
        }

        private void DoClear()
        {
            flagmid = 1;
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0;
            }
        }

        public void Step(float dt)
        {
            if (clearfog)
            {
                DoClear();
                clearfog = false;
            }
        }

        public bool CheckPathable(int okey, int tkey)
        {
            if (okey == 0 || tkey == 0)
            {
                return false;
            }
            int fok = GetFlagNodeKey(okey);
            int ftk = GetFlagNodeKey(tkey);
            return fok != -1 && fok == ftk;
        }

        /// <summary>
        /// An unlabelled cell asks the map. A labelled cell counts only if it already carries this
        /// flag, so -1 cells and cells of other regions stop the fill.
        /// </summary>
        private bool CheckWaleable(int key, int flag)
        {
            if (Data[key] == 0)
            {
                if (fog)
                {
                    return World.Instance.map.CheckDatakeyWalkAbleFog(key);
                }
                else
                {
                    return World.Instance.map.CheckDatakeyWalkAble(key);
                }
            }
            else
            {
                return Data[key] == flag;
            }
        }

        public int GetFlagNodeKey(int key)
        {
            return GetFlag(key);
        }

        public int GetFlag(int key)
        {
            if (Data[key] == 0)
            {
                // A fresh number is used up even when the starting cell turns out unwalkable and
                // is stored as -1.
                CheckTouch(key, flagmid++);
            }
            return Data[key];
        }

        private void CheckTouch(int gridkey, int flag = 1)
        {
            check.Clear();
            bool waleable = CheckWaleable(gridkey, flag);
            if (!waleable)
            {
                Data[gridkey] = -1;
                return;
            }

            mapGrids.Clear();
            mapGrids.Add(gridkey, 0);
            Data[gridkey] = flag;
            check.Enqueue(gridkey);

            while (check.Count > 0)
            {
                int c = check.Dequeue();

                List<int> wayRes = GridMgr.Inst.GetFourWay(c);
                foreach (int w in wayRes)
                {
                    if (w == -1)
                    {
                        continue;
                    }
                    int nei = w;
                    if (CheckWaleable(nei, flag) == true)
                    {
                        if (!mapGrids.ContainsKey(nei))
                        {
                            check.Enqueue(nei);
                            mapGrids.Add(nei, 0);
                            Data[nei] = flag;
                        }
                    }
                }
            }
        }
    }
}
