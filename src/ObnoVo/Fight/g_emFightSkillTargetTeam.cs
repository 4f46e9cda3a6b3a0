/*
 * Picks which team a fight skill targets; None comes first with value zero.
 */
namespace ObnoVo.Fight
{
    /// <summary>
    /// 目标阵营
    /// </summary>
    public enum g_emFightSkillTargetTeam
    {
        None,
        Enemy,
        Friendly,
    }
}
