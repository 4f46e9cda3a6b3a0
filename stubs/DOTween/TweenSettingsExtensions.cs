// Stand-in for DOTween (DG.Tweening): the settings chained on a tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Null throws here; DOTween returns null and inactive tweens unchanged.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_ease = ease;
            return t;
        }

        // loops: -1 for ever
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t.m_parent == null)
                t.m_loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t.m_parent == null)
                t.m_delay = delay;
            return t;
        }
    }
}
