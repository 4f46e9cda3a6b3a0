/*
 * Adds nothing to BehaviourCarryToBed; it only forwards kind, work kind and priority to that base
 * constructor.
 */
namespace ObnoVo
{
    //回床休息或把倒下的人搬到床上（"MoveToBed"命令），与BehaviourCarryToBed相同，工作种类可按调用处设置
    public class BehaviourMoveToBed : BehaviourCarryToBed
    {
        public BehaviourMoveToBed(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }
    }
}
