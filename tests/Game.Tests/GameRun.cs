// A run of the game as the start makes it, for tests: the server stand-in on a free port, a fresh data
// dir (PlayerPrefs, Facebook session, the server's accounts in "server"), the scenes from "LoaderKS",
// frames, finding and tapping objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
        public string ServerUrl { get; private set; }
        public string DataDir { get; }

        // Starts the server stand-in with fresh state and the first run of the game.
        public GameRun()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("GAME_SERVER_DATA_DIR", Path.Combine(DataDir, "server"));
            RestartServer();
            Start();
        }

        // The server stand-in started (again) on the port (0: a free one) with the accounts in its data folder.
        public void RestartServer(int port = 0)
        {
            ServerUrl = GameServerApp.StartAsync(port).GetAwaiter().GetResult();
            Device.UseServer(ServerUrl);
        }

        // A new run of the app on the same device (same data dir, same server): as after a restart.
        public void Start()
        {
            EngineLoop.Reset();
            Facebook.Unity.FB.ResetStandIn();
            Pushwoosh.ResetStandIn();
            ResetSingletons();
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Loader);
            EngineLoop.Step();
        }

        public void Run(int frames) => EngineLoop.Run(frames);

        // Runs frames until done() holds; false if it did not within maxFrames (30 per game second).
        public bool RunUntil(Func<bool> done, int maxFrames = 3000) => EngineLoop.RunUntil(done, maxFrames);

        // A tappable object of this name (as Screen lists it), else the first active object of this name, or null.
        public GameObject Find(string name) => Device.Find(name);

        public T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        public bool IsShown(string name) => Device.Find(name) != null;

        // Waits (up to maxFrames) for a tappable object of this name (as Screen lists it), then taps it.
        public void Tap(string name, int maxFrames = 600)
        {
            Assert.True(RunUntil(() => Device.Tappable(name) != null, maxFrames), "nothing to tap named " + name + "\n" + Device.Describe());
            Assert.True(Device.Tap(name));
            EngineLoop.Step();
        }

        // Types a line as on the console (a native popup's button label, "<slider> <value>", "<field> = <text>"...).
        public void Enter(string line)
        {
            Assert.True(Device.Enter(line), "nothing took the line " + line + "\n" + Device.Describe());
            EngineLoop.Step();
        }

        // The non-empty texts shown in the object and its active children (none if it is not shown).
        public List<string> Texts(string name) => Find(name) is GameObject go ? Device.Texts(go) : new List<string>();

        // The text of the object's first non-empty Text/TextMeshProUGUI (itself or its children), or null.
        public string Text(string name) => Find(name) is GameObject go ? Device.Texts(go).FirstOrDefault() : null;

        // What the console would print: the tappable objects with their texts, and the labels.
        public string Screen => Device.Describe();

        // A service or model from the game's container (the loader scene's, which the main scene's extends).
        public T Resolve<T>() => Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<T>();

        public IReadOnlyList<Exception> Exceptions => EngineLoop.Exceptions;

        public void Dispose()
        {
            EngineLoop.Reset();
            GameServerApp.StopAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
            Environment.SetEnvironmentVariable("GAME_SERVER_DATA_DIR", null);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        // The game's Singleton<T> keeps "quitting" once any instance is destroyed: a new process starts clean.
        static void ResetSingletons()
        {
            Type open = typeof(Assets.Platform.WebApi.Core.Singleton<>);
            foreach (Type t in open.Assembly.GetTypes())
            {
                Type b = t.BaseType;
                if (t.IsAbstract || b == null || !b.IsGenericType || b.GetGenericTypeDefinition() != open) continue;
                b.GetField("applicationIsQuitting", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
                b.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }
    }
}
