/*
 * Creates a search job from a Seach command and chooses the job kind by the kind of thing the
 * command belongs to. For disciples, only commands of a minimum age are eligible.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 寻找，如找尸体，故事对像等
    /// </summary>
    public class BehaviourSeach : BehaviourBase
    {
        public BehaviourSeach(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase ret = null;
            Func<Command, bool> func = (Command c) =>
            {
                // Disciples accept only commands at least 60 seconds old by
                // World.Instance.TolSecond. For example, a command created at 100 becomes usable
                // at 160.
                return World.Instance.TolSecond - c.CreateTime >= 60;
            };

            Command item = CommandMgr.Instance.FindCommand("Seach", npc.Key, seachr, npc,
                npc.Rank == g_emNpcRank.Disciple ? func : null);
            if (item == null)
                return ret;

            // An Npc owner gives JobSeachNpc and every other owner type gives JobSeachItem.
            // OwnerThing is dereferenced here, so a found command needs an owner.
            if (item.OwnerThing.ThingType == g_emThingType.Npc)
            {
                ret = JobMgr.Instance.CreateJob("JobSeachNpc", item);
            }
            else
                ret = JobMgr.Instance.CreateJob("JobSeachItem", item);

            return ret;
        }
    }
}
