/*
 * Kinds of fight body: none, an NPC, or a building.
 */
namespace ObnoVo.Fight
{
    public enum g_emFightBodyType
    {
        None,
        Npc,
        Building,
    }
}
