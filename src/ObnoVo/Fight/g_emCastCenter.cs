/*
 * Chooses whether a fight cast is centred on the caster or on the target.
 */
namespace ObnoVo.Fight
{
    public enum g_emCastCenter
    {
        Caster,
        Target
    }
}
