/*
 * Classes an enemy as none, as one attacking, or as one joining the fight.
 */
namespace ObnoVo.Fight
{
    public enum g_emEnemyType
    {
        None,
        Attacker,//来攻击的 
        Joiner//加入战斗的
    }
}
