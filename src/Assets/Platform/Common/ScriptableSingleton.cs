/*
 * Loads a single ScriptableObject asset of type T from Resources on first access and keeps it in a
 * static field. The load path is the folder from a FilePathAttribute on T, followed by T's type
 * name.
 */
using System.Reflection;
using UnityEngine;

namespace Assets.Platform.Common
{
    public abstract class ScriptableSingleton<T> : ScriptableObject where T : ScriptableSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    var path = GetFilePath();
                    _instance = Resources.Load<T>(path);
                }
                // OnCreate runs on every read of Instance, not just the first load, so overrides
                // must cope with being called repeatedly.
                _instance.OnCreate();
                
                return _instance;
            }
        }

        protected virtual void OnCreate()
        {
        }

        private static string GetFilePath()
        {
            var attributes = typeof(T).GetCustomAttributes(true);
            foreach (var attribute in attributes)
            {
                if (attribute is FilePathAttribute == false)
                {
                    continue;
                }
                var value = (attribute as FilePathAttribute).FilePath;
                // Example: a FilePath of "Configs/" on a type named GameSettings gives the path
                // "Configs/GameSettings".
                return $"{value}{typeof(T).Name}";
            }
            return null;
        }
    }
}
