// Stand-in for DOTween (DG.Tweening): a tween of one value, taken from its target when the tween starts
// (after its delay) and set along the eased way to its end value.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        Action m_onStart;
        Action<float> m_setter;
        bool m_started;

        // onStart takes the start value; setter sets the value at an eased fraction (0 start, 1 end)
        internal Tweener(object target, float duration, Action onStart, Action<float> setter)
        {
            m_target = target;
            m_duration = duration;
            m_onStart = onStart;
            m_setter = setter;
            DOTween.Add(this);
        }

        internal override void Evaluate(float fraction)
        {
            if (!m_started)
            {
                m_started = true;
                m_onStart();
            }
            m_setter(fraction >= 1 ? 1 : EaseManager.Evaluate(m_ease, fraction));
        }

        internal override void Rewind()
        {
            if (m_started)
                m_setter(0);
        }
    }
}
