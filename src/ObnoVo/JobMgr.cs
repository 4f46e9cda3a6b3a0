/*
 * Loads job definitions from XML, creates job objects by reflection from a definition's
 * DriverClass, and tracks started jobs by ID for lookup and saving. A job gets its ID when it is
 * registered, not when it is created. The ID counter is saved and restored, so IDs keep rising
 * across loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 工作管理：读取JobDef，按DriverClass创建Job，登记运行中的Job并随存档保存
    /// </summary>
    public class JobMgr : IManagerModule
    {
        public static JobMgr Instance { get; private set; }

        int m_nJobID = 1;

        Dictionary<string, JobDef> m_mapDefs = new Dictionary<string, JobDef>();

        Dictionary<int, JobBase> m_mapJobs = new Dictionary<int, JobBase>();

        public override void Init()
        {
            Instance = this;
            // Every .xml file under the folder and its subfolders is read as one JobDefs list. A
            // later definition with the same Name replaces an earlier one, and a file that fails
            // to parse is logged and skipped without stopping the rest.
            string[] xmls = Directory.GetFiles(GFileUtil.LocateFile("Settings/JobDef"), "*.xml", SearchOption.AllDirectories);

            for (int i = 0; i < xmls.Length; i++)
            {
                try
                {
                    string txt = GFileUtil.ReadTXT(xmls[i].Replace("\\", "/"));
                    if (txt.Length == 0)
                        continue;

                    var sSerializer = new XmlSerializer(typeof(JobDefs));
                    var defs = sSerializer.Deserialize(new StringReader(txt)) as JobDefs;

                    foreach (var def in defs.Defs)
                        m_mapDefs[def.Name] = def;
                }
                catch (Exception ex)
                {
                    KLog.Err(xmls[i] + "\n" + ex.ToString());
                }
            }

            KLog.Log(KLogLevel.LOG, "Load JobDefs Count:" + m_mapDefs.Count);
        }

        public JobDef GetDef(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            JobDef def = null;
            m_mapDefs.TryGetValue(name, out def);
            return def;
        }

        /// <summary>
        /// 创建Job（不登记，开始时由JobNpcEngine登记）
        /// </summary>
        public JobBase CreateJob(string name, Command cmd = null, params object[] objs)
        {
            JobDef def = GetDef(name);
            if (def == null)
            {
                KLog.Err("JobDef not found:" + name);
                return null;
            }

            // The type name is prefixed with the ObnoVo namespace and matched ignoring case, and a
            // missing class throws instead of returning null.
            Type type = Type.GetType("ObnoVo." + def.DriverClass, true, true);
            JobBase job = (JobBase)Activator.CreateInstance(type);
            job.SetDef(def);
            job.CMD = cmd;
            // A null objs array is replaced with an empty one before OnInit sees it.
            job.Init(objs ?? new object[0]);
            return job;
        }

        public JobBase FindJobByID(int id)
        {
            JobBase job = null;
            m_mapJobs.TryGetValue(id, out job);
            return job;
        }

        public void RegisterJob(JobBase job)
        {
            if (job == null)
                return;
            // An ID that is already above 0, such as one restored from a save, is kept.
            if (job.ID <= 0)
                job.ID = m_nJobID++;
            if (job.jobdef == null)
            {
                //直接new出来的Job（如JobGoToWalkable），按类名取定义，没有则以类名建一个
                string name = job.GetType().Name;
                JobDef def = GetDef(name);
                if (def == null)
                {
                    def = new JobDef() { Name = name, DriverClass = name, DisplayName = name };
                    m_mapDefs[name] = def;
                }
                job.SetDef(def);
            }
            m_mapJobs[job.ID] = job;
        }

        public void RemoveJob(JobBase job)
        {
            if (job == null)
                return;
            JobBase cur;
            // Only the exact instance registered under that ID is removed, so a different job
            // sharing the ID cannot evict the registered one.
            if (m_mapJobs.TryGetValue(job.ID, out cur) && cur == job)
                m_mapJobs.Remove(job.ID);
        }

        public override void Save(SL_GAME data)
        {
            data.Jobs = new SL_JOBS();
            data.Jobs.JobID = m_nJobID;
            foreach (var job in m_mapJobs.Values)
            {
                // Finished jobs are left out of the save.
                if (!job.IsFinished)
                    data.Jobs.jobs.Add(job);
            }
        }

        public override IEnumerator Load(SL_GAME data)
        {
            m_mapJobs.Clear();
            if (data.Jobs != null)
            {
                m_nJobID = Math.Max(data.Jobs.JobID, 1);
                foreach (var job in data.Jobs.jobs)
                {
                    if (job == null)
                        continue;
                    m_mapJobs[job.ID] = job;
                    // The counter is pushed past every loaded ID: a saved counter of 5 together
                    // with a job of ID 7 gives 8 as the next ID.
                    if (job.ID >= m_nJobID)
                        m_nJobID = job.ID + 1;
                }
            }
            yield break;
        }

        public override void Destroy()
        {
            m_mapJobs.Clear();
            Instance = null;
        }
    }
}
