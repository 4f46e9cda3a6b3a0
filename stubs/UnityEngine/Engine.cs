// Stand-in for the engine's player loop. The launcher calls Engine.Frame() once a frame: Start for new scripts,
// FixedUpdate (as many fixed steps as the frame's game time holds, Time.deltaTime = fixedDeltaTime), Update,
// the coroutines, the EveryFrame hook, LateUpdate, the end-of-frame coroutines; Destroy takes effect after each step.
// An exception in a callback or a coroutine is logged and ends only that call or that coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // Other stand-ins (the FairyGUI windows' OnUpdate) subscribe here: called once a frame after Update and the coroutines, before LateUpdate.
        public static event Action EveryFrame;

        // Unscaled length of one frame, in seconds.
        public static float FrameTime = 1f / 30f;

        // Set at the end of the frame in which Application.Quit was called (and not cancelled): the launcher stops.
        public static bool HasQuit { get; private set; }

        internal enum WaitKind { NextFrame, Seconds, FixedUpdate, EndOfFrame, Coroutine, Async }

        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        internal static bool CreatingAsset;
        internal static List<GameObject> s_GameObjects = new List<GameObject>();
        static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<Object> s_PendingDestroy = new List<Object>();
        static List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
        static Dictionary<Type, Messages> s_MessageCache = new Dictionary<Type, Messages>();
        static bool s_InFrame;

        internal static bool InFrame { get { return s_InFrame; } }

        public static void Frame()
        {
            s_InFrame = true;
            Time.BeginFrame(FrameTime);
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].Value <= Time.time)
                {
                    s_PendingDestroy.Add(s_DelayedDestroy[i].Key);
                    s_DelayedDestroy.RemoveAt(i);
                }
            }
            RunStarts();
            while (Time.NextFixedStep())
            {
                RunStarts();
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                    if (b.m_FixedUpdate != null && IsRunning(b)) Call(b.m_FixedUpdate);
                FlushDestroy();
                ResumeCoroutines(WaitKind.FixedUpdate);
            }
            Time.EndFixedSteps();
            RunStarts();
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_Update != null && IsRunning(b)) Call(b.m_Update);
            FlushDestroy();
            ResumeCoroutines(WaitKind.NextFrame);
            if (EveryFrame != null)
            {
                foreach (Action a in EveryFrame.GetInvocationList()) Call(a);
                FlushDestroy();
            }
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_LateUpdate != null && IsRunning(b)) Call(b.m_LateUpdate);
            FlushDestroy();
            ResumeCoroutines(WaitKind.EndOfFrame);
            s_InFrame = false;
            SceneManagement.SceneManager.LoadPending();
            s_GameObjects.RemoveAll(delegate(GameObject g) { return g.m_Destroyed; });
            s_Behaviours.RemoveAll(delegate(MonoBehaviour b) { return b.m_Destroyed; });
            s_Coroutines.RemoveAll(delegate(Coroutine c) { return c.m_Done; });
            if (Application.s_QuitRequested && !HasQuit)
            {
                Application.s_QuitRequested = false;
                Application.s_QuitCancelled = false;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                    if (b.m_Messages.OnApplicationQuit != null && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) Invoke(b, b.m_Messages.OnApplicationQuit);
                if (!Application.s_QuitCancelled)
                {
                    HasQuit = true;
                    PlayerPrefs.Save();
                }
            }
        }

        static bool IsRunning(MonoBehaviour b)
        {
            return b.m_Started && b.m_OnEnableCalled && !b.m_Destroyed;
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Started || !b.m_OnEnableCalled || b.m_Destroyed) continue;
                b.m_Started = true;
                if (b.m_Messages.Start != null) Invoke(b, b.m_Messages.Start);
            }
            FlushDestroy();
        }

        static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static object Invoke(MonoBehaviour b, MethodInfo m)
        {
            try
            {
                object r = m.Invoke(b, null);
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Awake included (and Update or OnDestroy too, through MakeAction and DestroyNow);
                // Unity runs Start as a coroutine but not Awake.
                if (r is IEnumerator && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) StartCoroutine(b, (IEnumerator)r);
                return r;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return null;
        }

        internal static MethodInfo FindMessage(Type type, string name, object arg)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))))
                        return m;
                }
            }
            return null;
        }

        static MethodInfo FindCallback(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static Messages GetMessages(Type type)
        {
            Messages ms;
            if (s_MessageCache.TryGetValue(type, out ms)) return ms;
            ms = new Messages();
            ms.Awake = FindCallback(type, "Awake");
            ms.OnEnable = FindCallback(type, "OnEnable");
            ms.Start = FindCallback(type, "Start");
            ms.Update = FindCallback(type, "Update");
            ms.FixedUpdate = FindCallback(type, "FixedUpdate");
            ms.LateUpdate = FindCallback(type, "LateUpdate");
            ms.OnDisable = FindCallback(type, "OnDisable");
            ms.OnDestroy = FindCallback(type, "OnDestroy");
            ms.OnApplicationQuit = FindCallback(type, "OnApplicationQuit");
            s_MessageCache[type] = ms;
            return ms;
        }

        static Action MakeAction(MonoBehaviour b, MethodInfo m)
        {
            if (m == null) return null;
            if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), b, m);
            return delegate { Invoke(b, m); };
        }

        // A component was added to a GameObject (AddComponent, Instantiate): scripts join the loop and wake.
        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || c.m_GameObject.m_IsAsset) return;
            b.m_Messages = GetMessages(b.GetType());
            b.m_Update = MakeAction(b, b.m_Messages.Update);
            b.m_FixedUpdate = MakeAction(b, b.m_Messages.FixedUpdate);
            b.m_LateUpdate = MakeAction(b, b.m_Messages.LateUpdate);
            s_Behaviours.Add(b);
            Refresh(b);
        }

        // Brings a script's Awake/OnEnable/OnDisable up to date with its enabled flag and its object's activity.
        static void Refresh(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_Messages == null) return;
            if (!b.m_Awoken && b.m_GameObject.activeInHierarchy)
            {
                b.m_Awoken = true;
                if (b.m_Messages.Awake != null) Invoke(b, b.m_Messages.Awake);
                if (b.m_Destroyed) return;
            }
            bool active = b.m_GameObject.activeInHierarchy;
            bool should = active && b.m_Enabled && b.m_Awoken;
            if (should && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                if (b.m_Messages.OnEnable != null) Invoke(b, b.m_Messages.OnEnable);
            }
            else if (!should && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                if (b.m_Messages.OnDisable != null) Invoke(b, b.m_Messages.OnDisable);
            }
            if (!active) StopCoroutines(b);
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            if (b is MonoBehaviour) Refresh((MonoBehaviour)b);
        }

        internal static void RefreshActive(GameObject go)
        {
            if (go.m_IsAsset) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour) Refresh((MonoBehaviour)c);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                RefreshActive(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (s_InFrame) s_PendingDestroy.Add(obj);
            else DestroyNow(obj);
        }

        static void FlushDestroy()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> all = new List<GameObject>();
                CollectTree(go, all);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        MonoBehaviour b = c as MonoBehaviour;
                        if (b != null && b.m_OnEnableCalled)
                        {
                            b.m_OnEnableCalled = false;
                            if (b.m_Messages.OnDisable != null) Invoke(b, b.m_Messages.OnDisable);
                        }
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        MonoBehaviour b = c as MonoBehaviour;
                        if (b != null && b.m_Awoken && b.m_Messages.OnDestroy != null) Invoke(b, b.m_Messages.OnDestroy);
                    }
                }
                Transform parent = go.m_Transform.m_Parent;
                if (parent != null) parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components)
                    {
                        c.m_Destroyed = true;
                        if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
                    }
                    g.m_Destroyed = true;
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted.");
                    return;
                }
                MonoBehaviour b = comp as MonoBehaviour;
                if (b != null && b.m_OnEnableCalled)
                {
                    b.m_OnEnableCalled = false;
                    if (b.m_Messages.OnDisable != null) Invoke(b, b.m_Messages.OnDisable);
                }
                if (b != null && b.m_Awoken && b.m_Messages.OnDestroy != null) Invoke(b, b.m_Messages.OnDestroy);
                comp.m_Destroyed = true;
                if (b != null) StopCoroutines(b);
                if (comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
                CollectTree(child.gameObject, all);
        }

        // The live objects of a type (GameObjects, components or interfaces), on active GameObjects, for FindObjectOfType.
        internal static IEnumerable<Object> EnumerateObjects(Type type)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // The root GameObjects that are in the scene (not assets).
        internal static List<GameObject> RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) roots.Add(go);
            return roots;
        }

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines)
                if (c.m_Owner == (object)owner) c.m_Done = true;
        }

        static void Step(Coroutine c)
        {
            while (true)
            {
                if (c.m_Done) return;
                if (c.m_Stack.Count == 0)
                {
                    c.m_Done = true;
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.m_Done = true;
                    return;
                }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object cur = top.Current;
                c.m_WaitFrame = Time.frameCount;
                c.m_WaitFor = cur;
                if (cur is IEnumerator)
                {
                    c.m_Stack.Push((IEnumerator)cur);
                    continue;
                }
                if (cur is WaitForSeconds)
                {
                    c.m_Wait = WaitKind.Seconds;
                    c.m_WaitTime = Time.time + ((WaitForSeconds)cur).m_Seconds;
                }
                else if (cur is WaitForFixedUpdate) c.m_Wait = WaitKind.FixedUpdate;
                else if (cur is WaitForEndOfFrame) c.m_Wait = WaitKind.EndOfFrame;
                else if (cur is Coroutine) c.m_Wait = WaitKind.Coroutine;
                else if (cur is AsyncOperation) c.m_Wait = WaitKind.Async;
                else c.m_Wait = WaitKind.NextFrame;
                return;
            }
        }

        static void ResumeCoroutines(WaitKind phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                MonoBehaviour owner = c.m_Owner;
                if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
                {
                    c.m_Done = true;
                    continue;
                }
                bool resume;
                switch (c.m_Wait)
                {
                    case WaitKind.FixedUpdate:
                        resume = phase == WaitKind.FixedUpdate;
                        break;
                    case WaitKind.EndOfFrame:
                        resume = phase == WaitKind.EndOfFrame;
                        break;
                    case WaitKind.Seconds:
                        resume = phase == WaitKind.NextFrame && Time.frameCount > c.m_WaitFrame && Time.time >= c.m_WaitTime;
                        break;
                    case WaitKind.Coroutine:
                        resume = phase == WaitKind.NextFrame && ((Coroutine)c.m_WaitFor).m_Done;
                        break;
                    case WaitKind.Async:
                        resume = phase == WaitKind.NextFrame && Time.frameCount > c.m_WaitFrame && ((AsyncOperation)c.m_WaitFor).isDone;
                        break;
                    default:
                        resume = phase == WaitKind.NextFrame && Time.frameCount > c.m_WaitFrame;
                        break;
                }
                if (resume)
                {
                    Step(c);
                    FlushDestroy();
                }
            }
        }
        #endregion

        #region Instantiate
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Component CloneComponent(Component c)
        {
            Type type = c.GetType();
            if (c is Transform)
            {
                Transform t = (Transform)c.CloneObject();
                t.m_Parent = null;
                t.m_Children = new List<Transform>();
                return t;
            }
            Component copy;
            if (type.Assembly == typeof(Engine).Assembly)
            {
                copy = (Component)c.CloneObject();
            }
            else
            {
                copy = (Component)Activator.CreateInstance(type, true);
                for (Type t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(c), 0));
                }
                if (c is Behaviour) ((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
            }
            MonoBehaviour b = copy as MonoBehaviour;
            if (b != null)
            {
                b.m_Awoken = false;
                b.m_OnEnableCalled = false;
                b.m_Started = false;
                b.m_Messages = null;
            }
            return copy;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 7) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // An array or List whose elements are themselves arrays or Lists passes this check, so
            // a nested collection such as List<int[]> is copied on Instantiate, whereas Unity does
            // not serialize nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object v, int depth)
        {
            // A null string, array, List or [Serializable] object stays null in the copy, whereas
            // Unity's serializer hands the clone an empty string, an empty collection or a new
            // instance.
            if (v == null || v is string || v is Object) return v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (v is Array)
            {
                Array a = (Array)((Array)v).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), depth + 1), i);
                return a;
            }
            if (v is IList && t.IsGenericType)
            {
                IList l = (IList)Activator.CreateInstance(t);
                foreach (object o in (IList)v) l.Add(CopyValue(o, depth + 1));
                return l;
            }
            if (depth > 7) return v;
            // A nested object is cloned memberwise, so its private fields without SerializeField
            // keep the original's values and its [NonSerialized] reference fields still share the
            // original's objects; Unity gives a nested object's unserialized fields their fresh
            // initial values.
            object copy = s_MemberwiseClone.Invoke(v, null);
            if (!t.IsValueType || t.Namespace != "UnityEngine")
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive && !f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(copy, CopyValue(f.GetValue(copy), depth + 1));
            }
            return copy;
        }

        // Points the references of a copied component at the copies of the objects it referred to.
        internal static void RemapReferences(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.FieldType.IsPrimitive) continue;
                    object v = f.GetValue(c);
                    object r = Remap(v, map);
                    if (!ReferenceEquals(r, v)) f.SetValue(c, r);
                }
            }
        }

        /// <summary>
        /// Only a field that is itself an Object, or a one-dimensional array or generic List of
        /// Objects, is remapped; references held inside nested [Serializable] objects keep pointing
        /// at the originals, whereas Unity remaps those as well.
        /// </summary>
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if ((object)o != null)
            {
                Object copy;
                return map.TryGetValue(o, out copy) ? copy : v;
            }
            Array a = v as Array;
            if (a != null && a.Rank == 1 && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array n = null;
                for (int i = 0; i < a.Length; i++)
                {
                    object e = a.GetValue(i);
                    object r = Remap(e, map);
                    if (ReferenceEquals(r, e)) continue;
                    if (n == null) n = (Array)a.Clone();
                    n.SetValue(r, i);
                }
                return n ?? v;
            }
            IList l = v as IList;
            if (l != null && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
            {
                IList n = null;
                for (int i = 0; i < l.Count; i++)
                {
                    object r = Remap(l[i], map);
                    if (ReferenceEquals(r, l[i])) continue;
                    if (n == null)
                    {
                        n = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in l) n.Add(e);
                    }
                    n[i] = r;
                }
                return n ?? v;
            }
            return v;
        }
        #endregion
    }
}
