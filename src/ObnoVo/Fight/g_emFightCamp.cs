/*
 * Fight camps, where Forever_Friend shares Player's value and Forever_Enemy shares Enemy's.
 */
namespace ObnoVo.Fight
{
    public enum g_emFightCamp
    {
        None,
        Player,
        Friend,
        Enemy,
        Forever_Friend = Player,
        Forever_Enemy = Enemy,
    }
}
