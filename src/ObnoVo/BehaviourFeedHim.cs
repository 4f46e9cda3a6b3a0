/*
 * Picks a job feeding another NPC, trying "EatFood", then "DrinkWater", then "EatItem" commands
 * and stopping at the first that qualifies. A command qualifies only if its owner has no
 * BrokenNeck flag and the command's cell can be reached by touch. An eat-item command also needs
 * the owner itself to be reachable. Disciples filter by command age: they take commands from
 * disciples at once and others after 60 world seconds.
 */
using System;


namespace ObnoVo
{
    public class BehaviourFeedHim : BehaviourBase
    {
        public BehaviourFeedHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            // Two or more LostHand flags rule out feeding anyone.
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return null;
            }

            JobBase jb = null;

            Func<Command, bool> cond = (cmd) =>
            {
                Npc bd = cmd.OwnerThing as Npc;

                if (bd.Rank == g_emNpcRank.Disciple)
                {
                    return true;
                }

                return World.Instance.TolSecond - cmd.CreateTime >= 60;
            };

            var c = CommandMgr.Instance.FindCommand("EatFood", npc.Key, seachr, npc,
                npc.Rank == g_emNpcRank.Disciple ? cond : null
                , null, true);
            
            if (c != null && !((Npc)c.OwnerThing)
                .HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck)
                && npc.map.CheckPath(npc, c.GridKey, g_emPathEndMode.Touch) > 0)
            {
                // The boolean passed to the job is true only for food commands; drink and item
                // commands pass false.
                jb = JobMgr.Instance.CreateJob("JobFeedHim", c, true);
            }
            else
            {
                c = CommandMgr.Instance.FindCommand("DrinkWater", npc.Key, seachr, npc, npc.Rank == g_emNpcRank.Disciple ? cond : null, null, true);

                if (c != null && !((Npc)c.OwnerThing)
                    .HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck)
                    && npc.map.CheckPath(npc, c.GridKey, g_emPathEndMode.Touch) > 0)
                {
                    jb = JobMgr.Instance.CreateJob("JobFeedHim", c, false);
                }
                else
                {
                    // Unlike the first two searches, this one omits the trailing arguments.
                    c = CommandMgr.Instance.FindCommand("EatItem", npc.Key, seachr, npc, npc.Rank == g_emNpcRank.Disciple ? cond:null);

                    if (c != null && !((Npc)c.OwnerThing)
                        .HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck)
                        && npc.map.CheckPath(npc, c.GridKey, g_emPathEndMode.Touch) > 0
                        && npc.map.CheckPath(npc, c.OwnerThing.Key, g_emPathEndMode.Touch)>0)
                    {
                        // Before the job is created, WorkParam2 is reset and WorkParam1 is set to
                        // the item found by looking up the command's ItemId.
                        c.WorkParam2 = 0;
                        c.WorkParam1 = ThingMgr.Instance.FindThingByID(((CommandEatItem)c).ItemId) as ItemThing;
                        jb = JobMgr.Instance.CreateJob("JobFeedHim", c, false);
                    }
                        
                }
            }

            // Null when none of the three searches found a qualifying command.
            return jb;
        }
    }
}
