/*
 * Tells whether a fabao target is a fight body or another fabao.
 */
namespace ObnoVo.Fight
{
    public enum g_emFaBaoTargetType
    {
        None,
        FightBody,//战斗目标
        FaBao,//法宝目标
    }
}
