/*
 * Gives a healthy npc a JobRefiningFabao job for a RefiningFabao command on itself, or failing
 * that a JobPaintCharm job for a PaintCharm command. Any other health state, or neither command
 * being pending, yields null.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 炼制法宝
    /// </summary>
    public class BehaviourRefiningFabao : BehaviourBase
    {
        public BehaviourRefiningFabao(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            if (npc.HealthState != g_emNpcHealthState.Health) // 生病走走 或 主人叫我做事
                return null;

            JobBase ret = null;

            // RefiningFabao is looked up first, so it wins when both commands are pending on the
            // npc.
            Command c = CommandMgr.Instance.FindCommandAtThing("RefiningFabao", npc, npc);
            if (c != null)
                return JobMgr.Instance.CreateJob("JobRefiningFabao", c);

            // PaintCharm maps to its own job kind, unlike the absorb behaviours, which share one
            // job.
            c = CommandMgr.Instance.FindCommandAtThing("PaintCharm", npc, npc);
            if (c != null)
                return JobMgr.Instance.CreateJob("JobPaintCharm", c);

            return null;
        }
    }
}
