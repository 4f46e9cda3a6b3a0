/*
 * Runs another Job as a child of the owning Job and finishes when that child ends; the toil
 * succeeds only if the child succeeded. Before entry the child object itself is serialized in
 * m_cPendingJob. After entry only its ID is kept, and after loading it is found through JobMgr.
 * The result comes from the EventJobFinish handler or from polling the child. Leaving early
 * interrupts a child that is still running.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 以子Job的方式执行另一个Job，子Job成功则本Toil成功
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilDoJob : ToilBase
    {
        //尚未开始的子Job随Toil保存，开始后只记录ID
        [JsonProperty]
        JobBase m_cPendingJob;
        [JsonProperty]
        int m_nJobID;
        [JsonProperty]
        g_emJobToilState m_eResult;

        /// <summary>
        /// Live reference that is not serialized. It is rebuilt from m_cPendingJob or m_nJobID in
        /// OnAfterLoad.
        /// </summary>
        JobBase m_cJob;

        public ToilDoJob()
        {
        }

        public ToilDoJob(JobBase job)
        {
            m_cJob = job;
            m_cPendingJob = job;
        }

        /// <summary>
        /// Unsubscribes itself so each child reports once. OnStepToil reads the stored state.
        /// </summary>
        void OnChildFinish(JobBase job, g_emJobToilState state)
        {
            job.EventJobFinish -= OnChildFinish;
            m_eResult = state;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (m_cJob == null)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Clearing the pending copy marks the child as started, so later saves store only
            // m_nJobID.
            m_cPendingJob = null;
            m_cJob.EventJobFinish += OnChildFinish;
            npc.JobEngine.BeginChildJob(m_cJob, Job);
            m_nJobID = m_cJob.ID;
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // A handler result of Succeeded or Interrupt decides the outcome. Any other value
            // falls through to checking the child's own state.
            if (m_eResult == g_emJobToilState.Succeeded || m_eResult == g_emJobToilState.Interrupt)
            {
                m_bDid = m_eResult == g_emJobToilState.Succeeded;
                unit.IsFinished = true;
            }
            else if (m_cJob == null || m_cJob.IsFinished)
            {
                m_bDid = m_cJob != null && m_cJob.State == g_emJobToilState.Succeeded;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // m_nJobID > 0 limits this to a child that was actually begun. The handler is removed
            // before the interrupt so this toil stops receiving that child's finish event.
            if (m_cJob != null && !m_cJob.IsFinished && m_nJobID > 0)
            {
                m_cJob.EventJobFinish -= OnChildFinish;
                m_cJob.InterruptJob("ParentToil", false);
            }
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            // A child that never started is restored from its serialized object. A started child
            // is found by ID and resubscribed only if it is still running.
            if (m_cPendingJob != null)
            {
                m_cJob = m_cPendingJob;
                return;
            }
            m_cJob = JobMgr.Instance.FindJobByID(m_nJobID);
            if (m_cJob != null && !m_cJob.IsFinished)
                m_cJob.EventJobFinish += OnChildFinish;
        }

        public override string GetDesc()
        {
            if (m_cJob != null && !m_cJob.IsFinished)
                return m_cJob.GetDesc();
            return string.Empty;
        }
    }
}
