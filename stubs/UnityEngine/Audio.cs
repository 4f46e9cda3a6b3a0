// Stand-in for UnityEngine.AudioSource and AudioClip: they hold their settings and play nothing;
// a playing source stays "playing" while its clip's length has not passed.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        float m_StartTime = -1f;
        bool m_Paused;

        public AudioSource()
        {
            volume = 1f;
            pitch = 1f;
        }

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (m_StartTime < 0f || m_Paused || clip == null) return false;
                // pitch is not used: the clip counts as playing for its length in unscaled seconds
                // at any pitch.
                return loop || Time.unscaledTime - m_StartTime < clip.length;
            }
        }

        public float time
        {
            get { return m_StartTime < 0f ? 0f : Time.unscaledTime - m_StartTime; }
            // Setting time on a stopped source makes isPlaying true, where Unity's source stays
            // stopped.
            set { m_StartTime = Time.unscaledTime - value; }
        }

        public void Play()
        {
            m_StartTime = Time.unscaledTime;
            m_Paused = false;
        }

        public void Stop()
        {
            m_StartTime = -1f;
            m_Paused = false;
        }

        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixer m_Mixer;

    }

    // A mixer: a group for each path asked, and the exposed values set on it.
    public class AudioMixer : Object
    {
        System.Collections.Generic.Dictionary<string, AudioMixerGroup> m_Groups = new System.Collections.Generic.Dictionary<string, AudioMixerGroup>();
        System.Collections.Generic.Dictionary<string, float> m_Values = new System.Collections.Generic.Dictionary<string, float>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            AudioMixerGroup g;
            if (!m_Groups.TryGetValue(subPath, out g))
            {
                g = new AudioMixerGroup();
                g.name = subPath.Substring(subPath.LastIndexOf('/') + 1);
                g.m_Mixer = this;
                m_Groups[subPath] = g;
            }
            return new AudioMixerGroup[] { g };
        }

        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Values.TryGetValue(name, out value);
        }

    }
}
