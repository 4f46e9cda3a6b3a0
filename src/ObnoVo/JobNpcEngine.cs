/*
 * Runs one NPC's work: it owns the NPC's behaviours, picks jobs from them, runs one current job at
 * a time, and lets child jobs hand control back to their parent. BehaviouSetting keeps, for each
 * work kind, a signed main priority. A positive value means the kind is enabled and a negative
 * value means it is disabled. FindJob walks the behaviours in priority order and returns the first
 * job one of them produces. BeginJob and BeginChildJob install that job, and OnEventCurJobFinish
 * clears it or restores the parent. After deserialization, AfterLoad must run to re-resolve the
 * saved job chain by ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobNpcEngine
    {
        /// <summary>
        /// Maps a work kind to a main priority whose sign holds the enabled flag. For example, 3
        /// means enabled at priority 3 and -3 means disabled at priority 3.
        /// </summary>
        [JsonProperty]
        public Dictionary<g_emBehaviourWorkKind, int> BehaviouSetting = new Dictionary<g_emBehaviourWorkKind, int>();

        /// <summary>
        /// Banned kinds are stored as int values, and each kind is added at most once.
        /// </summary>
        [JsonProperty]
        public List<int> BehaviouBan = new List<int>();

        /// <summary>
        /// Only the ID is saved; the Npc property looks the NPC up through ThingMgr, and 0 means no
        /// NPC.
        /// </summary>
        [JsonProperty]
        int NpcID;

        /// <summary>
        /// Kept equal to the current job's ID by the CurJob setter so that AfterLoad can find the
        /// job again.
        /// </summary>
        [JsonProperty]
        public int CurJobID;

        public bool Inited = false;

        //单人模式，一次只做一个JOB
        private JobBase _curjob;
        public JobBase CurJob
        {
            get { return _curjob; }
            private set
            {
                _curjob = value;
                if (_curjob != null)
                {
                    CurJobID = _curjob.ID;
                }
                else
                    CurJobID = 0;
            }
        }

        /// <summary>
        /// Not serialized; the list is refilled through AddBehaviour, which reads the saved
        /// settings while the world is loading.
        /// </summary>
        List<BehaviourBase> m_lisBehaviours = new List<BehaviourBase>();

        /// <summary>
        /// The single work kind given the raised priority 2; None means no kind is raised.
        /// </summary>
        [JsonProperty]
        public g_emBehaviourWorkKind VipWork
        {
            get;
            private set;
        }

        public JobNpcEngine(Npc npc)
        {
            Npc = npc;
        }


        public Npc Npc
        {
            get
            {
                if (NpcID == 0)
                    return null;
                return ThingMgr.Instance.FindThingByID(NpcID) as Npc;
            }
            set
            {
                if (value == null)
                    NpcID = 0;
                else
                    NpcID = value.ID;
            }
        }

        /// <summary>
        /// Returns false only when kind is already the VIP. The old VIP goes back to priority 3,
        /// and the new one gets 2. Choosing Carry also moves Clean with it, in both directions. A
        /// kind missing from BehaviouSetting, or None, clears VipWork to None, and true is still
        /// returned.
        /// </summary>
        public bool SetVipWork(g_emBehaviourWorkKind kind)
        {
            if (VipWork == kind) return false;
            if (VipWork != g_emBehaviourWorkKind.None)
            {
                SetWorkMainPriority(VipWork, 3);
                if (VipWork == g_emBehaviourWorkKind.Carry)
                    SetWorkMainPriority(g_emBehaviourWorkKind.Clean, 3);
            }
            if (BehaviouSetting.ContainsKey(kind) && kind != g_emBehaviourWorkKind.None)
            {
                SetWorkMainPriority(kind, 2);
                VipWork = kind;
                if (VipWork == g_emBehaviourWorkKind.Carry)
                    SetWorkMainPriority(g_emBehaviourWorkKind.Clean, 2);
            }
            else
                VipWork = g_emBehaviourWorkKind.None;

            return true;
        }

        /// <summary>
        /// Sets the main priority on every behaviour of this kind and writes v into BehaviouSetting
        /// while keeping the old sign. A disabled kind stored as -3, given v 2, becomes -2. The
        /// write sits inside the loop, so with no behaviours the setting is left unchanged.
        /// </summary>
        void SetWorkMainPriority(g_emBehaviourWorkKind kind, int v)
        {
            for (int i = 0; i < m_lisBehaviours.Count; i++)
            {
                if (m_lisBehaviours[i].BehaviourWorkKind == kind)
                {
                    m_lisBehaviours[i].ChangeMainPriority(v);
                }
                int zheng = 1;
                if (BehaviouSetting.ContainsKey(kind) && BehaviouSetting[kind] < 0)
                {
                    zheng = -1;
                }

                BehaviouSetting[kind] = v * zheng;
            }
        }

        /// <summary>
        /// Restores the current job: it subscribes the finish handler, calls LoadStart with the NPC
        /// and registers the job. It then walks the parent chain. The VIP kind's priority of 2 is
        /// applied again to the behaviours added during load.
        /// </summary>
        public void AfterLoad()
        {
            if (CurJobID > 0)
            {
                CurJob = JobMgr.Instance.FindJobByID(CurJobID);
                CurJob.EventJobFinish += OnEventCurJobFinish;
                CurJob.LoadStart(Npc);
                JobMgr.Instance.RegisterJob(CurJob);
                ParentAfterLoad(CurJob);
            }

            if (VipWork != g_emBehaviourWorkKind.None)
            {
                SetWorkMainPriority(VipWork, 2);
            }
        }

        /// <summary>
        /// Returns false when there is no current job or the job has no definition.
        /// </summary>
        public bool IsInJob(string name)
        {
            if (CurJob == null || CurJob.jobdef == null)
                return false;
            return CurJob.jobdef.Name == name;
        }

        /// <summary>
        /// Follows ParentJobID recursively, so every ancestor of the current job is subscribed,
        /// registered and load-started. The next job is looked up and used without a null check.
        /// </summary>
        void ParentAfterLoad(JobBase job)
        {
            if (job.ParentJobID > 0)
            {
                JobBase childjob = JobMgr.Instance.FindJobByID(job.ParentJobID);
                childjob.EventJobFinish += OnEventCurJobFinish;
                JobMgr.Instance.RegisterJob(childjob);
                childjob.LoadStart(Npc);
                ParentAfterLoad(childjob);
            }
        }

        /// <summary>
        /// Interrupting goes through the normal checks, so a job that refuses stays running.
        /// BehaviouBan and VipWork are not cleared here.
        /// </summary>
        public void ClearBehaviour(bool clearjob = false)
        {
            if (clearjob && CurJob != null)
                InterruptJob("System", true);

            m_lisBehaviours.Clear();
            BehaviouSetting.Clear();
        }

        /// <summary>
        /// The child priority is the behaviour's 1-based position at the time it is added. Outside
        /// loading, the behaviour's main priority is written to BehaviouSetting as a positive
        /// value. During loading, the saved sign sets IsEnable instead, and the ban list sets
        /// IsBan.
        /// </summary>
        public void AddBehaviour(BehaviourBase bh)
        {
            m_lisBehaviours.Add(bh);
            bh.ChangeChildPriority(m_lisBehaviours.Count);

            if (!WorldMgr.Instance.IsLoading)
                BehaviouSetting[bh.BehaviourWorkKind] = bh.MainPriority;
            if (WorldMgr.Instance.IsLoading)
            {
                if (BehaviouSetting.ContainsKey(bh.BehaviourWorkKind))
                    bh.IsEnable = BehaviouSetting[bh.BehaviourWorkKind] > 0;
                if (BehaviouBan.Contains((int)bh.BehaviourWorkKind))
                    bh.IsBan = true;
            }
        }

        /// <summary>
        /// Does nothing for an unknown kind or when the sign already matches v. Otherwise it
        /// negates the stored value, for example 2 to -2 to disable, and updates the matching
        /// behaviours.
        /// </summary>
        public void ChangeBehaviourEnable(g_emBehaviourWorkKind kind, bool v = true)
        {
            if (!BehaviouSetting.ContainsKey(kind))
                return;
            if (!v)
            {
                if (BehaviouSetting[kind] < 0)
                    return;
            }
            else
            {
                if (BehaviouSetting[kind] > 0)
                    return;
            }

            BehaviouSetting[kind] *= (-1);

            for (int i = 0; i < m_lisBehaviours.Count; i++)
            {
                if (m_lisBehaviours[i].BehaviourWorkKind == kind)
                {
                    m_lisBehaviours[i].IsEnable = v;
                }
            }
            NpcMgr.Instance.CheckWorkFree();
        }

        /// <summary>
        /// Banning an already-banned kind adds no duplicate, and unbanning a kind that is not in
        /// the list leaves the list as it is.
        /// </summary>
        public void ChangeBehaviourBan(g_emBehaviourWorkKind kind, bool v = true)
        {
            if (v) {
                if (!BehaviouBan.Contains((int)kind))
                    BehaviouBan.Add((int)kind);
            }
            else {
                BehaviouBan.Remove((int)kind);
            }
            for (int i = 0; i < m_lisBehaviours.Count; i++)
            {
                if (m_lisBehaviours[i].BehaviourWorkKind == kind)
                {
                    m_lisBehaviours[i].IsBan = v;
                }
            }
            NpcMgr.Instance.CheckWorkFree();
        }

        /// <summary>
        /// A kind with no stored setting counts as enabled.
        /// </summary>
        public bool CheckBehaviourEnable(g_emBehaviourWorkKind kind)
        {
            if (!BehaviouSetting.ContainsKey(kind))
                return true;
            return BehaviouSetting[kind] > 0;
        }

        public bool CanInterruptJob()
        {
            // With no current job, the NPC is always interruptible.
            if (CurJob != null)
            {
                return CurJob.CanInterruptJob();
            }

            return true;
        }

        public bool CheckBehaviourBan(g_emBehaviourWorkKind kind)
        {
            return BehaviouBan.Contains((int)kind);
        }

        /// <summary>
        /// Counts behaviours that are enabled or banned.
        /// </summary>
        public int EnableBehaviourCount()
        {
            int count = 0;
            for (int i = 0; i < m_lisBehaviours.Count; i++)
            {
                if (m_lisBehaviours[i].IsEnable || m_lisBehaviours[i].IsBan)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// The parent defaults to the current job, and with no job at all this falls back to
        /// BeginJob. The parent is not interrupted. The child becomes CurJob, and
        /// OnEventCurJobFinish later decides what happens to the parent.
        /// </summary>
        public void BeginChildJob(JobBase job, JobBase parent = null)
        {
            if(parent == null)
                parent = CurJob;

            if (parent == null)
            {
                BeginJob(job);
                return;
            }
            JobMgr.Instance.RegisterJob(job);

            CurJob = job;
            CurJob.SetParentJob(parent);
            CurJob.EventJobFinish += OnEventCurJobFinish;
            CurJob.Start(Npc);
        }

        /// <summary>
        /// 立马开始一个行为，摔倒之类的事件插入执行
        /// </summary>
        public void BeginJobImmediately(JobBase job)
        {
            // Nothing starts while the NPC cannot act.
            if (!Npc.CanDoAction)
                return;
            BeginJob(job);
        }

        /// <summary>
        /// A running job must accept the "BeginNew" interrupt with checks on. If it refuses, the
        /// new job is dropped without being registered.
        /// </summary>
        public void BeginJob(JobBase job)
        {
            if (CurJob != null)
            {
                if (!CurJob.InterruptJob("BeginNew", true))
                    return;
            }
            JobMgr.Instance.RegisterJob(job);

            CurJob = job;
            CurJob.EventJobFinish += OnEventCurJobFinish;
            CurJob.Start(Npc);
        }

        /// <summary>
        /// Fires when any subscribed job finishes. The current job is unsubscribed and cleared, and
        /// the finished job is removed from JobMgr. A child that ended through Interrupt passes the
        /// interrupt to its parent. A child that ended any other way makes its parent current again
        /// and replays the parent's animation: ParentAni when it is set, otherwise the parent's
        /// current toil animation.
        /// </summary>
        void OnEventCurJobFinish(JobBase finishjob, g_emJobToilState state)
        {
            if (CurJob != null)
            {
                CurJob.EventJobFinish -= OnEventCurJobFinish;
                CurJob = null;
            }
            JobMgr.Instance.RemoveJob(finishjob);

            if (finishjob.ParentJobID > 0)
            {
                if (state == g_emJobToilState.Interrupt)
                {
                    JobBase parent = JobMgr.Instance.FindJobByID(finishjob.ParentJobID);
                    if (parent != null)
                        parent.InterruptJob("Interrupt", false);
                }
                else
                {
                    CurJob = JobMgr.Instance.FindJobByID(finishjob.ParentJobID);
                    if (!string.IsNullOrEmpty(finishjob.ParentAni))
                        Npc.PlayAnimation(finishjob.ParentAni, true);
                    else
                        Npc.PlayAnimation(CurJob.GetCurToil().ToilAnimation, true);
                }
            }
        }

        /// <summary>
        /// The current job can finish inside Step and clear CurJob through the finish event, so it
        /// is checked again before IsFinished is read. An exception is logged, and the job is
        /// interrupted without checks and dropped.
        /// </summary>
        public void Step(float dt)
        {
            if (CurJob != null)
            {
                try
                {
                    CurJob.Step(dt);
                    if(CurJob != null)
                    {
                        if (CurJob.IsFinished)
                            CurJob = null;
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(e.ToString());
                    if (CurJob != null)
                    {
                        CurJob.InterruptJob("Catch", false);
                        CurJob = null;
                    }
                }
            }
        }

        public void InterruptJob(string msg = "System", bool checkInterrupt = true)
        {
            if (CurJob != null)
            {
                // Read before interrupting because the call can change CurJob. For a child job,
                // CurJob is left for the finish handler to set, and only a top-level job is
                // cleared here.
                bool first = CurJob.ParentJobID > 0;
                if (CurJob.InterruptJob(msg, checkInterrupt))
                {
                    if(!first)
                        CurJob = null;
                }
            }
        }

        /// <summary>
        /// The interrupt skips the interruptibility check, and CurJob is cleared even if the job is
        /// a child.
        /// </summary>
        public void ClearJob()
        {
            InterruptJob("ClearJob", false);
            CurJob = null;
        }

        /// <summary>
        /// Returns null when the NPC cannot act. Behaviours are sorted by ascending Priority, and
        /// the first one that yields a job wins. A behaviour is skipped when it is disabled or
        /// banned. It is also skipped when it is Magic and a disciple cannot do magic. When health
        /// is not Normal, anything except Need is skipped. Kinds other than Need, Free and Magic
        /// are skipped when operation or movement is at or below zero. With tryfind, only
        /// behaviours ranked strictly ahead of the current job's BehavioursSort are tried. A Check
        /// that throws is logged and skipped.
        /// </summary>
        JobBase FindJob(bool tryfind = false)
        {
            if (!Npc.CanDoAction)
                return null;

            //按照优先级来初始化job
            m_lisBehaviours.Sort((BehaviourBase a, BehaviourBase b) => { return a.Priority.CompareTo(b.Priority); });

            float operation = Npc.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Operation);
            float move = Npc.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Movement);

            // Stays true for every NPC that is not a disciple, so the Magic filter only ever
            // applies to disciples.
            bool helpless = true;
            if (Npc.Rank == g_emNpcRank.Disciple)
                helpless = Npc.CanDoMagic();

            for (int i = 0; i < m_lisBehaviours.Count; i++)
            {
                var bx = m_lisBehaviours[i];
                if (!bx.IsEnable || bx.IsBan)
                    continue;

                if (tryfind)
                {
                    if (CurJob != null && bx.Priority >= CurJob.BehavioursSort)
                        continue;
                }

                if (!helpless && bx.BehaviourKind == g_emBehaviourKind.Magic)
                    continue;
                if (Npc.HealthState != g_emNpcHealthState.Normal)
                {
                    if(bx.BehaviourKind != g_emBehaviourKind.Need)
                        continue;
                }

                if (bx.BehaviourKind != g_emBehaviourKind.Need && bx.BehaviourKind != g_emBehaviourKind.Free && bx.BehaviourKind != g_emBehaviourKind.Magic)
                {
                    if (operation <= 0 || move <= 0)
                        continue;
                }

                JobBase j = null;
                try
                {
                    j = bx.Check(Npc);
                }
                catch (Exception e)
                {
                    KLog.Err(e.ToString());
                    continue;
                }

                if (j != null)
                {
                    // Tags the job with its behaviour's kind and priority; tryfind later compares
                    // against the BehavioursSort value.
                    j.BehaviourWorkKind = bx.BehaviourWorkKind;
                    j.BehavioursSort = bx.Priority;
                    return j;
                }
            }

            return null;
        }

        /// <summary>
        /// Only looks for a job that would outrank the current one; the caller decides whether to
        /// start it.
        /// </summary>
        public JobBase TryFindJob()
        {
            JobBase job = FindJob(true);
            if (job != null)
                return job;
            return null;
        }

        /// <summary>
        /// Starts the highest-ranked job found, which still needs the current job to accept
        /// BeginJob's interrupt.
        /// </summary>
        public bool FindAndStartJob()
        {
            JobBase job = FindJob();
            if (job != null)
            {
                BeginJob(job);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Interrupts without checking whether the job allows it.
        /// </summary>
        public void Destroy()
        {
            InterruptJob("Destroy", false);
        }
    }
}
