namespace ObnoVo.Fight
{
    public enum g_emSkillShape
    {
        /// <summary>
        /// None is 0, the shape any unset field holds.
        /// </summary>
        None,
        Missile,//导弹
        Single,//单体
        Aoe,
        Link,//连锁
        Air,//无形，不放出
    }
}
