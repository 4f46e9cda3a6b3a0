/*
 * Returns a harvest job for the nearest "Harvest" command within range, or null when there is
 * none.
 */
namespace ObnoVo
{
    public class BehaviourHarvest : BehaviourBase
    {
        public BehaviourHarvest(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommand("Harvest", npc.Key, seachr, npc);
            if (c == null)
            {
                return jb;
            }
            // The command is passed to the job so it knows which harvest order it carries out.
            jb = JobMgr.Instance.CreateJob("JobHarvest", c);
            return jb;
        }
    }
}
