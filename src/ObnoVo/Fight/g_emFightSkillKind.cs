/*
 * Fight skill kinds, where Count equals the number of kinds before it, None included.
 */
namespace ObnoVo.Fight
{
    public enum g_emFightSkillKind
    {
        None,
        Damage,
        Health,
        Fabao,
        Skill,//功法
        Sheild,//护盾
        Count,

    }
}
