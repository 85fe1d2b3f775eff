// Stand-in for the Unity engine's device-facing statics (UnityEngine): Application, Screen, SystemInfo,
// Input, Random and their enums. The stand-in device is an Android phone in portrait.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum KeyCode { None = 0, Escape = 27, D = 100, H = 104 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        /// <summary>
        /// Always "1.0" in this stub, whereas Unity returns the version set in the project's player
        /// settings.
        /// </summary>
        public static string version => "1.0";
        public static string unityVersion => "2018.4.0f1";
        public static string identifier => "com.standin.solitaire";
        /// <summary>
        /// Always Android here, whereas Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppContext.BaseDirectory, "persistent");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Raised for each message the logger writes (Debug.Log*, and the exceptions scripts throw).
        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in logMessageReceived: " + e); }
        }

        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// Only logs the URL in this stub, whereas Unity opens it in the device's browser or the
        /// matching app.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait phone sizes that the host may set, whereas Unity's Screen.width and
        /// height are read-only and report the real display.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string operatingSystem => "Android OS 9 / API-28";
        public static string deviceModel => "StandIn Phone";
        public static string deviceUniqueIdentifier =>
            ((uint)Environment.MachineName.GetHashCode()).ToString("x8") + "standin";
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }

        // Stand-in only: the key counts as pressed (down) during the next frame step.
        public static void PressKey(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        /// <summary>
        /// Counts only keys pressed during the current step, whereas Unity's anyKey is true while
        /// any key or mouse button is held.
        /// </summary>
        public static bool anyKey => pressed.Count > 0;
        // Stand-in only: the button goes down (GetMouseButtonDown during the next frame step) and is held
        // until ReleaseMouseButton (GetMouseButtonUp during the step after that call). Button 0 is also the
        // first finger's touch at mousePosition (Began, Stationary, Ended), as a device reports it.
        public static void PressMouseButton(int button) { held.Add(button); down.Add(button); }
        public static void ReleaseMouseButton(int button) { held.Remove(button); up.Add(button); }

        public static bool GetMouseButton(int button) => held.Contains(button);
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButtonUp(int button) => up.Contains(button);
        public static int touchCount => held.Contains(0) || up.Contains(0) ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new ArgumentException("Index out of bounds.");
            TouchPhase phase = down.Contains(0) ? TouchPhase.Began : up.Contains(0) ? TouchPhase.Ended : TouchPhase.Stationary;
            return new Touch { fingerId = 0, position = mousePosition, phase = phase };
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            down.Clear();
            up.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>
        /// NextDouble never returns 1, so 1 is never returned here, whereas Unity's Random.value
        /// range includes 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        /// <summary>
        /// The maximum is never returned here, whereas Unity's float Range includes the maximum.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
    }
}
