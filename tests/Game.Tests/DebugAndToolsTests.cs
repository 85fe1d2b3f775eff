// The debug tools (launch type, the debugger's panel, the screen dump, bug reports) and the small tools (remote
// images, the recorder, zip, text formats).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Platform;
using Assets.Platform.Common;
using Assets.Platform.DebugMode;
using Assets.Platform.ImageCacher;
using Assets.Platform.UserActionRecorder.Scripts;
using Assets.Platform.WebApi.Core;
using Controller;
using Facebook.Unity;
using GameServer;
using Model;
using UnityEngine;
using View;
using Xunit;

namespace Game.Tests
{
    public class DebugAndToolsTests : IDisposable
    {
        const string DebugLink = "https://fb.me/solitaire?al_applink_data=x&debugmode=true";

        public void Dispose()
        {
            FB.AppLink = null;
            MNPopup.Open.Clear();
            WebApiConfig.Instance.SwitchToProd();
            SROptions.Current.CheatMode = false;
            SROptions.Current.FastBot = false;
            SROptions.Current.ClosedCardsGapPortrait = SROptions.Current.ClosedCardsGapLandscape = 50f;
        }

        // The native dialog with this title, answered as the player taps its button.
        static void Answer(GameRun run, string title, string button)
        {
            Assert.True(run.RunUntil(() => MNPopup.Open.Any(p => p.Title == title), 300), "no dialog " + title);
            run.Enter(button);
            run.Run(2);
        }

        // A first run opened from the debug link, the launch type chosen: DEV, then debug mode Enable (or Disable).
        static GameRun DebugLinkRun(string debugMode = "Enable")
        {
            FB.AppLink = DebugLink;
            var run = new GameRun();
            Answer(run, "Choose environment", "DEV");
            Answer(run, "Debug mode", debugMode);
            return run;
        }

        static GameRun ToLobby(GameRun run)
        {
            run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainKS"), run.Screen);
            run.Run(60);
            return run;
        }

        // A debug link -> launch type dialogs -> Dev server, logging, SRDebug, the overlay and the debug buttons.
        [Fact]
        public void ADebugLinkAsksForTheLaunchTypeAndTurnsTheDebugToolsOn()
        {
            WebApiConfig prod = WebApiConfig.Instance;
            using var run = DebugLinkRun();

            Assert.Equal((int)ELaunchType.DevDebug, PlayerPrefs.GetInt("ForcedLaunchType"));
            Assert.NotSame(prod, WebApiConfig.Instance);
            Assert.True(Debug.unityLogger.logEnabled);
            Assert.True(run.IsShown("SRDebuggerTrigger"));              // the debugger started
            Assert.Matches("GUI=\"\\S+ fps\"", run.Screen);             // the console lists the drawn labels
            Assert.Contains(GUI.Labels, l => l.StartsWith("Build ") && l.Contains("[DevDebug] " + run.ServerUrl));

            ToLobby(run);
            Assert.True(run.RunUntil(() => run.IsShown("ResetButton") && run.IsShown("ShowViewButton"), 900), run.Screen);
            bool shown = false;
            run.Find("ShowViewButton").GetComponent<ShowViewButton>().View.OnShow += () => shown = true;
            run.Tap("ShowViewButton");
            Assert.True(shown);
            run.Tap("ResetButton");
            Assert.Equal(0, PlayerPrefs.GetInt("ForcedLaunchType"));
        }

        [Fact]
        public void WithoutADebugLinkNothingAsksAndTheDebugPartsStayHidden()
        {
            using var run = ToLobby(new GameRun());

            Assert.Empty(MNPopup.Open);
            Assert.False(run.Find<PlatformMain>().IsDebugMode);
            Assert.False(run.IsShown("ResetButton") || run.IsShown("ShowViewButton") || run.IsShown("SRDebuggerTrigger"));
            Assert.Empty(GUI.Labels);
        }

        [Fact]
        public void TheChosenLaunchTypeHoldsOnLaterRunsAndOnlyTheDebugChoiceTurnsTheToolsOn()
        {
            using var run = DebugLinkRun("Disable");
            Assert.Equal((int)ELaunchType.Dev, PlayerPrefs.GetInt("ForcedLaunchType"));
            Assert.False(Debug.unityLogger.logEnabled);
            Assert.False(run.Find<PlatformMain>().IsDebugMode || run.IsShown("SRDebuggerTrigger"));
            Assert.Contains(GUI.Labels, l => l.Contains("[Dev]")); // any launch type but Prod shows the overlay

            // The next run with the same link does not ask again: the stored type is forced at start.
            run.Start();
            run.Run(30);
            Assert.Empty(MNPopup.Open);
            DebugManager manager = run.Find<PlatformMain>().DebugManager;
            Assert.True(manager.IsLaunchTypeForced);
            Assert.Equal(ELaunchType.Dev, manager.CurrentLaunchType);
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton")));
        }

