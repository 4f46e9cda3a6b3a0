// Stand-in for UnityEngine.Events: the engine's delegate types.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.Events
{
    // A list of listeners, called in the order they were added.
    [System.Serializable]
    public abstract class UnityEvent<T0>
    {
        System.Collections.Generic.List<UnityAction<T0>> m_Calls = new System.Collections.Generic.List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in m_Calls.ToArray()) a(arg0);
        }
    }
}
