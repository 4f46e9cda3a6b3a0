/*
 * Gives npcs that are not visitors a JobSimpleAction job for a ZhenAction command, or for an
 * AlarmbellAction command when no ZhenAction command is found within the radius.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 修炼聚灵阵
    /// </summary>
    public class BehaviourZhenAction : BehaviourBase
    {
        public BehaviourZhenAction(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        /// <summary>
        /// The default radius here is 50, as in BehaviourSimpleAction.
        /// </summary>
        public override JobBase Check(Npc npc, Int32 seachr = 50, Boolean tryfind = false)
        {
            if (npc.IsVistor)
                return null;

            JobBase ret = null;
            // No filter or priority function is given, and the three false flags match the call in
            // BehaviourSimpleAction.
            Command item = CommandMgr.Instance.FindCommand("ZhenAction", npc.Key, seachr, npc, null, null, false, false, false);
            if (item == null)
                item = CommandMgr.Instance.FindCommand("AlarmbellAction", npc.Key, seachr, npc, null, null, false, false, false);
            if (item == null)
                return ret;

            // Both command kinds share the job kind that BehaviourSimpleAction creates.
            ret = JobMgr.Instance.CreateJob("JobSimpleAction", item);

            return ret;
        }
    }
}
