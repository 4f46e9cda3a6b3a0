/*
 * Check adds the SysNewYearLink modifier if it is missing, then always returns a new
 * JobFreeFollow, so this behaviour never declines.
 */
namespace ObnoVo
{
    //新年精怪：跟随烛妖的队伍，无人可跟随时消失（JobFreeFollow）
    public class BehaviourNY_Jingguai : BehaviourBase
    {
        public BehaviourNY_Jingguai(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            if (npc.PropertyMgr.FindModifier("SysNewYearLink") == null)
                npc.AddModifier("SysNewYearLink");
            return JobMgr.Instance.CreateJob("JobFreeFollow");
        }
    }
}
