/*
 * Counts frames against a stopwatch and averages them over windows of at least half a second.
 * GetFPS returns 0 until the first window closes.
 */
using System.Diagnostics;

/// <summary>
/// 帧率统计：每帧调用 UpdateData，每半秒更新一次 FPS
/// </summary>
public class KPerformanceMessage
{
    private Stopwatch m_Watch = Stopwatch.StartNew();
    private int m_nFrames;
    private double m_dLast;
    private float m_fFPS;

    public float GetFPS()
    {
        return m_fFPS;
    }

    public void UpdateData()
    {
        m_nFrames++;
        double now = m_Watch.Elapsed.TotalSeconds;
        double dt = now - m_dLast;
        if (dt >= 0.5)
        {
            // For example, 31 frames over 0.52 s gives about 59.6.
            m_fFPS = (float)(m_nFrames / dt);
            m_nFrames = 0;
            m_dLast = now;
        }
    }
}
