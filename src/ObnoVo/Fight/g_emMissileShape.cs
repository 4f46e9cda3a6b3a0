namespace ObnoVo.Fight
{
    public enum g_emMissileShape
    {
        /// <summary>
        /// Point is 0, the shape any unset field holds.
        /// </summary>
        Point,//点
        Line,//线
        Circle,//圈
    }
}
