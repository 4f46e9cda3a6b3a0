/*
 * Assigns repair work from the nearest "FixBuilding" command, except in teach mode, where no
 * repair job is made.
 */
namespace ObnoVo
{
    public class BehaviourFixBuilding : BehaviourBase
    {
        public BehaviourFixBuilding(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            // Teach mode returns before any command search.
            if (GameMain.Instance.TeachMode)
            {
                return null;
            }


            var c = CommandMgr.Instance.FindCommand("FixBuilding", npc.Key, seachr, npc);
            if (c == null)
            {
                return jb;
            }
            jb = JobMgr.Instance.CreateJob("JobFixBuilding", c);
            return jb;
        }
    }
}
