/*
 * Gives a healthy NPC a "JobCloseTo" job when a "CloseToTreat" command is attached to the NPC
 * itself; unhealthy NPCs get null.
 */
namespace ObnoVo
{
    public class BehaviourCloseTo : BehaviourBase
    {
        public BehaviourCloseTo(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            if (npc.HealthState != g_emNpcHealthState.Healthy)
            {
                return jb;
            }
            // The command is looked up on the NPC itself rather than searched for nearby, so no
            // search range applies.
            var c = CommandMgr.Instance.FindCommandAtThing("CloseToTreat", npc, npc);
            if (c == null)
            {
                return jb;
            }

            jb = JobMgr.Instance.CreateJob("JobCloseTo", c);
            return jb;
        }
    }
}
