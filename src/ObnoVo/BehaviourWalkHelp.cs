/*
 * Picks a walker-related command for the npc, trying WalkerHelp, WalkerAccept, WalkerExpel and
 * WalkerPersuade in that order, and wraps the first one found in a JobWalkerHelp job. For
 * disciples, the same age-or-binding filter applies to all four lookups.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 帮助流浪人
    /// </summary>
    public class BehaviourWalkHelp : BehaviourBase
    {
        public BehaviourWalkHelp(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase job = null;

            Func<Command, bool> func = (Command c) =>
            {
                // A command qualifies when it is at least 60 seconds old or when its BindNpc is
                // positive. The cast to CommandWalkerHelp is applied to all four command kinds.
                return World.Instance.TolSecond - c.CreateTime >= 60 || (c as CommandWalkerHelp).BindNpc > 0;
            };


            Command item = CommandMgr.Instance.FindCommand("WalkerHelp", npc.Key, seachr, npc,
                npc.Rank == g_emNpcRank.Disciple ? func : null);
            if (item == null)
            {

                item = CommandMgr.Instance.FindCommand("WalkerAccept", npc.Key, seachr, npc,
                    npc.Rank == g_emNpcRank.Disciple ? func : null);
            }
            if (item == null)
            {
                item = CommandMgr.Instance.FindCommand("WalkerExpel", npc.Key, seachr, npc,
                    npc.Rank == g_emNpcRank.Disciple ? func : null);
            }
            if (item == null)
            {
                item = CommandMgr.Instance.FindCommand("WalkerPersuade", npc.Key, seachr, npc,
                    npc.Rank == g_emNpcRank.Disciple ? func : null);
            }
            if (item == null)
                return job;

            // All four command names lead to this one job kind; only the command passed in
            // differs.
            job = JobMgr.Instance.CreateJob("JobWalkerHelp", item);

            return job;
        }
    }
}
