/*
 * Returns a JobMelting job for the Melting command FindCommand yields within seachr of the npc. It
 * returns null when no such command is found or when the npc's GodCount is above zero.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 独角兽分解法宝
    /// </summary>
    public class BehaviourMelting : BehaviourBase
    {
        public BehaviourMelting(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            if (npc.PropertyMgr.Practice.GodCount > 0) // 自己有心魔时不独角兽分解法宝
                return null;

            JobBase ret = null;

            // No filter or priority function is given, so FindCommand's default choice is used as
            // it stands.
            Command item = CommandMgr.Instance.FindCommand("Melting", npc.Key, seachr, npc);


            if (item == null)
                return ret;

            ret = JobMgr.Instance.CreateJob("JobMelting", item);

            return ret;
        }
    }
}
