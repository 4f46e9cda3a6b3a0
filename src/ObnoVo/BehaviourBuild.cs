/*
 * Turns the nearest "Build" command within the search range into a build job, or returns null when
 * none is found.
 */
namespace ObnoVo
{
    public class BehaviourBuild : BehaviourBase
    {
        public BehaviourBuild(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommand("Build", npc.Key, seachr, npc, null, null, true);
            if (c == null)
            {
                return jb;
            }

            // The found command is passed to the job, so the job works on that one build order.
            jb = JobMgr.Instance.CreateJob("JobBuild", c);
            return jb;
        }
    }
}
