/*
 * Holds the sect table. SchoolGlobleMgr loads SchoolData rows from Settings/World/Schools.txt
 * during Init and then appends the sects stored in GlobleDataMgr. GetSchoolData serves lookups by
 * ID and RandomSchool picks a random entry from the same map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    //门派数据
    /// <summary>
    /// 门派数据
    /// </summary>
    public class SchoolData
    {
        public int ID;
        public string Name;
        public string Desc;
        public g_emSchoolLevel Level;
        public g_emPrestigeRank Rank;
        public string Gong;
        public string Miji;
        public int GLevel;
        public string GMaster;
    }
    //门派数据管理
    /// <summary>
    /// 门派数据管理
    /// </summary>
    public class SchoolGlobleMgr : IManagerModule
    {
        /// <summary>
        /// 单件
        /// </summary>
        public static SchoolGlobleMgr Instance;
        /// <summary>
        /// Keyed by SchoolData.ID for table rows, and by keys from 100000 upward for player sects.
        /// </summary>
        private Dictionary<int, SchoolData> m_mapSchoools = new Dictionary<int, SchoolData>();
        public SchoolGlobleMgr() { }
        /// <summary>
        /// GlobleDataMgr.Instance must already exist when Init runs, because LoadSchools reads
        /// PlayerSchools through it.
        /// </summary>
        public override void Init()
        {
            Instance = this;
            LoadSchools();
        }
        public override void Destroy()
        {
            Instance = null ;
        }
        /// <summary>
        /// 按概率随机一个门派ID
        /// </summary>
        /// <returns>门派ID</returns>
        public int RandomSchool()
        {
            // l is the number of times the enumerator is advanced, so it lands on the l-th entry
            // in enumeration order; for example, l = 3 returns the third key. On an empty map
            // MoveNext finds nothing and the returned key is 0.
            var itr = m_mapSchoools.GetEnumerator();
            int l = World.RandomRange(1,m_mapSchoools.Count +1);
            for(int i = 0; i < l; i++)
            {
                itr.MoveNext();
            }
            return itr.Current.Key;
        }
        /// <summary>
        /// 加载门派信息
        /// </summary>
        private void LoadSchools()
        {
            // Clears first, so a repeated Init rebuilds the map instead of mixing in old entries.
            m_mapSchoools.Clear();
            string path = GFileUtil.LocateFile("Settings/World/Schools.txt");
            string value = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);

            KTabObject tabObject = KTabReader.OpenString(value, System.Text.Encoding.UTF8);
            // Rows are read from 3 through tabObject.Row inclusive.
            for (int i = 3; i <= tabObject.Row; i++)
            {
                try
                {
                    SchoolData sd = new SchoolData();

                    sd.ID = tabObject.GetValue<int>(i, "ID", 0);
                    // Rows with a missing or zero ID are skipped, and a repeated ID replaces the
                    // earlier row.
                    if (sd.ID == 0)
                        continue;

                    sd.Level = tabObject.GetValue<g_emSchoolLevel>(i, "Level", g_emSchoolLevel.None);
                    sd.Name = tabObject.GetValue<string>(i, "Name");
                    sd.Desc = tabObject.GetValue<string>(i, "Desc");
                    sd.Rank = tabObject.GetValue<g_emPrestigeRank>(i, "Rank", g_emPrestigeRank.None);
                    sd.GLevel = tabObject.GetValue<int>(i,"GLevel");
                    sd.Gong = tabObject.GetValue<string>(i, "Gong");
                    sd.Miji = tabObject.GetValue<string>(i, "Miji");
                    sd.GMaster = tabObject.GetValue<string>(i, "GrandMaster");
                    m_mapSchoools[sd.ID] = sd;
                }
                catch (Exception e)
                {
                    // A row that throws is logged with the file and row number and left out, and
                    // loading continues with the next row.
                    KLog.Err(path + "\nROW:" + i + "\n" + e.ToString());
                }
            }
            if (GlobleDataMgr.Instance.PlayerSchools != null)
            {
                // Player sects get consecutive keys from 100000, so three sects take 100000,
                // 100001 and 100002 in PlayerSchools enumeration order. Their Desc is overwritten
                // with a text naming GMaster, on the same objects that GlobleDataMgr holds.
                int ind = 100000;
                foreach(var v in GlobleDataMgr.Instance.PlayerSchools)
                {
                    v.Value.Desc = string.Format("由{0}建立的新兴修仙门派，势力强劲且还在成长。",v.Value.GMaster);
                    m_mapSchoools[ind++] = v.Value;
                }
            }
        }
        /// <summary>
        /// Returns null for an unknown ID.
        /// </summary>
        public SchoolData GetSchoolData(int id)
        {
            SchoolData sd = null;
            m_mapSchoools.TryGetValue(id, out sd);
            return sd;
        }
    }
}
