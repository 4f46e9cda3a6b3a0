// Stand-in for UnityEngine.GameObject: a named object holding a Transform and components, active or not,
// found by name; AddComponent runs Awake at once (when active), as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;

        public int layer { get; set; }
        public string tag { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Engine.CreatingAsset) { }

        public GameObject(string name, params Type[] components) : this(name, Engine.CreatingAsset)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            tag = "Untagged";
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset) Engine.s_GameObjects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_IsAsset || m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.RefreshActive(this);
        }


        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && t != componentType && GetComponent(t) == null) AddComponent(t);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            if (c is Transform)
            {
                // a RectTransform takes the place of the Transform
                Transform old = m_Transform;
                ((Transform)c).CopyFrom(old);
                m_Components[m_Components.IndexOf(old)] = c;
                m_Transform = (Transform)c;
                old.m_Destroyed = true;
                return c;
            }
            m_Components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (c.GetType().Name == type && !c.m_Destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents<T>(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) results.Add((T)(object)c);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_IsAsset) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_Transform.m_Children)
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren<T>(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (!includeInactive && !m_IsAsset && !activeInHierarchy) return;
            CollectInChildren(typeof(T), includeInactive, delegate(Component c) { results.Add((T)(object)c); });
        }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            if (!includeInactive && !m_IsAsset && !activeInHierarchy) return list.ToArray();
            CollectInChildren(type, includeInactive, list.Add);
            return list.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, Action<Component> add)
        {
            if (!includeInactive && !m_ActiveSelf) return;
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) add(c);
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.gameObject.CollectInChildren(type, includeInactive, add);
        }

        public T GetComponentInParent<T>()
        {
            Component c = GetComponentInParent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInParent(Type type)
        {
            // This walk looks at every GameObject up the chain whether it is active or not, while
            // Unity's GetComponentInParent returns only components on active GameObjects.
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            // Components on inactive GameObjects are gathered here too, whereas Unity's
            // GetComponentsInParent without includeInactive leaves them out.
            for (Transform t = m_Transform; t != null; t = t.parent)
                list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                MethodInfo m = Engine.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                found = true;
                try
                {
                    m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.s_GameObjects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (name.IndexOf('/') < 0)
                {
                    if (go.name == name) return go;
                }
                else if (go.transform.parent == null)
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (path.Substring(0, slash) != go.name) continue;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null) return t.gameObject;
                }
            }
            return null;
        }

        // Instantiate: copies the tree of 'go', filling 'map' with each original and its copy.
        internal static GameObject CloneTree(GameObject go, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(go.name, false);
            clone.m_ActiveSelf = go.m_ActiveSelf;
            clone.layer = go.layer;
            clone.tag = go.tag;
            clone.hideFlags = go.hideFlags;
            map[go] = clone;
            clone.m_Components.Clear();
            foreach (Component c in go.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component copy = Engine.CloneComponent(c);
                copy.m_GameObject = clone;
                clone.m_Components.Add(copy);
                map[c] = copy;
                if (c == go.m_Transform) clone.m_Transform = (Transform)copy;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.m_Transform.m_Parent = clone.m_Transform;
                clone.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return clone;
        }

        // Instantiate: points the copies' references at the copies, then wakes the new objects.
        internal static void FinishClone(GameObject clone, Dictionary<Object, Object> map)
        {
            foreach (Object o in map.Values)
                if (o is Component && !(o is Transform)) Engine.RemapReferences((Component)o, map);
            foreach (Object o in map.Values)
                if (o is Component && !(o is Transform)) Engine.OnComponentAdded((Component)o);
        }
    }
}
