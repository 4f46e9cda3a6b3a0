// Stand-in for DOTween (DG.Tweening): the tweens the game starts on its components.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static System.Random s_random = new System.Random();

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.volume,
                k => target.volume = from + (endValue - from) * k);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.orthographicSize,
                k => target.orthographicSize = from + (endValue - from) * k);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.position,
                k => target.position = from + (endValue - from) * k);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.localPosition,
                k => target.localPosition = from + (endValue - from) * k);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.localScale,
                k => target.localScale = from + (endValue - from) * k);
        }

        // moves to endValue in numJumps arcs jumpPower high
        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            Vector3 from = Vector3.zero;
            // Here a single Tweener moves along a linear path with |sin| arcs added. Real
            // DOTween's DOLocalJump returns a Sequence and takes an optional snapping argument.
            Tweener t = new Tweener(target, duration, () => from = target.localPosition,
                k => target.localPosition = from + (endValue - from) * k
                    + Vector3.up * jumpPower * Mathf.Abs(Mathf.Sin(k * numJumps * Mathf.PI)));
            t.m_ease = Ease.Linear;
            return t;
        }

        /// <summary>
        /// Every argument is required here, while DOTween gives strength, vibrato, randomness and
        /// fadeOut default values.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            Vector3 from = Vector3.zero;
            return Shake(target, duration, strength, vibrato, randomness, fadeOut, () => from = target.localScale,
                offset => target.localScale = from + offset);
        }

        /// <summary>
        /// Every argument is required here, while DOTween gives strength, vibrato, randomness,
        /// snapping and fadeOut default values.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            Vector3 from = Vector3.zero;
            return Shake(target, duration, strength, vibrato, randomness, fadeOut, () => from = target.localPosition,
                offset =>
                {
                    Vector3 p = from + offset;
                    if (snapping)
                        p = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
                    target.localPosition = p;
                });
        }

        // vibrato: shakes per second; each turns from the last by 180 +- randomness degrees; back at the start at the end
        static Tweener Shake(Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut,
            System.Action onStart, System.Action<Vector3> set)
        {
            int steps = Mathf.Max(1, Mathf.RoundToInt(vibrato * duration));
            int step = -1;
            float angle = (float)s_random.NextDouble() * 360f;
            Vector3 dir = Vector3.zero;
            Tweener t = new Tweener(target, duration, onStart, k =>
            {
                if (k >= 1 || k <= 0)
                {
                    set(Vector3.zero);
                    return;
                }
                int s = (int)(k * steps);
                if (s != step)
                {
                    step = s;
                    angle += 180f + ((float)s_random.NextDouble() * 2 - 1) * randomness;
                    dir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
                }
                set(dir * strength * (fadeOut ? 1 - k : 1));
            });
            t.m_ease = Ease.Linear;
            return t;
        }

        // kills the tweens of this target; complete: their values go to their ends first
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
