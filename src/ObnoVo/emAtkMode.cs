namespace ObnoVo
{
    public enum emAtkMode
    {
        /// <summary>
        /// Normal is 0, so an unset attack mode defeats rather than kills.
        /// </summary>
        Normal,//击败模式
        All,//击杀模式
    }
}
