/*
 * The end time is fixed when the object is created, not when it is yielded.
 */
using UnityEngine;

/// <summary>
/// 等待若干游戏秒（受 timeScale 影响）
/// </summary>
public class KWaitForSeconds : CustomYieldInstruction
{
    private float m_fEnd;

    public KWaitForSeconds(float seconds)
    {
        m_fEnd = Time.time + seconds;
    }

    public override bool keepWaiting
    {
        get { return Time.time < m_fEnd; }
    }
}
