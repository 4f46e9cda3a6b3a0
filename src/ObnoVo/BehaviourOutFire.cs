/*
 * Creates a JobOutFire job from an OutFire command. Disciples may take such a command only under
 * set conditions, and fires outside the activity scope get a larger ordering key.
 */
using System;

namespace ObnoVo
{
    public class BehaviourOutFire : BehaviourBase
    {
        public BehaviourOutFire(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase ret = null;

            Func<Command, bool> DOutFireFunc = (Command c) =>
            {
                // For disciples, a command qualifies while DOutFire is positive and still ahead of
                // the world's total seconds. For example, DOutFire 500 at TolSecond 450 passes.
                if (npc.DOutFire > 0 && (npc.DOutFire - npc.world.TolSecond) > 0)
                    return true;
                // Failing that, a disciple qualifies only when the map's fire spread count is at
                // least 40.
                return npc.map.Spread.GetSpreadCount(g_emSpreadKind.Fire) >= 40;
            };
            Func<Command, Int32> OutFirePriorityFunc = (Command c) =>
            {
                if (!npc.map.IsInActivityScope(c.GridKey))
                {
                    // Grids outside the activity scope get ordering key 100000; grids inside get
                    // 0.
                    return 100000;
                }
                return 0;
            };
            // Npcs of any other rank pass no filter, but every npc uses the scope-based ordering
            // key.
            Command item = CommandMgr.Instance.FindCommand("OutFire", npc.Key, seachr, npc,
               npc.Rank == g_emNpcRank.Disciple ? DOutFireFunc : null, OutFirePriorityFunc);

            if (item == null)
                return ret;

            ret = JobMgr.Instance.CreateJob("JobOutFire", item);

            return ret;
        }
    }
}
