// Stand-in for UnityEngine.AnimationCurve: keys with smooth tangents (flat at an extremum and at the ends),
// evaluated as cubic Hermite segments and clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        List<float> m_Times = new List<float>();
        List<float> m_Values = new List<float>();
        List<float> m_Tangents = new List<float>();

        public int length { get { return m_Times.Count; } }

        // Adds a key; a key at a time that already has one is refused (-1).
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < m_Times.Count && m_Times[i] < time) i++;
            if (i < m_Times.Count && m_Times[i] == time) return -1;
            m_Times.Insert(i, time);
            m_Values.Insert(i, value);
            m_Tangents.Insert(i, 0f);
            for (int k = Math.Max(0, i - 1); k <= Math.Min(m_Times.Count - 1, i + 1); k++) SmoothTangent(k);
            return i;
        }

        void SmoothTangent(int i)
        {
            if (i == 0 || i == m_Times.Count - 1)
            {
                m_Tangents[i] = 0f;
                return;
            }
            float dx1 = m_Times[i] - m_Times[i - 1], dy1 = m_Values[i] - m_Values[i - 1];
            float dx2 = m_Times[i + 1] - m_Times[i], dy2 = m_Values[i + 1] - m_Values[i];
            float m1 = dy1 / dx1, m2 = dy2 / dx2;
            if (m1 * m2 <= 0f)
            {
                m_Tangents[i] = 0f;
                return;
            }
            float t = (m1 * dx2 + m2 * dx1) / (dx1 + dx2);
            float limit = 3f * Math.Min(Math.Abs(m1), Math.Abs(m2));
            m_Tangents[i] = Math.Sign(t) * Math.Min(Math.Abs(t), limit);
        }

        public float Evaluate(float time)
        {
            int n = m_Times.Count;
            if (n == 0) return 0f;
            if (time <= m_Times[0]) return m_Values[0];
            if (time >= m_Times[n - 1]) return m_Values[n - 1];
            int i = 0;
            while (m_Times[i + 1] < time) i++;
            float dx = m_Times[i + 1] - m_Times[i];
            float s = (time - m_Times[i]) / dx;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * m_Values[i] + (s3 - 2f * s2 + s) * dx * m_Tangents[i]
                + (-2f * s3 + 3f * s2) * m_Values[i + 1] + (s3 - s2) * dx * m_Tangents[i + 1];
        }
    }
}
