/*
 * Reports broken conditions without throwing: both helpers log through KLog.Err with the current
 * stack trace, then return to the caller.
 */
using System;

/// <summary>
/// 断言与流程错误：记录错误日志（带调用栈）后继续执行
/// </summary>
public static class GException
{
    public static void G_Assert(bool condition, string msg = null)
    {
        if (!condition)
        {
            KLog.Err("Assert failed: {0}\n{1}", msg ?? string.Empty, Environment.StackTrace);
        }
    }

    /// <summary>
    /// 条件不成立时记录错误并返回 true
    /// </summary>
    public static bool G_LogProcessError(bool condition, string msg = null)
    {
        // The result is inverted (true means the check failed), so a caller can write if
        // (G_LogProcessError(ok)) return;.
        if (condition)
            return false;
        KLog.Err("Process error: {0}\n{1}", msg ?? string.Empty, Environment.StackTrace);
        return true;
    }
}
