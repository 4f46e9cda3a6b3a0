/*
 * Gives a healthy NPC an eating job from an "EatFood" command attached to itself. Unhealthy NPCs,
 * and NPCs without such a command, get null.
 */
namespace ObnoVo
{
    public class BehaviourEatFood : BehaviourBase
    {
        public BehaviourEatFood(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            if (npc.HealthState != g_emNpcHealthState.Healthy)
            {
                return null;
            }
            JobBase jb = null;
            // The lookup covers only the NPC's own command; feeding others is handled by a
            // separate behaviour.
            var c = CommandMgr.Instance.FindCommandAtThing("EatFood", npc, npc);

            
            if (c == null)
            {
                return jb;
            }

            jb = JobMgr.Instance.CreateJob("JobEatFood", c);

            return jb;
        }
    }
}
