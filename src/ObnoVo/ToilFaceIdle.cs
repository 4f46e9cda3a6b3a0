/*
 * Starts a JobFaceIdle on a target NPC and ends within that one entry call. The job is built from
 * the stored worker, time, description, owning Job ID, animation and flag. Every parameter is
 * JSON-serialized by value, with the target and worker kept as IDs.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 让目标面向工作者等待（在目标身上开始JobFaceIdle），立即结束
    /// begin为真时打断目标当前的工作，否则作为目标当前工作的子工作
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilFaceIdle : ToilBase
    {
        [JsonProperty]
        int targetId;
        [JsonProperty]
        int workerId;
        [JsonProperty]
        float time;
        [JsonProperty]
        string desc;
        [JsonProperty]
        bool begin;
        [JsonProperty]
        string ani;
        [JsonProperty]
        string flag;

        public ToilFaceIdle()
        {
        }

        public ToilFaceIdle(int targetId, int workerId, float time, string desc, bool begin, string ani = null, string flag = null)
        {
            this.targetId = targetId;
            this.workerId = workerId;
            this.time = time;
            this.desc = desc;
            this.begin = begin;
            this.ani = ani;
            this.flag = flag;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            // Set first so that each return path below ends the unit within this call.
            unit.IsFinished = true;
            Npc target = ThingMgr.Instance.FindThingByID(targetId) as Npc;
            // A missing target, or a target that is this NPC, counts as success and creates no
            // job.
            if (target == null || target == npc)
            {
                m_bDid = true;
                return;
            }

            Thing worker = ThingMgr.Instance.FindThingByID(workerId);
            JobBase job = JobMgr.Instance.CreateJob("JobFaceIdle", null, worker, time, desc, Job.ID, ani, flag);
            if (job == null)
            {
                m_bDid = false;
                return;
            }
            // When begin is true the job is started through BeginJob; otherwise it goes through
            // BeginChildJob.
            if (begin)
                target.JobEngine.BeginJob(job);
            else
                target.JobEngine.BeginChildJob(job);
            // Success means the new job is running or has already succeeded right after it was
            // begun.
            m_bDid = job.State == g_emJobToilState.Runing || job.State == g_emJobToilState.Succeeded;
        }

        public override string GetDesc()
        {
            return desc;
        }
    }
}
