// Stand-in for the Unity engine's serialization-based copying (UnityEngine, internal): Instantiate's deep
// clone of a hierarchy with references inside it remapped, and the serialized-field rules it follows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        // Unity's rule for script fields: public or [SerializeField], not [NonSerialized], not readonly.
        // For components, the engine stand-in's own types keep their state in fields: all are copied but [NonSerialized].
        internal static List<FieldInfo> SerializedFields(Type type, bool engineState)
        {
            if (fieldCache.TryGetValue(type, out var cached) && engineState) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = engineState && t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) list.Add(f);
                }
            }
            if (engineState) fieldCache[type] = list;
            return list;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneObject(srcGo, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c)
                    foreach (FieldInfo f in SerializedFields(c.GetType(), true))
                    {
                        if (TryCloneValue(f.GetValue(c), f.FieldType, map, 0, out object v)) f.SetValue(pair.Value, v);
                    }
            clone.name = srcGo.name + "(Clone)";
            clone.isAsset = false;
            clone.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            Lifecycle.Refresh(clone);
            return (Object)map[original];
        }

        static GameObject CloneObject(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, active = src.activeSelf };
            if (src.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneObject(child.gameObject, map);
                cc.isAsset = false;
                cc.transform.parentTr = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        // Copies a serialized value; false means "leave the constructor's value".
        internal static bool TryCloneValue(object value, Type type, Dictionary<object, object> map, int depth, out object result)
        {
            result = value;
            // UnityEvent fields get a fresh, empty instance in this stub, unlike Unity, whose
            // Instantiate copies the event's persistent listeners into the clone.
            if (type.Namespace == "UnityEngine.Events" && !type.IsAbstract)
            {
                result = Activator.CreateInstance(type);
                return true;
            }
            if (value == null || value is string || type.IsPrimitive || type.IsEnum) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped)) result = mapped;
                return true;
            }
            if (depth > 8) return false;
            if (value is Array array)
            {
                Type et = type.GetElementType() ?? typeof(object);
                Array copy = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCloneValue(array.GetValue(i), et, map, depth + 1, out object v)) copy.SetValue(v, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(TryCloneValue(item, et, map, depth + 1, out object v) ? v : null);
                result = copy;
                return true;
            }
            // Structs that are not primitive are kept as they are, so Object references inside
            // them still point into the original hierarchy, whereas Unity also remaps references
            // held in serialized structs.
            if (type.IsValueType) return true;
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && value.GetType() == type)
            {
                object copy = Activator.CreateInstance(type, true);
                foreach (FieldInfo f in SerializedFields(type, false))
                    if (TryCloneValue(f.GetValue(value), f.FieldType, map, depth + 1, out object v)) f.SetValue(copy, v);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
