namespace ObnoVo.Fight
{
    public enum g_emFaBaoMode
    {
        /// <summary>
        /// None is 0, the value any unset field holds.
        /// </summary>
        None,//无模式
        Jie,//结界阻挡
        Practice,
        Zhen,//阵法
    }
}
