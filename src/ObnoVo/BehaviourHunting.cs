/*
 * Gives an NPC a hunting job from the nearest "Hunting" command in range. Returns null when there
 * is no such command or the NPC has two or more LostHand flags.
 */
namespace ObnoVo
{
    public class BehaviourHunting : BehaviourBase
    {
        public BehaviourHunting(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // Two or more LostHand flags block hunting, as they block hauling.
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return null;
            }

            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommand("Hunting", npc.Key, seachr, npc);
            if (c == null)
            {
                return jb;
            }
            jb = JobMgr.Instance.CreateJob("JobHunting", c);
            return jb;
        }
    }
}
