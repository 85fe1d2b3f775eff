// Stand-in for the Unity engine's GameObject (UnityEngine): components, activation with
// OnEnable/OnDisable propagation, scene membership, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] internal bool isAsset;
        internal bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            sceneHandle = asset ? 0 : SceneManagement.SceneManager.ActiveHandle;
            var tr = new Transform();
            tr.gameObject = this;
            components.Add(tr);
            Lifecycle.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// The tag setter accepts any string here, while Unity rejects a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.sceneHandle);

        // In the scene and not a prefab asset: its components get their lifecycle calls.
        internal bool IsLive => !destroyed && !transform.root.gameObject.isAsset;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Lifecycle.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform rt0) return rt0;
                var rt = new RectTransform();
                rt.gameObject = this;
                rt.TakeOver(transform);
                components[0] = rt;
                return rt;
            }
            // Only the first type named by each RequireComponent is added here; Unity also adds
            // the second and third types that a RequireComponent can list.
            foreach (var req in (RequireComponent[])type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Lifecycle.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() => Collect<T>(false, true, false).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) { var l = Collect<T>(false, true, true); if (l.Count == 0) l = Collect<T>(true, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive, false).ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            return default;
        }

        internal List<T> Collect<T>(bool children, bool includeInactive, bool firstOnly)
        {
            var result = new List<T>();
            CollectInto(result, children, includeInactive, firstOnly);
            return result;
        }

        void CollectInto<T>(List<T> result, bool children, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed) { result.Add(t); if (firstOnly) return; }
            }
            if (!children) return;
            foreach (Transform ch in transform.children)
            {
                ch.gameObject.CollectInto(result, true, includeInactive, firstOnly);
                if (firstOnly && result.Count > 0) return;
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Lifecycle.AllObjects())
                {
                    if (root.transform.parent != null || root.name != first || !root.activeInHierarchy || !root.IsLive) continue;
                    Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Lifecycle.AllObjects())
                if (go.name == name && go.activeInHierarchy && go.IsLive) return go;
            return null;
        }
    }
}
