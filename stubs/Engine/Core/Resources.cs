// Stand-in for the Unity engine's Resources (UnityEngine): assets the host registers, text/data files
// under <AppContext.BaseDirectory>/Resources, otherwise placeholder prefabs and blank assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        // Stand-in only: the host supplies a prefab or asset for a path. A GameObject becomes a prefab
        // (out of every scene; its scripts get no lifecycle calls until instantiated).
        public static void Register(string path, Object asset)
        {
            registered[path] = asset;
            if (asset is GameObject go && go.transform.parent == null && !go.isAsset)
            {
                go.isAsset = true;
                go.sceneHandle = 0;
                Lifecycle.Refresh(go);
            }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object asset))
                return type.IsInstanceOfType(asset) ? asset : typeof(Component).IsAssignableFrom(type) ? (asset as GameObject)?.GetComponent(type) : null;
            if (loaded.TryGetValue((path, type), out asset) && asset != null) return asset;
            // A path with no registered asset and no file gives a placeholder prefab, a blank
            // asset or null here, whereas Unity returns null for any path it cannot find.
            return loaded[(path, type)] = Create(path, type);
        }

        static Object Create(string path, Type type)
        {
            string name = Path.GetFileName(path);
            string file = FindFile(path);
            if (file != null)
            {
                byte[] data = File.ReadAllBytes(file);
                if (type == typeof(Object) || type == typeof(TextAsset)) return new TextAsset(data) { name = name };
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    var so = (Object)Activator.CreateInstance(type, true);
                    JsonUtility.FromJsonOverwrite(new TextAsset(data).text, so);
                    so.name = name;
                    return so;
                }
            }
            if (type == typeof(GameObject)) return Placeholders.NewPrefab(name);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return Placeholders.Prefab(type).GetComponent(type);
            if (type == typeof(Object) || type == typeof(TextAsset) || type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(full)) return full;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Lifecycle.FindAll(typeof(T), true, true).Cast<T>().ToArray();

        internal static void Reset()
        {
            registered.Clear();
            loaded.Clear();
        }
    }
}
