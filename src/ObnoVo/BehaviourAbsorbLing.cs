/*
 * Picks the first of eleven self-targeted commands pending on the npc, in a fixed priority order,
 * and wraps it in a JobAbsorbLing job; with none pending it returns null.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 修炼女魃后吸收灵
    /// </summary>
    public class BehaviourAbsorbLing : BehaviourBase
    {
        public BehaviourAbsorbLing(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        } 

        /// <summary>
        /// seachr and tryfind are unused, because each lookup asks CommandMgr only for commands
        /// placed on the npc itself, with npc as both thing and seeker.
        /// </summary>
        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase ret = null;
            Command item = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Live", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("RebornSelf", npc, npc);//重生对像
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Body", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Thing", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Item", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("AbsorbLing", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("PlantGrowUp", npc, npc);
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("BuildPuppet", npc, npc);//改作傀儡
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("SoulCrystalYouPowerUp", npc, npc);//有魂晶注入幽力
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("SoulCrystalLingPowerUp", npc, npc);//无魂晶注入灵力
            // ClosedDoor is probed last, so it is chosen only when none of the ten absorb, growth,
            // puppet or power-up commands above is pending.
            if (item == null)
                item = CommandMgr.Instance.FindCommandAtThing("ClosedDoor", npc, npc); //出关
            
            if (item == null)
                return ret;

            // Every command name above leads to this one job kind; only the command passed in
            // differs.
            ret = JobMgr.Instance.CreateJob("JobAbsorbLing", item);
            return ret;
        }
    }
}
