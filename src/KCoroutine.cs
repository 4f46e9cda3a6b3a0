/*
 * Runs iterator methods cooperatively, without a MonoBehaviour. Each routine keeps a stack of
 * enumerators, so a yielded enumerator or enumerable runs to its end before its caller resumes,
 * plus at most one pending wait. StartCoroutine advances a routine at once up to its first
 * suspension and keeps it only if it has not finished. Each Tick then advances every kept routine
 * one step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 逻辑协程：由 GameMain.FixedUpdate 调用 Tick 推进，与游戏逻辑同步
/// 可 yield：null（下一次 Tick）、KWaitForFixedUpdate、KWaitForSeconds 等 CustomYieldInstruction、嵌套的 IEnumerator/IEnumerable
/// </summary>
public static class KCoroutine
{
    private class Routine
    {
        /// <summary>
        /// The top of the stack is the innermost nested iterator currently running.
        /// </summary>
        public Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        public CustomYieldInstruction Wait;
    }

    private static List<Routine> m_lisRoutines = new List<Routine>();

    public static void StartCoroutine(IEnumerable routine)
    {
        if (routine == null)
            return;
        Routine r = new Routine();
        r.Stack.Push(routine.GetEnumerator());
        // A routine that completes without ever suspending is never stored.
        if (Run(r))
            m_lisRoutines.Add(r);
    }

    public static void Tick()
    {
        if (m_lisRoutines.Count == 0)
            return;
        // Tick iterates over a snapshot, so routines started during this Tick first advance on the
        // next one, and removing from the list is safe.
        Routine[] routines = m_lisRoutines.ToArray();
        for (int i = 0; i < routines.Length; i++)
        {
            if (!Run(routines[i]))
                m_lisRoutines.Remove(routines[i]);
        }
    }

    /// <summary>
    /// 推进到下一个等待点，结束时返回 false
    /// </summary>
    private static bool Run(Routine r)
    {
        try
        {
            while (r.Stack.Count > 0)
            {
                if (r.Wait != null)
                {
                    // keepWaiting is read once per Run, so a frame-counting wait counts Ticks.
                    if (r.Wait.keepWaiting)
                        return true;
                    r.Wait = null;
                }
                IEnumerator top = r.Stack.Peek();
                if (!top.MoveNext())
                {
                    r.Stack.Pop();
                    continue;
                }
                object cur = top.Current;
                if (cur is CustomYieldInstruction)
                {
                    r.Wait = (CustomYieldInstruction)cur;
                    return true;
                }
                // IEnumerator is checked before IEnumerable, so a value that is both is continued,
                // not restarted. The nested iterator starts in this same step.
                if (cur is IEnumerator)
                {
                    r.Stack.Push((IEnumerator)cur);
                    continue;
                }
                if (cur is IEnumerable)
                {
                    r.Stack.Push(((IEnumerable)cur).GetEnumerator());
                    continue;
                }
                // Any other yielded value, null included, suspends the routine until the next
                // Tick.
                return true;
            }
        }
        catch (Exception e)
        {
            // An exception ends the whole routine, including its outer iterators, after it is
            // logged.
            KLog.Err("KCoroutine: " + e);
        }
        return false;
    }
}
