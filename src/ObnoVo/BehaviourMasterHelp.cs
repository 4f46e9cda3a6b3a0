/*
 * Lets an npc with apprentices take up a BrokenNeck command owned by one of them whose current
 * bottleneck is of the Chance kind, and produces a JobMasterHelp job for it. An npc with GodCount
 * above zero, or with a null or empty apprentice list, gets null at once.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 帮助师傅 或 帮助徒子徒孙
    /// </summary>
    public class BehaviourMasterHelp : BehaviourBase
    {
        public BehaviourMasterHelp(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            if (npc.PropertyMgr.Practice.GodCount > 0) // 自己有心魔时不帮助别人
                return null;

            JobBase ret = null;

            // killist holds owner IDs; the filter below tests each command's m_nOwnerID against
            // it.
            var killist = npc.PropertyMgr.Practice.ApprenticeList;
            if (killist == null || killist.Count == 0)
                return null;

            // The search radius is fixed at 50 whatever seachr is, and the three trailing true
            // flags are passed to FindCommand unchanged.
            Command item = CommandMgr.Instance.FindCommand("BrokenNeck", npc.Key, 50, npc,
                (c) =>
                {
                    Npc owner = (c.OwnerThing as Npc);
                    // Commands whose owner is not an Npc, or whose owner has no current
                    // bottleneck, are rejected before the kind check.
                    if (owner == null || owner.PropertyMgr.Practice.CurNeck == null)
                        return false;

                    g_emGongBottleNeckType type = owner.PropertyMgr.Practice.CurNeck.Kind;
                    if (type != g_emGongBottleNeckType.Chance)
                        return false;

                    return killist.Contains(c.m_nOwnerID);
                }, null,true, true, true);


            if (item == null)
                return ret;

            // The command goes in as the third argument after a null, not first as in most
            // behaviours here.
            ret = JobMgr.Instance.CreateJob("JobMasterHelp", null, item);

            return ret;
        }
    }
}
