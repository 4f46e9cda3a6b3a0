/*
 * Holds one cost value. A cell's total does not change when this value changes until the cell
 * recomputes it.
 */
namespace ObnoVo
{
    /// <summary>
    /// 寻路格子上的一份行走代价（地形、建筑、火、迷雾等累加在上面）
    /// </summary>
    public class AStarUnit
    {
        public int Cost { get; private set; }

        public void SetCost(int cost)
        {
            Cost = cost;
        }
    }
}
