/*
 * Handles a TakeRest command placed on the npc itself; an npc flagged FLAG_NOSLEEP never gets a
 * job from it. Some player disciples are sent to practice with the same command instead of
 * resting.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 睡觉
    /// </summary>
    public class BehaviourTakeRest : BehaviourBase
    {
        public BehaviourTakeRest(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase job = null;
            if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOSLEEP))
                return job;

            Command item = CommandMgr.Instance.FindCommandAtThing("TakeRest", npc, npc);
            if (item == null)
                return job;

            // All five conditions must hold for practice: a player-owned disciple, practice mode
            // other than Quiet, a MindState need level above 2, and World.RandomRate(0.1f)
            // returning false.
            if (npc.IsPlayerThing
                && npc.Rank == g_emNpcRank.Disciple
                && npc.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.Quiet
                && npc.Needs.GetNeedLevel(g_emNeedType.MindState) > 2
                && !World.RandomRate(0.1f))
            {
                // JobPractice reuses the TakeRest command and receives an extra true argument.
                job = JobMgr.Instance.CreateJob("JobPractice", item,true);
            }
            else
            {
                job = JobMgr.Instance.CreateJob("JobTakeRest", item);
            }

            return job;
        }
    }
}
