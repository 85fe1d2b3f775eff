// Stand-in for what Unity's scene and prefab files would wire (stand-in-only API, namespace UnityEngine):
// fills null object-reference fields of scripts with blank placeholders and makes placeholder prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Placeholders
    {
        const int MaxDepth = 4;

        public static void Fill(GameObject root) => Deferred(() => Fill(root, 0));

        public static GameObject Prefab(Type componentType)
        {
            var go = NewPrefab(componentType.Name);
            Deferred(() =>
            {
                go.AddComponent(componentType);
                Fill(go, 0);
            });
            return go;
        }

        public static GameObject Prefab<T>() where T : Component => Prefab(typeof(T));

        // An empty prefab root: not in any scene, so its scripts get no lifecycle calls until instantiated.
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name, true);
            go.AddComponent(typeof(RectTransform));
            return go;
        }

        static void Deferred(Action action)
        {
            Lifecycle.deferDepth++;
            try { action(); }
            finally { Lifecycle.deferDepth--; }
            Lifecycle.FlushDeferred();
        }

        static void Fill(GameObject go, int depth)
        {
            Transform[] children = go.transform.children.ToArray();
            foreach (Component c in go.components.ToArray())
                if (!(c is Transform)) FillComponent(c, depth);
            foreach (Transform child in children) Fill(child.gameObject, depth);
        }

        static void FillComponent(Component c, int depth)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(c.GetType(), false))
            {
                Type t = f.FieldType;
                // Engine widgets' own fields get wiring (e.g. a ScrollRect's content), not art.
                bool engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
                if (f.GetValue(c) != null || (engine && t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))) continue;
                if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
                else if (depth < MaxDepth && typeof(Object).IsAssignableFrom(t))
                {
                    // In a Unity scene, an object-reference field left unassigned stays null. Here
                    // a null field of that kind gets a new blank child GameObject, component or
                    // asset, and a new component's own fields are filled in turn, up to MaxDepth
                    // levels deep.
                    Object value = Blank(t, f.Name, c.transform, depth);
                    if (value != null) f.SetValue(c, value);
                }
            }
        }

        static Object Blank(Type type, string name, Transform parent, int depth)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type);
                if (concrete == null) return null;
                var child = new GameObject(name);
                if (parent is RectTransform) child.AddComponent(typeof(RectTransform));
                child.transform.SetParent(parent, false);
                if (concrete == typeof(GameObject)) return child;
                Component comp = child.AddComponent(concrete);
                FillComponent(comp, depth + 1);
                return comp;
            }
            Type asset = Concrete(type);
            if (asset == null || asset == typeof(Object)) return null;
            var obj = (Object)Activator.CreateInstance(asset, true);
            obj.name = name;
            return obj;
        }

        // The type itself, or for an abstract engine type (e.g. a UI Graphic) its first concrete engine subclass.
        static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            if (type.Assembly != typeof(Object).Assembly) return null;
            return type.Assembly.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name, StringComparer.Ordinal).FirstOrDefault();
        }
    }
}
