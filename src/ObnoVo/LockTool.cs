/*
 * Tracks how many units of a fixed capacity are locked and by which IDs, keeping a running total
 * beside a per-ID dictionary so the two can be recalibrated when they drift. Lock and UnLock
 * adjust both together, Fix rebuilds the total from the dictionary, and IsLocked reports when
 * capacity is used up. Only fields marked JsonProperty are serialized, so the total, the per-ID
 * map and the owner ID are saved, while Owner is looked up again from OwenerID on each read.
 * FixNpcJobLock releases holders whose current job no longer matches a given job name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LockTool
    {

        [JsonProperty]
        private int m_nLCount;
        [DefaultValue(1)]
        [JsonProperty]
        private int m_nTCount = 1;
        [JsonProperty]
        public int OwenerID;

        [JsonProperty]
        Dictionary<int, int> m_mapLockSave; //按键值记录锁定数量
        public LockTool(int tolcount = 1, ILockUnit owner = null)
        {
            if (owner != null)
                OwenerID = owner.ID;
            m_nTCount = tolcount;
        }
        public bool IsLocked
        {
            get { return CheckLocked(); }
        }
        public int LockCount
        {
            get { return m_nLCount; }
        }
        public int FreeCount
        {
            get { return m_nTCount - m_nLCount; }
        }
        public int ToltalCount
        {
            get { return m_nTCount; }
        }

      
        /// <summary>
        /// Resolves by ID range: a negative ID gives null, 900000 and above is searched as a
        /// command, and anything else as a thing.
        /// </summary>
        public ILockUnit Owner
        {
            get
            {
                if (OwenerID < 0)
                    return null;
                if (OwenerID >= 900000)
                    return CommandMgr.Instance.FindCommandByID(OwenerID);
                return ThingMgr.Instance.FindThingByID(OwenerID);
            }
        }
        //重新校准锁定数量
        public void Fix()
        {
            // Creating the map here lets Fix run before any Lock. The total becomes the sum of all
            // entries, so {5:2, 8:1} gives 3.
            if (m_mapLockSave == null)
                m_mapLockSave = new Dictionary<int, int>();
            int tol = 0;
            foreach (var d in m_mapLockSave)
            {
                tol += d.Value;
            }
            m_nLCount = tol;
        }
        /// <summary>
        /// Returns the units held by ID, or 0 when the map is absent or the ID has no entry.
        /// </summary>
        public int GetOwerCout(int ID)
        {
            int result = 0;
            if (m_mapLockSave == null)
                return result;
            m_mapLockSave.TryGetValue(ID, out result);
            return result;
        }
        public void ChangeTotalCount(int count, bool check = true)
        {
            // When G_LogProcessError returns true the lock count is recalibrated and logged, but
            // the new total is set in every case, even below the locked count when check is false.
            if (GException.G_LogProcessError(!check || count >= m_nLCount))
            {
                Fix();
                KLog.Dbg(OwenerID.ToString());
            }
            m_nTCount = count;
        }
        /// <summary>
        /// A zero capacity is never locked. A positive lock count with an empty map is treated as
        /// stale and zeroed. Otherwise it is locked once the lock count reaches capacity, e.g. 3 of
        /// 3.
        /// </summary>
        bool CheckLocked()
        {
            if (m_nTCount == 0)
                return false;
            if (m_nLCount > 0 && m_mapLockSave.Count == 0)
            {
                m_nLCount = 0;
                KLog.Err("LockerError");
            }
            return m_nLCount >= m_nTCount;
        }
        public void Lock(int ID, int count = 1)
        {
            // If G_LogProcessError returns true for the free-capacity test, the lock is abandoned
            // after Fix, so neither the total nor the map changes.
            if (GException.G_LogProcessError(m_nTCount - m_nLCount >= count, (Owner != null ? Owner.ID : 0) + " Lock Error:" + (m_nTCount - m_nLCount) + "<" + count))
            {
                Fix();
                KLog.Dbg(OwenerID.ToString());
                return;
            }
            if (m_mapLockSave == null)
                m_mapLockSave = new Dictionary<int, int>();
            // Example: with capacity 3, Lock(5,2) then Lock(5,1) gives m_nLCount 3, map {5:3},
            // FreeCount 0 and IsLocked true.
            m_nLCount += count;
            if (!m_mapLockSave.ContainsKey(ID))
            {
                m_mapLockSave[ID] = count;
            }
            else
                m_mapLockSave[ID] += count;
        }
        public void Lock(ILockUnit t, int count = 1)
        {
            Lock(t.ID, count);
        }
        public void UnLock(int ID, int count = 1)
        {
            // Both checks only log; the unlock below goes ahead either way.
            if (GException.G_LogProcessError(m_nLCount >= count))
            {
                KLog.Err("{0} : {1}", OwenerID, ID);

            }
            if (GException.G_LogProcessError(m_mapLockSave.ContainsKey(ID) && m_mapLockSave[ID] >= count))
            {
                KLog.Err("{0} : {1}", OwenerID, ID);

            }

            m_nLCount -= count;
            // The clamp keeps the total from going negative: a total of 1 with UnLock(id,2) gives
            // 0. An entry that reaches exactly zero is removed from the map.
            m_nLCount = UnityEngine.Mathf.Max(0, m_nLCount);
            if (m_mapLockSave.ContainsKey(ID))
            {
                m_mapLockSave[ID] -= count;
                if (m_mapLockSave[ID] == 0)
                    m_mapLockSave.Remove(ID);
            }
        }
        public void UnLock(ILockUnit t, int count = 1)
        {
            UnLock(t.ID, count);
        }

        /// <summary>
        /// Releases every unit the ID holds in one step and returns how many, or 0 if it holds
        /// none. The total is not clamped here.
        /// </summary>
        public int UnLockAllByOwner(int ID)
        {
            if (m_mapLockSave == null)
                return 0;
            if (!m_mapLockSave.ContainsKey(ID))
                return 0;
            int result = m_mapLockSave[ID];
            m_nLCount -= result;
            m_mapLockSave.Remove(ID);
            return result;

        }
        public int UnLockAllByOwner(ILockUnit t)
        {
            return UnLockAllByOwner(t.ID);
        }

        public void FixNpcJobLock(string name)
        {
            // IDs are collected first and released after the loop, because removing from a
            // dictionary while enumerating it throws. Only holders that resolve to an Npc with a
            // job engine, whose current job is missing or has a different name, are released. All
            // other IDs keep their locks.
            List<int> dellist = new List<int>();
            if (m_mapLockSave != null)
            {
                foreach (var l in m_mapLockSave)
                {
                    var npc = ThingMgr.Instance.FindThingByID(l.Key) as Npc;
                    if (npc != null && npc.JobEngine != null)
                    {
                        if (npc.JobEngine.CurJob == null
                        || npc.JobEngine.CurJob.jobdef == null
                        || npc.JobEngine.CurJob.jobdef.Name != name)
                        {
                            dellist.Add(l.Key);
                        }
                    }
                }
            }
            foreach (var id in dellist)
            {
                UnLockAllByOwner(id);
            }
        }
    }
}
