/*
 * Turns a body-robbing command placed on the npc itself into a JobRobBody job, trying RobBodyHigh
 * before RobBodyLow. It returns null when neither command is pending.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 陷空
    /// </summary>
    public class BehaviourRobBody : BehaviourBase
    {
        public BehaviourRobBody(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase ret = null;
            // seachr and tryfind are unused; both lookups only see commands placed on the npc, so
            // High wins whenever both exist.
            Command item = CommandMgr.Instance.FindCommandAtThing("RobBodyHigh", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("RobBodyLow", npc, npc);

            if (item == null)
                return ret;

            ret = JobMgr.Instance.CreateJob("JobRobBody", item);
            return ret;
        }
    }
}
