/*
 * Returns a dismantle job for the nearest "Dismantle" command within range, or null when there is
 * none.
 */
namespace ObnoVo
{
    public class BehaviourDismantle : BehaviourBase
    {
        public BehaviourDismantle(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            var c =CommandMgr.Instance.FindCommand("Dismantle", npc.Key, seachr, npc);
            if (c == null)
            {
                return jb;
            }
            // The command is passed to the job so it knows which dismantle order it carries out.
            jb = JobMgr.Instance.CreateJob("JobDismantle", c);
            return jb;
        }
    }
}
