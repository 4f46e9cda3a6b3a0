/*
 * Gives an NPC a water-carrying job built from the nearest "CarryWater" command in range, or
 * returns null if there is no such command.
 */
namespace ObnoVo
{
    public class BehaviourCarryWater : BehaviourBase
    {
        public BehaviourCarryWater(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
                    : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // Two or more LostHand flags block this job, as in the other hauling behaviours.
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return null;
            }

            JobBase jb = null;
            var c =CommandMgr.Instance.FindCommand("CarryWater", npc.Key, seachr, npc);
                if (c == null)
                {
                    return jb;
                }
            jb = JobMgr.Instance.CreateJob("JobCarryWater", c);
            return jb;
        }
    }
}
