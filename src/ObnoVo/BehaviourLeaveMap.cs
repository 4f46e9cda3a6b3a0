/*
 * Decides whether an NPC leaves the map. A non-Wisdom NPC leaves only when it has the animal
 * leave-map flag or is of Special race, and otherwise gets null. A Wisdom NPC always leaves,
 * except an enemy still waiting on an attack, which gets free time instead.
 */
namespace ObnoVo
{
    public class BehaviourLeaveMap : BehaviourBase
    {
        public BehaviourLeaveMap(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            if (npc.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ANIMAL_LEAVEMAP)
                    || npc.Race.RaceType == g_emNpcRaceType.Special
                    )
                {
                    jb = JobMgr.Instance.CreateJob("JobLeaveMap", null, false);
                }
                return jb;
            }

            // An enemy with AttackWait above zero stays on the map for now.
            if (npc.Camp == ObnoVo.Fight.g_emFightCamp.Enemy && npc.FightBody.AttackWait > 0)
            {
                jb = JobMgr.Instance.CreateJob("JobFree");
            }
            else
            {
                // The boolean argument is true only for enemies.
                jb = JobMgr.Instance.CreateJob("JobLeaveMap", null, npc.Camp == ObnoVo.Fight.g_emFightCamp.Enemy);
            }
            return jb;
        }
    }
}
