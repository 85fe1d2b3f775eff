// Stand-in for the Unity engine's script lifecycle (UnityEngine, internal): keeps every GameObject,
// calls Awake/OnEnable/Start/Update/LateUpdate/OnGUI/OnDisable/OnDestroy on MonoBehaviours, destroys objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static bool compact;
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        internal static int deferDepth;

        /// <summary>
        /// Only these eight messages are looked up, so FixedUpdate, OnApplicationQuit and the other
        /// Unity messages never run in this stub, unlike Unity, which calls them.
        /// </summary>
        sealed class Hooks { public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy; }
        static readonly Dictionary<Type, Hooks> hooks = new Dictionary<Type, Hooks>();

        static Hooks HooksOf(Type type)
        {
            if (hooks.TryGetValue(type, out Hooks h)) return h;
            h = new Hooks();
            foreach (FieldInfo f in typeof(Hooks).GetFields())
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) { f.SetValue(h, m); break; }
                }
            }
            return hooks[type] = h;
        }

        static object Call(MonoBehaviour mb, MethodInfo m)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return null;
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static List<GameObject> AllObjects()
        {
            if (compact) { objects.RemoveAll(g => g.destroyed); compact = false; }
            return new List<GameObject>(objects);
        }

        internal static List<Object> FindAll(Type type, bool includeInactive, bool includeAssets = false)
        {
            var result = new List<Object>();
            foreach (GameObject go in AllObjects())
            {
                if (go.destroyed || (!includeAssets && !go.IsLive) || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) result.Add(c);
            }
            return result;
        }

        static List<MonoBehaviour> Subtree(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            void Walk(Transform t)
            {
                foreach (Component c in t.gameObject.components.ToArray()) if (c is MonoBehaviour mb) list.Add(mb);
                foreach (Transform ch in t.children.ToArray()) Walk(ch);
            }
            Walk(go.transform);
            return list;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) Apply(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.awoken) Apply(mb);
        }

        // Brings every MonoBehaviour below go in line with its active state (Awake, OnEnable, OnDisable).
        internal static void Refresh(GameObject go)
        {
            foreach (MonoBehaviour mb in Subtree(go)) Apply(mb);
        }

        static void Apply(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            GameObject go = mb.gameObject;
            bool live = go.IsLive && go.activeInHierarchy;
            if (live && !mb.awoken)
            {
                if (deferDepth > 0)
                {
                    if (!deferred.Contains(mb)) deferred.Add(mb);
                    return;
                }
                mb.awoken = true;
                Call(mb, HooksOf(mb.GetType()).Awake);
                if (mb.destroyed) return;
                live = go.IsLive && go.activeInHierarchy;
            }
            bool should = live && mb.awoken && mb.enabled;
            if (should && !mb.onEnabled)
            {
                mb.onEnabled = true;
                Call(mb, HooksOf(mb.GetType()).OnEnable);
            }
            else if (!should && mb.onEnabled)
            {
                mb.onEnabled = false;
                Call(mb, HooksOf(mb.GetType()).OnDisable);
            }
            if (!live) Coroutines.StopAll(mb);
        }

        // Runs the Awake/OnEnable calls held back while a scene was being built, by [DefaultExecutionOrder].
        internal static void FlushDeferred()
        {
            if (deferDepth > 0) return;
            var list = new List<MonoBehaviour>(deferred);
            deferred.Clear();
            int Order(MonoBehaviour mb) => mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            list.Sort((a, b) => Order(a) != Order(b) ? Order(a).CompareTo(Order(b)) : a.instanceId.CompareTo(b.instanceId));
            foreach (MonoBehaviour mb in list) Apply(mb);
        }

        static List<MonoBehaviour> Running()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in AllObjects())
                if (!go.destroyed && go.IsLive && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour mb && mb.onEnabled) list.Add(mb);
            return list;
        }

        /// <summary>
        /// Start, Update, LateUpdate and OnGUI run in object creation order and then component
        /// order, ignoring [DefaultExecutionOrder], which Unity applies to these calls as well and
        /// not only to Awake and OnEnable.
        /// </summary>
        internal static void RunStart()
        {
            foreach (MonoBehaviour mb in Running())
            {
                if (mb.started || !mb.onEnabled || mb.destroyed) continue;
                mb.started = true;
                if (Call(mb, HooksOf(mb.GetType()).Start) is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        internal static void RunUpdate(bool late)
        {
            foreach (MonoBehaviour mb in Running())
                if (mb.started && mb.onEnabled && !mb.destroyed)
                    Call(mb, late ? HooksOf(mb.GetType()).LateUpdate : HooksOf(mb.GetType()).Update);
        }

        internal static void RunGUI()
        {
            foreach (MonoBehaviour mb in Running())
                if (mb.started && mb.onEnabled && !mb.destroyed)
                    Call(mb, HooksOf(mb.GetType()).OnGUI);
        }

        internal static void QueueDestroy(Object obj, float time) => destroyQueue.Add((obj, time));

        internal static void ProcessDestroyQueue()
        {
            while (true)
            {
                int i = destroyQueue.FindIndex(d => d.time <= Time.time);
                if (i < 0) return;
                Object obj = destroyQueue[i].obj;
                destroyQueue.RemoveAt(i);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<MonoBehaviour> mbs = Subtree(go);
                foreach (MonoBehaviour mb in mbs)
                    if (mb.onEnabled) { mb.onEnabled = false; Call(mb, HooksOf(mb.GetType()).OnDisable); }
                foreach (MonoBehaviour mb in mbs)
                {
                    Coroutines.StopAll(mb);
                    if (mb.awoken && !mb.destroyed) Call(mb, HooksOf(mb.GetType()).OnDestroy);
                }
                go.transform.parentTr?.children.Remove(go.transform);
                go.transform.parentTr = null;
                MarkDestroyed(go.transform);
                compact = true;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled) { mb.onEnabled = false; Call(mb, HooksOf(mb.GetType()).OnDisable); }
                    Coroutines.StopAll(mb);
                    if (mb.awoken) Call(mb, HooksOf(mb.GetType()).OnDestroy);
                }
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(Transform t)
        {
            t.gameObject.destroyed = true;
            foreach (Component c in t.gameObject.components) c.destroyed = true;
            foreach (Transform ch in t.children) MarkDestroyed(ch);
        }

        internal static void Reset()
        {
            destroyQueue.Clear();
            deferred.Clear();
            deferDepth = 0;
            foreach (GameObject go in AllObjects())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            compact = false;
        }
    }
}
