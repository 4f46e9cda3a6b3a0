/*
 * Counts down by one each time it is queried.
 */
using UnityEngine;

/// <summary>
/// 等待若干次逻辑帧（KCoroutine.Tick）
/// </summary>
public class KWaitForFixedUpdate : CustomYieldInstruction
{
    private int m_nCount;

    public KWaitForFixedUpdate(int count)
    {
        m_nCount = count;
    }

    /// <summary>
    /// 每次被询问算过了一帧
    /// </summary>
    public override bool keepWaiting
    {
        // With KCoroutine, a count of 3 resumes on the third Tick after the yield, while 0 or 1
        // resumes on the next Tick.
        get { return --m_nCount > 0; }
    }
}
