/*
 * Only healthy NPCs look up an EatFood command tied to themselves and wrap it in a
 * JobAnimalEatFood job. Any other NPC, or a missing command, gives null.
 */
namespace ObnoVo
{
    public class BehaviourAnimalEatFood : BehaviourBase
    {
        public BehaviourAnimalEatFood(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind,int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000 ,bool tryfind = false)
        {
            if (npc.HealthState != g_emNpcHealthState.Healthy)
                return null;
            JobBase job = null;
            var cmd = CommandMgr.Instance.FindCommandAtThing("EatFood", npc, npc);
            if (cmd == null)
                return job;
            job = JobMgr.Instance.CreateJob("JobAnimalEatFood", cmd);
            return job;
        }
    }
}
