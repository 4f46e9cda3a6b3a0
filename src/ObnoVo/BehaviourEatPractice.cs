/*
 * Gives a healthy NPC a job to eat practice food from a "PracticeFood" command attached to itself.
 * Returns null when the NPC is unhealthy or has CloseEatP set.
 */
namespace ObnoVo
{
    public class BehaviourEatPractice : BehaviourBase
    {
        public BehaviourEatPractice(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            // CloseEatP blocks this job even when a matching command exists.
            if (npc.HealthState != g_emNpcHealthState.Healthy || npc.CloseEatP)
            {
                return null;
            }
            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommandAtThing("PracticeFood", npc, npc);

            if (c == null)
            {
                return jb;
            }

            jb = JobMgr.Instance.CreateJob("JobEatPracticeFood", c);

            return jb;
        }
    }
}
