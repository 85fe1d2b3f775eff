// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): scenes are made by
// builders the host registers in EngineLoop.SceneBuilders; loads run at the next frame step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int id;
        internal Scene(int handle) { id = handle; }

        public string name => SceneManager.NameOf(id);
        public bool IsValid() => SceneManager.NameOf(id) != null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Lifecycle.AllObjects())
                if (!go.destroyed && !go.isAsset && go.transform.parent == null && go.sceneHandle == id) roots.Add(go);
            return roots.ToArray();
        }

        public bool Equals(Scene other) => id == other.id;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => id;
        public static bool operator ==(Scene a, Scene b) => a.id == b.id;
        public static bool operator !=(Scene a, Scene b) => a.id != b.id;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly List<(int handle, string name)> loaded = new List<(int, string)>();
        static readonly List<Action> pending = new List<Action>();
        static int nextHandle = 1, active, building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // The scene new GameObjects join: the one being built, else the active one.
        internal static int ActiveHandle
        {
            get
            {
                if (building != 0) return building;
                if (active == 0) { active = nextHandle++; loaded.Add((active, "")); }
                return active;
            }
        }

        internal static string NameOf(int handle)
        {
            if (handle == DontDestroyHandle) return "DontDestroyOnLoad";
            foreach (var s in loaded) if (s.handle == handle) return s.name;
            return null;
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);
        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static void LoadScene(string sceneName) => pending.Add(() => Load(sceneName, LoadSceneMode.Single, null));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add(() => Load(sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                int i = loaded.FindIndex(s => s.name == sceneName);
                // The last loaded scene can be unloaded here, leaving none loaded, whereas Unity
                // refuses to unload it and logs a warning.
                if (i >= 0) Unload(loaded[i].handle);
                else Debug.LogError("Scene to unload is invalid: " + sceneName);
                op.Complete();
            });
            return op;
        }

        internal static void RunPendingLoads()
        {
            var now = new List<Action>(pending);
            pending.Clear();
            foreach (Action a in now) a();
        }

        /// <summary>
        /// No event is raised on unload in this stub, whereas Unity raises
        /// SceneManager.sceneUnloaded for each scene it unloads.
        /// </summary>
        static void Unload(int handle)
        {
            foreach (GameObject root in new Scene(handle).GetRootGameObjects()) Lifecycle.DestroyNow(root);
            loaded.RemoveAll(s => s.handle == handle);
            if (active == handle) active = loaded.Count > 0 ? loaded[0].handle : 0;
        }

        static void Load(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (!EngineLoop.SceneBuilders.TryGetValue(sceneName, out Action builder))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                op?.Complete();
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) Unload(s.handle);
            int handle = nextHandle++;
            loaded.Add((handle, sceneName));
            if (mode == LoadSceneMode.Single || active == 0) active = handle;
            int previous = building;
            building = handle;
            Lifecycle.deferDepth++;
            try { builder(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                Lifecycle.deferDepth--;
                building = previous;
            }
            Lifecycle.FlushDeferred();
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            sceneLoaded?.Invoke(new Scene(handle), mode);
            op?.Complete();
        }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            active = building = 0;
        }
    }
}
