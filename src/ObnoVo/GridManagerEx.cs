/*
 * Keeps per-cell values of type T in a sparse dictionary keyed by grid key, so only cells that
 * were set take memory. Reads of unset keys fall back to a default, and coordinate conversion and
 * validity checks go through the shared GridMgr instance.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 按格子 key 存放的数据，可取默认值、列出有数据的格子；设为 null 即删除
    /// </summary>
    public class GridManagerEx<T>
    {
        private Dictionary<int, T> m_mapData = new Dictionary<int, T>();

        public T GetGridData(int key)
        {
            return GetGridData(key, default(T));
        }

        public T GetGridData(int key, T def)
        {
            T v;
            if (m_mapData.TryGetValue(key, out v))
                return v;
            return def;
        }

        public T GetGridData(int x, int y, T def)
        {
            // There is no clamping here, so an (x,y) off the map becomes key -1, which normally
            // has no entry, and def is returned.
            return GetGridData(GridMgr.Inst.P2Key(x, y), def);
        }

        public void SetGridData(int key, T data)
        {
            if (data == null)
                m_mapData.Remove(key);
            else
                m_mapData[key] = data;
        }

        public List<int> GetExistDataKeys()
        {
            return new List<int>(m_mapData.Keys);
        }

        /// <summary>
        /// key 在地图内
        /// </summary>
        public bool IsVaild(int key)
        {
            return GridMgr.Inst.KeyVaild(key);
        }
    }
}
