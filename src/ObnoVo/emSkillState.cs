namespace ObnoVo
{
    public enum emSkillState
    {
        /// <summary>
        /// Free is 0, the idle default. The other states are listed in cast order: Sing, Cast,
        /// CastEnd.
        /// </summary>
        Free,
        Sing,//吟唱
        Cast,//施放
        CastEnd,//收招
    }
}
