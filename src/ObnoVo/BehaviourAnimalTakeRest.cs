/*
 * Looks up a TakeRest command tied to the NPC and wraps it in a JobTakeRest job, with no health
 * check. The result is null when no command exists.
 */
namespace ObnoVo
{
    public class BehaviourAnimalTakeRest : BehaviourBase
    {
        public BehaviourAnimalTakeRest(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind,int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000,bool tryfind = false)
        {
            JobBase job = null;
            var cmd = CommandMgr.Instance.FindCommandAtThing("TakeRest", npc, npc);
            if (cmd == null)
                return job;
            job = JobMgr.Instance.CreateJob("JobTakeRest", cmd);
            return job;
        }
    }
}
