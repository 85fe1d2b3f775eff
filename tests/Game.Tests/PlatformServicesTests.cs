// The platform services against the server stand-in, through the scenes the start builds: connection loss,
// slow connection, forced update, reporting, push notifications, install tracking, retries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Assets.Platform;
using Assets.Platform.ConnectionIssues.Sources;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlatformServicesTests : IDisposable
    {
        const int Fps = 30;
        const string NoInternet = "No Internet Connection", ServerError = "Something went wrong";
        readonly GameRun run;

        public PlatformServicesTests()
        {
            MandatoryUpdateSeen = false;
            MNPopup.Open.Clear();
            AppsFlyer.Calls.Clear();
            run = new GameRun();
        }

        public void Dispose()
        {
            run.Dispose();
            MandatoryUpdateSeen = false;
            MNPopup.Open.Clear();
        }

        // HttpProxy keeps "an update is mandatory" in a static: each run of the app starts without it.
        static bool MandatoryUpdateSeen
        {
            set => typeof(HttpProxy).GetField("_isNeedMandatoryForceUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        PlatformMain Platform => run.Find<PlatformMain>();

        static T Resolve<T>() => PlatformInstaller.DiContainer.Resolve<T>();

        void EnterLobby()
        {
            run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => Platform.IsLoaderDestroyed.Value), run.Screen);
        }

        void RunSeconds(float seconds) => run.Run((int)(seconds * Fps));

        static MNPopup Popup(string title) => MNPopup.Open.LastOrDefault(p => p.Title == title);

        // The events the server got: reportMany batches and launch tracking's single reports.
        static List<JsonNode> Events() => GameServerApp.Reports
            .Where(r => r.Path == "reporting/reportMany" || r.Path == "reporting/report")
            .SelectMany(r => JsonNode.Parse(r.Text) is JsonArray batch ? batch.ToList() : new List<JsonNode> { JsonNode.Parse(r.Text) })
            .ToList();

        static bool Reported(string name) => Events().Any(e => (string)e["EventName"] == name);

        // A caller of the server in the lobby: the levels list, as the lobby's level bar asks for it.
        static Func<bool> AskLevels()
        {
            Levels[] levels = null;
            Resolve<LevelsService>().GetAll(x => levels = x);
            return () => levels != null && levels.Length > 0;
        }

        // The server stopped, the requests fail (after their retries) into the no-internet popup (one: issues while
        // it is up queue behind it) and the overlay; "Try Again" once it is started again (with its accounts and
        // sessions) sends every queued request again and each caller gets its answer.
        [Fact]
        public void LostConnection_ShowsPopupAndOverlay_TryAgainGivesTheCallerItsAnswer()
        {
            EnterLobby();
            var overlay = run.Find<NoConnectionHolder>().Content;
            GameServerApp.StopAsync().GetAwaiter().GetResult();
            var answered = AskLevels();
            RunSeconds(1);
            List<ItemViewModel> items = null;
            Resolve<ItemsService>().GetAll(x => items = x);
            Assert.True(run.RunUntil(() => Popup(NoInternet) != null, 10 * Fps));
            RunSeconds(4);
            Assert.Single(MNPopup.Open);
            Assert.True(overlay.activeSelf);

            Assert.Contains("Popup: \"" + NoInternet + "\"", run.Screen);
            run.RestartServer(new Uri(run.ServerUrl).Port);
            run.Enter("Try Again");
            Assert.True(run.RunUntil(() => answered() && items != null, 5 * Fps));
            Assert.Empty(MNPopup.Open);
            Assert.False(overlay.activeSelf);
            Assert.False(EngineLoop.QuitRequested);
        }

        // A request still open after 20 s raises the slow-connection alert; its count drops when it answers.
        [Fact]
        public void SlowConnection_AlertAfterTwentySeconds_ClearsWhenAnswered()
        {
            EnterLobby();
            var checker = Resolve<HttpConnectionChecker>();
            // Answered 30 s of real time later: frames wait for it but keep only roughly to the clock.
            GameServerApp.DelaySeconds = 30;
            var answered = AskLevels();
            RunSeconds(19);
            Assert.Null(Popup("Slow Internet Connection"));
            Assert.True(run.RunUntil(() => Popup("Slow Internet Connection") != null, 3 * Fps));
            Assert.Equal(1, checker.SlowConnectionCounter.Value);
            Assert.True(run.RunUntil(answered, 38 * Fps));
            Assert.Equal(0, checker.SlowConnectionCounter.Value);
            Assert.Null(Popup(NoInternet));
        }

        // A client (1.0) below the server's latest version is offered an update; "Later" keeps it away on the
        // next runs of the app until its time.
        [Fact]
        public void OptionalUpdate_OffersDialog_LaterIsRememberedAcrossRuns()
        {
            GameServerApp.EditData(d => d.Application["Versions"]["Latest"] = "1.0.1");
            EnterLobby();
            Assert.IsType<MobileNativeDialog>(Popup("Update available"));
            run.Enter("Later");
            Assert.InRange(PlayerPrefs.GetFloat("next_force_update_suggestion") - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 86400 - 300, 86400 + 300);

            run.Start();
            EnterLobby();
            Assert.Null(Popup("Update available"));

            PlayerPrefs.SetFloat("next_force_update_suggestion", DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 600);   // its time is up
            run.Start();
            EnterLobby();
            Assert.IsType<MobileNativeDialog>(Popup("Update available"));
        }

        // A client (1.0) below the server's minimum version gets 426 with Force-Update from the first requests of
        // the start: an alert that comes back when answered; no connection popup, and the game goes no further.
        [Fact]
        public void MandatoryUpdate_AlertStays()
        {
            GameServerApp.EditData(d => d.Application["Versions"]["Minimum"] = "1.1");
            run.Start();
            Assert.True(run.RunUntil(() => Popup("Update available") != null));
            run.Enter("Update");
            run.Run(2);
            Assert.NotNull(Popup("Update available"));
            RunSeconds(15);
            Assert.Null(Popup(NoInternet));
            Assert.Null(Popup(ServerError));
            Assert.False(Platform.IsLoaderDestroyed.Value);
        }

        // Launch tracking from the first screen to the lobby; the guest button's event batched to reportMany.
        [Fact]
        public void Reporting_LaunchTrackingAndBatchedEvents()
        {
            EnterLobby();
            RunSeconds(11);
            foreach (var name in new[] { "app_start", "login_screen_reached", "login_button_pressed", "lobby_reached" })
                Assert.True(Reported("launch_tracking/" + name), name);
            Assert.True(Reported("welcome/play_as_guest"));
        }

        // An exception a script throws goes out as a crash report.
        [Fact]
        public void Reporting_CrashReport()
        {
            EnterLobby();
            new GameObject("Faulty").AddComponent<Faulty>();
            Assert.True(run.RunUntil(() => GameServerApp.Reports.Any(r => r.Path == "reporting/crashreport" && r.Text.Contains("faulty script")), 5 * Fps));
        }

        class Faulty : MonoBehaviour
        {
            void Update() => throw new InvalidOperationException("faulty script");
        }

        // The Pushwoosh token goes to users/updateDevice once the platform is ready; an opened
        // notification is reported.
        [Fact]
        public void PushNotifications_TokenSentAndOpenedReported()
        {
            EnterLobby();
            Assert.True(run.RunUntil(() => GameServerApp.Reports.Any(r => r.Path == "users/updateDevice"
                && (string)JsonNode.Parse(r.Text)["DeviceToken"]["Token"] == Pushwoosh.Instance.DeviceToken)));
            Pushwoosh.SimulateNotificationOpened("{\"userdata\":\"daily-bonus\"}");
            Assert.True(run.RunUntil(() => Events().Any(e => (string)e["EventName"] == "notification/opened"
                && (string)e["Data"]["Data"] == "daily-bonus"), 11 * Fps));
        }

        // AppsFlyer starts with the signed-in player's id.
        [Fact]
        public void InstallTracking_StartsWithUserIdAfterLogin()
        {
            Assert.DoesNotContain(AppsFlyer.Calls, c => c.Method == "init");
            EnterLobby();
            Assert.True(run.RunUntil(() => AppsFlyer.Calls.Any(c => c.Method == "init")));
            string profileId = null;
            Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<Controller.SkUserService>().GetProfileObservable().Subscribe(u => profileId = u.UserId);
            Assert.True(run.RunUntil(() => profileId != null));
            Assert.Equal(new object[] { profileId }, AppsFlyer.Calls.Single(c => c.Method == "setCustomerUserID").Args);
        }

        // A match played from the lobby (tutorial done, on the next start): the lobby's, matching's and
        // gameplay's events reach the server, each with the match's id.
        [Fact]
        public void Reporting_LobbyAndGameplayEventsOfAMatch()
        {
            MatchTests.Play(MatchTests.InLobby(run: run), MatchTests.Deal());
            MatchTests.TapIn<View.StockTableauView>(run);
            run.Tap("GamePlayWindow/lobbyButton");
            run.Tap("YES");
            Assert.True(run.RunUntil(() => run.IsShown("playAgainBtn"), 600), run.Screen);
            RunSeconds(11);

            var matchId = (string)GameServerApp.FinishedMatches.Single()["MatchId"];
            Assert.Equal("loc_1", (string)Events().Single(e => (string)e["EventName"] == "lobby/tap_on_location")["Data"]["locationId"]);
            Assert.True(Reported("matching/tap_on_play"));
            foreach (var name in new[] { "match_start", "tap_on_card", "lobby", "leave_popup_confirm", "normal_lose" })
                Assert.True(Events().Any(e => (string)e["EventName"] == "gameplay/" + name && (string)e["Data"]["matchId"] == matchId), name);
        }

        // HttpProxy: three retries. Three failures in a row still end in an answer, 3 s apart (after ~9 s);
        // a fourth shows the server-error popup, whose only choice quits.
        [Fact]
        public void Retries_ThreeTimesThreeSecondsApart_ThenServerErrorPopupQuits()
        {
            EnterLobby();
            RunSeconds(11);
            GameServerApp.FailNextRequests(3);
            var answered = AskLevels();
            RunSeconds(8.5f);
            Assert.False(answered());
            Assert.True(run.RunUntil(answered, 2 * Fps));
            Assert.Empty(MNPopup.Open);

            GameServerApp.FailNextRequests(4);
            answered = AskLevels();
            Assert.True(run.RunUntil(() => Popup(ServerError) != null, 11 * Fps));
            Assert.False(answered());
            run.Enter("Ok");
            Assert.True(EngineLoop.QuitRequested);
        }

        // ReportingService: 20 events go out at once in one batch; fewer wait for the 10 s flush.
        [Fact]
        public void Reporting_BatchesAtTwentyEventsOrTenSeconds()
        {
            EnterLobby();
            var service = Resolve<ReportingService>();
            Func<string, int> sent = prefix => Events().Count(e => ((string)e["EventName"]).StartsWith(prefix));
            // A timed flush has just gone: the burst starts a fresh 10 s window.
            service.Report("test/mark");
            Assert.True(run.RunUntil(() => sent("test/mark") == 1, 11 * Fps));
            for (int i = 0; i < 19; i++) service.Report("test/burst", new { i });
            run.Run(10);
            Assert.Equal(0, sent("test/burst"));
            service.Report("test/burst", new { i = 19 });
            Assert.True(run.RunUntil(() => sent("test/burst") == 20, 10));

            service.Report("test/single");
            RunSeconds(9);
            Assert.Equal(0, sent("test/single"));
            Assert.True(run.RunUntil(() => sent("test/single") == 1, 2 * Fps));

            // A caller's own dictionary, reported twice: both go out and it is left as it was.
            var data = new Dictionary<string, object> { ["i"] = 0 };
            service.Report("test/dict", data);
            service.Report("test/dict", data);
            Assert.Single(data);
            Assert.True(run.RunUntil(() => sent("test/dict") == 2, 11 * Fps));
        }
    }
}
