/*
 * Assigns floor cleaning from "NeedClean" commands. Returns null for NPCs with two or more
 * LostHand flags, or when no command qualifies.
 */
namespace ObnoVo
{
    public class BehaviourCleanFloor : BehaviourBase
    {
        public BehaviourCleanFloor(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return null;
            }

            // Accepts only cells inside the activity scope of the NPC's map; commands on other
            // cells are skipped.
            var sd = CommandMgr.Instance.FindCommand("NeedClean", npc.Key, seachr, npc, (c) => npc.map.IsInActivityScope(c.GridKey));
            if (sd == null)
            {
                return null;
            }
            var jb = JobMgr.Instance.CreateJob("JobCleanFloor", sd);

            return jb;
        }
    }
}
