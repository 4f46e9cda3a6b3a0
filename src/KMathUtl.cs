using System;

/// <summary>
/// 可设种子的随机数（游戏逻辑用，同一种子得到同一序列）
/// </summary>
public static class KMathUtl
{
    /// <summary>
    /// Seeded with 0, so runs repeat even before SetRandomSeed is called.
    /// </summary>
    private static System.Random m_Random = new System.Random(0);

    public static void SetRandomSeed(int seed)
    {
        m_Random = new System.Random(seed);
    }

    /// <summary>
    /// [min, max) 的整数；max 不大于 min 时返回 min
    /// </summary>
    public static int Random(int min, int max)
    {
        if (max <= min)
            return min;
        // max is exclusive: Random(1, 4) yields 1, 2 or 3.
        return m_Random.Next(min, max);
    }

    /// <summary>
    /// [min, max] 的浮点数
    /// </summary>
    public static float Random(float min, float max)
    {
        if (max <= min)
            return min;
        return min + (float)(m_Random.NextDouble() * (max - min));
    }

    /// <summary>
    /// 正态分布随机数
    /// </summary>
    public static float GetNumberInNormalDistribution(float mean, float std_dev)
    {
        // Box–Muller transform. 1 - NextDouble lies in (0, 1], so Log never sees zero.
        double u1 = 1.0 - m_Random.NextDouble();
        double u2 = m_Random.NextDouble();
        double n = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
        return mean + std_dev * (float)n;
    }
}
