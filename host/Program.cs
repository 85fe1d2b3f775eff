// The start (dotnet run --project host): the game server stand-in on a loopback port, the scenes from
// "LoaderKS", and the frame loop paced to the clock until Application.Quit. The console is the device:
// it prints the screen when it changes (or on an empty line): the open native popups with their button
// labels, what can be tapped (sliders with [slider value], input fields with [text "..."], toggles with
// [on]/[off]), and the labels (GUI="..." for drawn ones). The typed lines (Device.Enter):
//   <popup button label>       presses the button of the open native popup (Try Again, Later, OK...)
//   <key name>                 presses the key for one frame (Escape, H)
//   <input field> = <text>     types the text into the input field
//   <slider> <value>           drags the slider to the value (fbSlider 1, soundVolumeSlider 40)
//   <name>                     taps the object: pointer down, a frame held, pointer up and click; the
//                              touch (and mouse button 0) begins, and ends on the next frame
// A line is taken half a second after the last one, even while the screen keeps changing (a countdown);
// at the end of the input the start ends when the screen has been still for three seconds.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        const int Settle = 15;

        public static int Main(string[] args)
        {
            // GAME_SERVER_URL: a server started apart, else the stand-in in-process, its accounts beside the device's data.
            string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(url))
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_DATA_DIR")))
                    Environment.SetEnvironmentVariable("GAME_SERVER_DATA_DIR", System.IO.Path.Combine(Application.persistentDataPath, "server"));
                try { url = GameServer.GameServerApp.StartAsync(5000).GetAwaiter().GetResult(); }
                catch (Exception) { url = GameServer.GameServerApp.StartAsync(0).GetAwaiter().GetResult(); }
            }
            url = url.TrimEnd('/') + "/";
            Console.WriteLine("Game server at " + url);
            Device.UseServer(url);

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Scenes.Register();
            SceneManager.LoadScene(Scenes.Loader);
            var clock = Stopwatch.StartNew();
            string shown = null, seen = null;
            int stable = 0, sinceLine = 0, sincePrint = 0;
            long frame = 0;
            while (!EngineLoop.QuitRequested && !(lines.IsCompleted && stable > 6 * Settle))
            {
                EngineLoop.Step();
                frame++;
                // The screen is printed once it has changed and then held still for half a second, or
                // once a second while it keeps changing; a typed line is taken half a second after the last.
                string screen = Device.Describe();
                stable = screen == seen ? stable + 1 : 0;
                seen = screen;
                if (screen != shown && (stable >= Settle || ++sincePrint >= 2 * Settle))
                {
                    Console.WriteLine(screen);
                    shown = screen;
                    sincePrint = 0;
                }
                if (++sinceLine >= Settle && lines.TryTake(out string line))
                {
                    if (Handle(line.Trim())) Console.WriteLine(screen);
                    stable = sinceLine = 0;
                }
                double wait = frame * EngineLoop.FrameDelta * 1000 - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
            GameServer.GameServerApp.StopAsync().GetAwaiter().GetResult();
            return 0;
        }

        // True when the screen should be printed now (an empty line).
        static bool Handle(string line)
        {
            if (line.Length == 0) return true;
            if (!Device.Enter(line))
                Console.WriteLine("Nothing to tap named '" + line + "'.");
            return false;
        }
    }
}
