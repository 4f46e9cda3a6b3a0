/*
 * Finds a "MoveToBed" command and turns it into a walk-to-bed job when the searching NPC owns the
 * command, or else a job carrying the owner to bed. For disciples, the search is filtered by
 * command age. Commands from disciples qualify at once. Others qualify after 60 world seconds, or
 * after 180 if the owner's GodCount is above zero.
 */
using System;

namespace ObnoVo
{
    public class BehaviourCarryToBed : BehaviourBase
    {
        public BehaviourCarryToBed(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
            // NotChangeP is set on the base behaviour for this kind only.
            NotChangeP=true;
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            // Two or more LostHand flags rule out carrying anyone.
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

                return World.Instance.TolSecond - c.CreateTime >= (((Npc)c.OwnerThing).PropertyMgr.Practice.GodCount == 0 ? 60f : 180f);
            };
            var bd = CommandMgr.Instance.FindCommand("MoveToBed", npc.Key, 

                seachr, npc, npc.Rank == g_emNpcRank.Disciple ? cond : null
                ,null,true);   
            if (bd == null)
            {
                return jb;
            }

            // When the owner is the searcher itself, the NPC is putting itself to bed.
            if (npc == bd.OwnerThing)
            {
                jb = JobMgr.Instance.CreateJob("JobMoveToBed", bd);
            }
            else
            {
                jb = JobMgr.Instance.CreateJob("JobCarryToBed", bd);
            }

            return jb;
        }
    }
}