        // The debugger's panel in a match: CheatMode lets a king start a foundation (any rank of its suit follows, no other
        // suit), the portrait gap option re-lays the desk's columns (the landscape one not: the device is held upright),
        // FastBot lets the bot play out at once.
        [Fact]
        public void ThePanelsOptionsLetAKingStartAFoundationMoveTheDesksCardsAndPlayTheBotWithoutWaiting()
        {
            using var run = DebugLinkRun();
            var model = MatchTests.Play(MatchTests.InLobby(run: run), MatchTests.Deal());
            run.Tap("SRDebuggerTrigger");
            Func<int> home = () => MatchTests.Pile(model.MyUser, TableauType.Foundation).Sum(t => t.cards.Count);

            MatchTests.TapCard(run, "Hearts,King");
            Assert.Equal(0, home());
            run.Tap("CheatMode");
            MatchTests.TapCard(run, "Hearts,King");
            Assert.Equal(1, home());
            var hearts = MatchTests.Pile(model.MyUser, TableauType.Foundation).Single(t => t.cards.Any()).tableauId;
            var desk = MatchTests.Pile(model.MyUser, TableauType.Desk).Select(t => t.tableauId).ToList();
            Assert.Equal(CardsActionResultType.MoveSuccess, MatchTests.Move(run, model.MyUser, desk[3], 1, hearts));   // the 6♥ on it
            Assert.Equal(CardsActionResultType.MoveFailed, MatchTests.Move(run, model.MyUser, desk[0], 1, hearts));    // the A♠ not

            var column = UnityEngine.Object.FindObjectsOfType<DeskTableauView>().OrderBy(c => c.GetComponentsInChildren<CardView>().Length).Last();
            Func<float> secondCardY = () => column.GetComponentsInChildren<CardView>()[1].transform.localPosition.y; // below a closed card
            Assert.Equal(-50f, secondCardY());
            run.Enter("ClosedCardsGapPortrait 30");
            run.Run(30);
            Assert.Equal(-30f, secondCardY());
            run.Enter("ClosedCardsGapLandscape 10");
            run.Run(30);
            Assert.Equal(-30f, secondCardY());

            string bot = model.MyUser.OpponentId, timerStarter = null;
            model.UserStartFinishTimerObserver.Subscribe(id => timerStarter = id);
            run.Tap("FastBot"); // the bot's whole game (minutes at 3 to 6 s a move) within seconds
            Assert.True(run.RunUntil(() => model.WinnerObserver.Value == bot || timerStarter == bot, 12 * 30));
        }

        // H dumps the screen's object tree.
        [Fact]
        public void PressingHWritesTheScreensObjectTree()
        {
            using var run = new GameRun();
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton")));

            Input.PressKey(KeyCode.H);
            run.Run(1);

            string xml = File.ReadAllText(Path.Combine(run.DataDir, "QA", "Hierarchy.xml"));
            Assert.Contains("<Scene name=\"LoaderKS\"", xml);
            Assert.Matches("<GuestButton [^>]*clickable=\"true\"", xml);
            Assert.Contains("text=\"Play as guest\"", xml);
        }

        // The panel's bug report sheet sends what the player typed, in DebugReportWriter's format: fields of
        // "<byte length>-<name>|<bytes>" one after the other; the server keeps it in its reports.log too.
        [Fact]
        public void TheBugReportSheetSendsTheTypedReportWithItsFields()
        {
            using var run = DebugLinkRun();
            run.Tap("SRDebuggerTrigger");
            run.Enter("BugReportEmail = qa@example.com");
            run.Enter("BugReportDescription = Cards overlap ♠");
            run.Tap("SendBugReport");
            Assert.True(run.RunUntil(() => run.Text("BugReportStatus") == "Bug report sent", 300), run.Screen);
            byte[] sent = GameServerApp.Reports.Last(r => r.Path == "BugReport").Bytes;
            var fields = new List<(string Name, byte[] Value)>();
            for (int at = 0; at < sent.Length;)
            {
                int bar = Array.IndexOf(sent, (byte)'|', at);
                string[] head = Encoding.UTF8.GetString(sent, at, bar - at).Split('-', 2);
                fields.Add((head[1], sent.Skip(bar + 1).Take(int.Parse(head[0])).ToArray()));
                at = bar + 1 + int.Parse(head[0]);
            }
            Assert.Equal(new[] { "title", "description", "sys_info", "console", "screenshot" }, fields.Select(f => f.Name));
            string Field(int i) => Encoding.UTF8.GetString(fields[i].Value);
            Assert.Equal(("qa@example.com", "Cards overlap ♠"), (Field(0), Field(1)));   // the length counts bytes: ♠ is 3
            Assert.Contains("[Display]\n\tResolution : 1080x1920\n", Field(2));
            Assert.Matches("^\n\\[Log\\]\n.*DEBUG FORCED ON!", Field(3));                 // the console log since the debugger started
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, fields[4].Value.Take(4)); // a blank image: nothing is drawn
            Assert.Contains("BugReport 14-title|qa@example.com", File.ReadAllText(Path.Combine(run.DataDir, "server", "reports.log")));
        }

