/*
 * Keeps data of type T per integer grid key in a dictionary. A missing key reads as null, and
 * storing null removes the key.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 按格子 key 存放的稀疏数据（可整体存档）；设为 null 即删除
    /// </summary>
    public class GridManager<T> where T : class
    {
        private Dictionary<int, T> m_mapData = new Dictionary<int, T>();

        public T GetGridData(int key)
        {
            T v;
            m_mapData.TryGetValue(key, out v);
            return v;
        }

        public void SetGridData(int key, T data)
        {
            if (data == null)
                m_mapData.Remove(key);
            else
                m_mapData[key] = data;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it affect this manager.
        /// </summary>
        public Dictionary<int, T> GetAllData()
        {
            return m_mapData;
        }

        public void SetAllData(Dictionary<int, T> data)
        {
            // The input is copied, so later changes to the caller's dictionary do not reach the
            // manager, and null gives an empty map.
            m_mapData = data != null ? new Dictionary<int, T>(data) : new Dictionary<int, T>();
        }
    }
}
