/*
 * Gives npcs that are not visitors a JobSimpleAction job for a nearby SimpleAction command.
 * Commands tied to an owner that has a story command set are skipped unless they are flagged as a
 * story action.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 显示一个动画的行为
    /// </summary>
    public class BehaviourSimpleAction : BehaviourBase
    {
        public BehaviourSimpleAction(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        /// <summary>
        /// The default radius here is 50 rather than the 10000 used by most behaviours.
        /// </summary>
        public override JobBase Check(Npc npc, Int32 seachr = 50, Boolean tryfind = false)
        {
            if (npc.IsVistor)
                return null;

            JobBase ret = null;
            Command item = CommandMgr.Instance.FindCommand("SimpleAction", npc.Key, seachr, npc,
                (c) =>
                {
                    CommandSimpleAction cmd = c as CommandSimpleAction;
                    // A command qualifies when its Flag is "ThingStory", when it has no owner, or
                    // when its owner's StoryCMD is 0.
                    return cmd.Flag == "ThingStory" || cmd.OwnerThing == null || cmd.OwnerThing.StoryCMD == 0;
                }, null, false, false, false);

            if (item == null)
                return ret;

            ret = JobMgr.Instance.CreateJob("JobSimpleAction", item);

            return ret;
        }
    }
}
