// Stand-in for DOTween (DG.Tweening): tweens played one after another; a nested tween's time is set by its sequence.
using System.Collections.Generic;

namespace DG.Tweening
{
    public class Sequence : Tween
    {
        List<Tween> m_tweens = new List<Tween>();
        List<float> m_starts = new List<float>();

        internal Sequence()
        {
            m_ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            if (t == null || t.m_parent != null || t.m_loops < 0)
                return this;
            DOTween.Remove(t);
            t.m_parent = this;
            m_tweens.Add(t);
            m_starts.Add(m_duration);
            m_duration += t.FullDuration;
            return this;
        }

        internal override void Evaluate(float fraction)
        {
            float time = EaseManager.Evaluate(m_ease, fraction) * m_duration;
            for (int i = 0; i < m_tweens.Count; i++)
            {
                float local = time - m_starts[i];
                if (local >= 0)
                    m_tweens[i].Goto(local);
            }
        }

        internal override void Rewind()
        {
            for (int i = m_tweens.Count - 1; i >= 0; i--)
            {
                m_tweens[i].Rewind();
            }
        }
    }
}
