/*
 * Check returns no job by day. At night it makes sure the npc has SysNewYearLink and returns
 * JobFreePatrol.
 */
namespace ObnoVo
{
    //新年烛妖：夜里带着精怪巡游（精怪跟随有FLAG_NYFOLLOW的烛妖），天亮后不再巡游，由BehaviourLeaveMap离开
    public class BehaviourNY_Zhuyao : BehaviourBase
    {
        public BehaviourNY_Zhuyao(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            if (!World.Instance.IsNight())
            {
                // Clearing the flag by day stops followers from treating this npc as a leader.
                npc.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_NYFOLLOW);
                return null;
            }
            if (npc.PropertyMgr.FindModifier("SysNewYearLink") == null)
                npc.AddModifier("SysNewYearLink");
            // Set again on every night check, so a flag cleared earlier comes back once night
            // returns.
            npc.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_NYFOLLOW);
            return JobMgr.Instance.CreateJob("JobFreePatrol");
        }
    }
}
