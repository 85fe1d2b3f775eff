// Stand-in for the Unity engine's Object (UnityEngine): identity, the destroyed-is-null equality,
// Instantiate/Destroy/FindObjectOfType(s)/DontDestroyOnLoad over the stand-in object model.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        /// <summary>
        /// The id is internal and backs GetHashCode, but this stub has no public GetInstanceID,
        /// which Unity's Object provides.
        /// </summary>
        [NonSerialized] internal int instanceId = ++nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public string name
        {
            get { return this is Component c && c.gameObject is GameObject go ? go.name : objectName; }
            set { if (this is Component c && c.gameObject is GameObject go) go.name = value; else objectName = value; }
        }

        internal Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        /// <summary>
        /// Unity also has Instantiate(original, position, rotation) with no parent and non-generic
        /// Instantiate(Object) overloads; this stub has neither.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, position, rotation);

        /// <summary>
        /// Only the immediate form exists here: Unity's Destroy(obj, t), which waits t seconds, and
        /// DestroyImmediate are absent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Lifecycle.QueueDestroy(obj, Time.time);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Lifecycle.FindAll(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Lifecycle.FindAll(type: typeof(T), includeInactive: false).ConvertAll(o => (T)o).ToArray();
        public static Object[] FindObjectsOfType(Type type) => Lifecycle.FindAll(type, false).ToArray();
    }
}
