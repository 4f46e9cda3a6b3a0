// Stand-in for DOTween (DG.Tweening): turns the time fraction of a tween into the eased fraction of its way.
using System;

namespace DG.Tweening
{
    internal static class EaseManager
    {
        public static float Evaluate(Ease ease, float t)
        {
            // Overshoot 1.70158 and elastic period 0.3 are fixed here. Real DOTween lets SetEase
            // set them per tween.
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InBack:
                    return t * t * (2.70158f * t - 1.70158f);
                case Ease.OutElastic:
                    if (t <= 0 || t >= 1)
                        return t <= 0 ? 0 : 1;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075f) * (2 * Math.PI) / 0.3f) + 1);
                case Ease.InBounce:
                    return 1 - OutBounce(1 - t);
                default:
                    return -t * (t - 2);
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1 / 2.75f)
                return 7.5625f * t * t;
            if (t < 2 / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
