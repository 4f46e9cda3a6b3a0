/*
 * Gives an NPC with fewer than two LostHand flags a job to bury whoever issued a "BuryMe" command.
 * When the searching NPC is a disciple, commands are filtered. Those from disciples are taken at
 * once, and all others only after they are at least 60 world seconds old.
 */
using System;


namespace ObnoVo
{
    public class BehaviourBuryHim : BehaviourBase
    {
        public BehaviourBuryHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            // Two or more LostHand flags rule this job out.
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return null;
            }

            JobBase jb = null;
            Func<Command, bool> cond = (c) =>
            {
                Npc owner = c.OwnerThing as Npc;

                if (owner.Rank == g_emNpcRank.Disciple)
                {
                    return true;
                }

                // Age is counted in world seconds since the command was created; a command created
                // at 100 qualifies from 160 on.
                return World.Instance.TolSecond - c.CreateTime >= 60;
                };
            
            var bd = CommandMgr.Instance.FindCommand("BuryMe", npc.Key, 

                seachr, npc, npc.Rank == g_emNpcRank.Disciple ? cond : null);
            if (bd == null)
            {
                return jb;
            }

            jb = JobMgr.Instance.CreateJob("JobBuryHim", bd);
            return jb;
        }
    }
}
