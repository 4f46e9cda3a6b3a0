// Stand-in for DOTween (DG.Tweening): keeps the running tweens and moves them on every engine frame
// through a DOTweenComponent on a GameObject of its own, as DOTween does.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static List<Tween> s_tweens = new List<Tween>();
        static List<Tween> s_updating = new List<Tween>();
        static DOTweenComponent s_component;

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Add(s);
            return s;
        }

        internal static void Add(Tween t)
        {
            if (s_component == null)
            {
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                s_component = go.AddComponent<DOTweenComponent>();
            }
            s_tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            s_tweens.Remove(t);
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in s_tweens.ToArray())
            {
                if (t.m_target == target)
                {
                    t.Kill(complete);
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Moves each tween by the frame delta alone. Real DOTween also multiplies by its global
        /// DOTween.timeScale and lets tweens use other update types.
        /// </summary>
        internal static void Update(float dt)
        {
            s_updating.Clear();
            s_updating.AddRange(s_tweens);
            foreach (Tween t in s_updating)
            {
                Object o = t.m_target as Object;
                if ((object)o != null && o == null)
                    t.Kill(); // its target was destroyed
                else
                    t.Update(dt);
            }
        }
    }
}
