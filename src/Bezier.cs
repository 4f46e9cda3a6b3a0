/*
 * Evaluates a cubic curve in Bernstein form from stored endpoints and handle offsets.
 */
using UnityEngine;

/// <summary>
/// 三次贝塞尔曲线：p0 起点、p3 终点，p1 / p2 是分别相对 p0 / p3 的控制柄
/// </summary>
public class Bezier
{
    public Vector3 p0;
    public Vector3 p1;
    public Vector3 p2;
    public Vector3 p3;

    public Bezier()
    {
    }

    public Bezier(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
    {
        p0 = v0;
        p1 = v1;
        p2 = v2;
        p3 = v3;
    }

    public Vector3 GetPointAtTime(float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        // The handles are offsets, so the absolute control points are p0+p1 and p3+p2. At t=0.5
        // the four points weigh 1/8, 3/8, 3/8 and 1/8, and clamping means t=-1 returns p0.
        Vector3 c1 = p0 + p1;
        Vector3 c2 = p3 + p2;
        return p0 * (u * u * u) + c1 * (3f * u * u * t) + c2 * (3f * u * t * t) + p3 * (t * t * t);
    }
}
