// Stand-in for DOTween (DG.Tweening): a tween that runs on the engine's frames (see DOTween.Update);
// its time goes through its delay, then its loops; it completes at the end and is then killed.
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object m_target;
        internal float m_duration;
        internal float m_delay;
        internal int m_loops = 1;
        internal Ease m_ease = Ease.OutQuad;
        internal float m_elapsed;
        int m_lastLoop;
        internal bool m_playing = true;
        internal bool m_complete;
        internal bool m_killed;
        internal Sequence m_parent;

        // length of the tween with its delay and its loops, -1 when it loops for ever
        internal float FullDuration
        {
            get { return m_loops < 0 ? -1 : m_delay + m_duration * m_loops; }
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void Restart()
        {
            if (m_killed)
                return;
            Rewind();
            m_elapsed = 0;
            m_complete = false;
            m_playing = true;
        }

        public void Kill(bool complete = false)
        {
            if (m_killed)
                return;
            if (complete && !m_complete && m_loops >= 0)
            {
                Goto(FullDuration);
                m_complete = true;
            }
            m_killed = true;
            DOTween.Remove(this);
        }

        public WaitUntil WaitForCompletion()
        {
            return new WaitUntil(() => m_killed || m_complete);
        }

        internal void Update(float dt)
        {
            if (m_killed || !m_playing || m_complete)
                return;
            m_elapsed += dt;
            Goto(m_elapsed);
            if (m_loops >= 0 && m_elapsed >= FullDuration)
            {
                m_complete = true;
                Kill();
            }
        }

        // puts the tween's values where they are at the given time since its start
        internal void Goto(float time)
        {
            if (time < m_delay)
                return;
            float t = time - m_delay;
            if (m_duration <= 0 || (m_loops >= 0 && t >= m_duration * m_loops))
            {
                Evaluate(1);
                return;
            }
            int loop = (int)(t / m_duration);
            if (loop > 0 && loop != m_lastLoop)
                Rewind();
            m_lastLoop = loop;
            Evaluate((t - loop * m_duration) / m_duration);
        }

        // fraction: 0..1 of one loop
        internal abstract void Evaluate(float fraction);

        // puts the values back where the tween started them
        internal abstract void Rewind();
    }
}
