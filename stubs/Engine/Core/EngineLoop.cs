// Stand-in for the Unity engine's player loop (stand-in-only API, namespace UnityEngine): the host and
// tests step frames; each step advances Time and runs the scripts, coroutines and frame subscribers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FrameDelta = 1f / 30f;
        public static bool QuitRequested { get; internal set; }
        public static event Action OnFrame;
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        // Exceptions thrown by script callbacks and coroutines (logged as Unity does, and kept here for tests).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);

        // Queues work from other threads (e.g. finished HTTP requests) for the next frame.
        internal static void Post(Action action)
        {
            mainThread.Enqueue(action);
            posted.Set();
        }

        public static void Step()
        {
            Time.Advance(FrameDelta);
            Lifecycle.ProcessDestroyQueue();
            SceneManagement.SceneManager.RunPendingLoads();
            if (mainThread.IsEmpty && Http.InFlight > 0) posted.WaitOne(TimeSpan.FromSeconds(FrameDelta));
            while (mainThread.TryDequeue(out Action a)) Guard(a);
            Lifecycle.RunStart();
            Lifecycle.RunUpdate(false);
            Coroutines.RunFrame(false);
            if (OnFrame != null)
                foreach (Action subscriber in OnFrame.GetInvocationList()) Guard(subscriber);
            Lifecycle.RunUpdate(true);
            GUI.Labels.Clear();
            Lifecycle.RunGUI();
            Coroutines.RunFrame(true);
            Lifecycle.ProcessDestroyQueue();
            Input.EndFrame();
        }

        // As in Unity, an exception in one callback is logged and the frame goes on.
        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
            }
            return done();
        }

        public static void Reset()
        {
            Lifecycle.Reset();
            Coroutines.Reset();
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            while (mainThread.TryDequeue(out _)) { }
            Exceptions.Clear();
            QuitRequested = false;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// Always equal to time in this stub, unlike Unity, where fixedTime advances in
        /// fixed-timestep steps of its own.
        /// </summary>
        public static float fixedTime => time;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        static float levelLoadTime;

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
            // This sum of unscaled frame deltas stands for real time in this stub, whereas Unity's
            // realtimeSinceStartup follows the wall clock.
            realtimeSinceStartup += delta;
        }

        internal static void LevelLoaded() => levelLoadTime = time;

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
