// Stand-in for the engine's animation components (Animator, Animation, ParticleSystem): they keep the state
// asked of them (the playing state or clip, speeds, parameters) and animate nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct AnimatorStateInfo
    {

        // Nothing animates: every state stays at its start.
        public float normalizedTime { get { return 0f; } }
    }

    public class Animator : Behaviour
    {
        Dictionary<string, object> m_Params = new Dictionary<string, object>();
        Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public Animator()
        {
            speed = 1f;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; }

        // Nothing animates: playing a state changes nothing that can be read back.
        public void Play(string stateName) { }
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { }

        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public float GetFloat(string name) { object v; return m_Params.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public bool GetBool(string name) { object v; return m_Params.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        /// <summary>
        /// layerIndex is ignored and the info is always blank, where Unity reports the state
        /// playing on that layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        internal override Object CloneObject()
        {
            Animator copy = (Animator)base.CloneObject();
            copy.m_Params = new Dictionary<string, object>(m_Params);
            copy.m_LayerWeights = new Dictionary<int, float>(m_LayerWeights);
            return copy;
        }
    }

    public class AnimationState
    {
        public AnimationState()
        {
            speed = 1f;
        }

        public string name { get; internal set; }
        public float speed { get; set; }
        public AnimationClip clip { get; internal set; }
    }

    // The clips it holds come from its prefab description (m_Clips: Resources paths, each a blank clip named after it).
    public class Animation : Behaviour
    {
        [SerializeField]
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                // Any name gets a state here, with a null clip when none matches; Unity's indexer
                // gives null for an unknown name.
                if (!m_States.TryGetValue(name, out s))
                {
                    s = new AnimationState();
                    s.name = name;
                    s.clip = GetClip(name);
                    m_States[name] = s;
                }
                return s;
            }
        }

        public AnimationClip GetClip(string name)
        {
            foreach (AnimationClip c in m_Clips)
                if (c != null && c.name == name) return c;
            return null;
        }

        public bool Play(string animation)
        {
            AnimationClip c = GetClip(animation);
            if (c == null) return false;
            // The played clip becomes clip, which in Unity stays the default clip whatever is
            // played.
            clip = c;
            return true;
        }

        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation) { Play(animation); }
        public void Stop() { }

        internal override Object CloneObject()
        {
            Animation copy = (Animation)base.CloneObject();
            copy.m_Clips = new List<AnimationClip>(m_Clips);
            copy.m_States = new Dictionary<string, AnimationState>();
            return copy;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        internal bool m_Loop = true;
        internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        bool m_Playing = true;

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = color; colorMax = color; }

            /// <summary>
            /// color and colorMax are separate values that only the constructor sets alike; in
            /// Unity they are one colour, so setting either changes both.
            /// </summary>
            public Color color { get; set; }
            public Color colorMax { get; set; }
        }

        // A view onto the particle system's main settings: what is set on it is set on the system.
        public struct MainModule
        {
            internal ParticleSystem m_ParticleSystem;

            public bool loop
            {
                get { return m_ParticleSystem.m_Loop; }
                set { m_ParticleSystem.m_Loop = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_ParticleSystem.m_StartColor; }
                set { m_ParticleSystem.m_StartColor = value; }
            }
        }

        public MainModule main
        {
            get
            {
                MainModule m = new MainModule();
                m.m_ParticleSystem = this;
                return m;
            }
        }

        public bool isPlaying { get { return m_Playing; } }

        public void Play() { m_Playing = true; }
        public void Play(bool withChildren) { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        public void Stop(bool withChildren) { m_Playing = false; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { m_Playing = false; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; }
    }

    // A Transform with the rectangle a UGUI element covers.
    public class RectTransform : Transform
    {
        public RectTransform()
        {
            pivot = new Vector2(0.5f, 0.5f);
            sizeDelta = new Vector2(100f, 100f);
        }

        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// This is localPosition's x and y; Unity measures anchoredPosition from the anchors, so
        /// the two agree only when the anchors sit at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
    }
}