        // Remote images from images/GetImages cached on disk; a later run loads from the cache.
        [Fact]
        public void RemoteImagesAreDownloadedCachedAndReusedOnTheNextRun()
        {
            using var run = ToLobby(new GameRun());
            var cacher = PlatformInstaller.DiContainer.Resolve<WebImageCacher>();
            Assert.True(run.RunUntil(() => cacher.Progress.Value >= 1f), run.Screen);
            string folder = Path.Combine(run.DataDir, "WebImages");
            var manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "Manifest.json")));
            Assert.NotEmpty(manifest);
            string id = manifest.Keys.First();
            Assert.True(File.Exists(Path.Combine(folder, id)));
            Assert.NotNull(cacher.GetImage(id).Value);

            DateTime written = File.GetLastWriteTimeUtc(Path.Combine(folder, id));
            run.Start();
            ToLobby(run);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(folder, id)));
            Assert.NotNull(PlatformInstaller.DiContainer.Resolve<WebImageCacher>().GetImage(id).Value);
        }

        [Fact]
        public void AnAvatarIsLoadedByUrlOnceAndThenServedFromMemory()
        {
            using var run = new GameRun();
            string url = run.ServerUrl + "images/png/avatar.png";
            Sprite loaded = null;
            Singleton<SpriteLoader>.Instance.GetSprite(url, (sprite, u) => loaded = sprite);
            Assert.True(run.RunUntil(() => loaded != null, 300));
            Assert.True(Singleton<SpriteLoader>.Instance.IsSpriteCached(url));

            Sprite again = null;
            Assert.Null(Singleton<SpriteLoader>.Instance.GetSprite(url, (sprite, u) => again = sprite));
            Assert.Same(loaded, again);
        }

        // The small tools, called as their callers do.
        [Fact]
        public void TheRecorderKeepsPointerDownAndUpInOrderWithTheirTimes()
        {
            using var run = new GameRun();
            run.Tap("GuestButton");                                         // a tap is a touch that begins, and ends a frame later
            run.Run(1);

            var recorder = run.Find<ActionRecorder>();
            var actions = ((System.Collections.IEnumerable)typeof(ActionRecorder).GetField("_actionList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recorder)).Cast<object>().ToList();
            Assert.Equal(new[] { "Down", "Up" }, actions.Select(a => Field(a, "Type").ToString()));
            Assert.True((DateTime)Field(actions[0], "Time") <= (DateTime)Field(actions[1], "Time"));
        }

        static object Field(object o, string name) => o.GetType().GetField(name).GetValue(o);

        [Fact]
        public void ZipUtilRestoresWhatItCompressed()
        {
            string text = string.Concat(Enumerable.Repeat("Solitaire ♠♥ ", 200));
            byte[] zipped = ZipUtil.Zip(text);
            Assert.True(zipped.Length < Encoding.UTF8.GetByteCount(text) / 10);
            Assert.Equal(text, ZipUtil.Unzip(zipped));
            Assert.Equal("", ZipUtil.Unzip(ZipUtil.Zip("")));
        }

        [Fact]
        public void TextToolsFormatAmountsAndTimesAsTheViewsShowThem()
        {
            Assert.Equal("1,234,567", 1234567m.LongToStr());
            Assert.Equal("1234567", 1234567m.LongToStr(transactionSplit: false));
            Assert.Equal(new[] { "9,999", "12.34K", "250K", "1.235M", "150M" },
                new[] { 9999m, 12340m, 250000m, 1234567m, 150000000m }.Select(n => n.LongToStr(true)));
            Assert.Equal("1:02:05", TextTools.SecondsToTime(3725));
            Assert.Equal("0:00:00", TextTools.SecondsToTime(-5));
            Assert.Equal("4 Days", TextTools.SecondsToTime(400000));
        }
    }
}
