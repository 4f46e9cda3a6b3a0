namespace ObnoVo.Fight
{
    public enum g_emFightCamp
    {
        None,
        Player,
        Friend,
        Enemy,
    }
}
