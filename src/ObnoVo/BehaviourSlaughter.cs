/*
 * Returns a JobSlaughter job for the Slaughter command FindCommand finds within seachr of the npc,
 * or null when there is none.
 */
using System;


namespace ObnoVo
{
    public class BehaviourSlaughter : BehaviourBase
    {
        public BehaviourSlaughter(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase job = null;
            // Every npc rank uses the same unfiltered lookup, taking FindCommand's default choice.
            Command item = CommandMgr.Instance.FindCommand("Slaughter", npc.Key, seachr, npc);
            if (item == null)
                return job;

            job = JobMgr.Instance.CreateJob("JobSlaughter", item);

            return job;
        }
    }
}
