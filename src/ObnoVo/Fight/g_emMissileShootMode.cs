/*
 * Chooses whether missiles are shot in order or at random.
 */
namespace ObnoVo.Fight
{
    public enum g_emMissileShootMode
    {
        Order,//顺序
        Random,//随机
    }
}
