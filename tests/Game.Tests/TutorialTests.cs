// The first-run tutorial, driven through the scenes the start builds by taps: each step's
// view is tapped where it asks (its own button, the card it points at, the pile for the bomb).
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Model;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static TutorialModel.TutorialSteps;

namespace Game.Tests
{
    /// <summary>
    /// Plays the tutorial through the real screens, and reads what it saved through the server's
    /// users. Each test starts a fresh guest or lobby; Start restarts the app, and RestartServer
    /// also restarts the server.
    /// </summary>
    public class TutorialTests
    {
        // What each step asks the player to tap ("object/child").
        static readonly Dictionary<TutorialModel.TutorialSteps, string> Asks = new Dictionary<TutorialModel.TutorialSteps, string>
        {
            [LobbyScreen2] = "LobbyTutorial2View/OnNextButton",
            [GamePlay1] = "GamePlayTutorial1View/OnNextButton",
            [GamePlay2] = "CardView (Diamonds,Ace, None)/actionTarget",      // the ace onto a foundation
            [GamePlay4] = "CardView (Hearts,Ten, None)/actionTarget",        // the ten onto the jack
            [GamePlay5] = "CardView (Diamonds,Two, None)/actionTarget",      // the two onto its ace
            [Boosters1] = "BoostersTutorial1View/OnNextButton",
            [Boosters2] = "BoostersTutorial2View/OnNextButton",
            [Boosters3] = "BoostersTutorial3View/OnNextButton",
            [Boosters4] = "BoostersTutorial4View/OnNextButton",
            [Boosters5] = "DeskTableauView/actionTarget",                    // a pile for the bomb
            [GamePlay6] = "GamePlayTutorial6View/OnNextButton",
            [GamePlay7] = "GamePlayTutorial7View/OnNextButton",
            [WelcomeBonusTutorial] = "TutorialWelcomeBonusView/collectButton",
        };

        /// <summary>
        /// The steps a full run meets, in order. Steps with no entry in Asks, such as
        /// MatchingComplete and EndGameTutorial, move on without a tap; None ends it.
        /// </summary>
        static readonly TutorialModel.TutorialSteps[] All = { LobbyScreen2, MatchingComplete, GamePlay1, GamePlay2, GamePlay4, GamePlay5,
            Boosters1, Boosters2, Boosters3, Boosters4, Boosters5, GamePlay6, GamePlay7, EndGameTutorial, WelcomeBonusTutorial, None };

        [Fact]
        public void ANewPlayerPlaysTheTutorialMatchWinsAndCollectsTheWelcomeBonusAndALaterStartKeepsThem()
        {
            using var run = Guest();
            // Played to None, so the list ends with None.
            var steps = Play(run, None);
            Assert.Equal(All, steps);
            // The tutorial match is against a user named Opponent, and the player wins it.
            Assert.Equal("Opponent", run.Resolve<UsersModel>().GetUserById(run.Resolve<MultiplayerModel>().MyUser.OpponentId).Value.FirstName);
            Assert.Equal(run.Resolve<UsersModel>().CurrUserId, run.Resolve<MultiplayerModel>().WinnerObserver.Value);
            // The server saves the last finished step; the welcome bonus view's prize label reads
            // 500.
            Assert.True(run.RunUntil(() => Saved() == "welcomebonustutorial", 300), Saved());
            Assert.Equal("500", Label(run, "coinsPrize"));
            Assert.True(run.RunUntil(() => Coins() == 1500, 300));                          // 1,000 and the bonus's 500

            // A restart keeps both the finished tutorial and the wallet.
            run.RestartServer();                                                            // the server and the app start again
            run.Start();
            var model = Enter(run);
            Assert.True(run.RunUntil(() => run.IsShown("PlayLocation") && run.Text("walletText") == "1,500", 900), run.Screen);
            // The extra frames give a tutorial time to start if it wrongly would; the step must
            // stay None.
            run.Run(150);
            Assert.Equal(None, model.CurrentStep.Value);
        }

        [Fact]
        public void ProgressIsSavedAStartResumesInTheTutorialMatchAndAFinishedTutorialStaysAway()
        {
            using var run = Guest();
            // Stopped at Boosters1, so the saved step is gameplay5, the last step finished before
            // it.
            Play(run, Boosters1);
            Assert.True(run.RunUntil(() => Saved() == "gameplay5", 300), Saved());

            // Only the app restarts; the server keeps the saved progress.
            run.Start();
            var model = Enter(run);
            // It resumes at the start of the tutorial match, not at the boosters.
            Assert.True(run.RunUntil(() => model.CurrentStep.Value == GamePlay1, 900));        // back in the tutorial match
            // Either already in play, or waits for play to begin.
            Assert.True(run.Resolve<GameSessionModel>().GameState.Value == EGameState.GamePlay || run.RunUntil(() => run.Resolve<GameSessionModel>().GameState.Value == EGameState.GamePlay, 300));

            // Marking the tutorial finished on the server makes the next start skip it: lobby, no
            // step, no next button.
            GameServerApp.EditUsers(u => u.Custom["completedTutorialStep"] = "welcomebonustutorial");
            run.Start();
            model = Enter(run);
            Assert.True(run.RunUntil(() => run.IsShown("PlayLocation"), 900), run.Screen);
            run.Run(150);
            Assert.Equal(None, model.CurrentStep.Value);
            Assert.False(run.IsShown("OnNextButton"));
        }

        [Fact]
        public void TheSkipButtonJumpsToTheEndOfTheMatch()
        {
            using var run = Guest();
            // Stops at GamePlay1, where the skip button shows. Play always returns at least one
            // step, so the model is resolved.
            var model = Play(run, GamePlay1).Count > 0 ? run.Resolve<TutorialModel>() : null;
            Tap(run, "GamePlayTutorialSkipView/SkipButton");
            // Skipping ends at the end of the match, or just after it at the welcome bonus.
            Assert.True(run.RunUntil(() => model.CurrentStep.Value == EndGameTutorial || model.CurrentStep.Value == WelcomeBonusTutorial, 300));
            Assert.False(run.IsShown("SkipButton"));
            // The report name is matched as the server spells it.
            Assert.True(run.RunUntil(() => GameServerApp.Reports.Any(r => r.Text.Contains("tutorial_skiped")), 600));
        }

        [Fact]
        public void TheFirstTimeAPlayerIsStuckInAMatchTheStuckHintShowsAndClosesByItselfAndNeverAgain()
        {
            // This uses MatchTests' lobby instead of Guest, so the tutorial does not run.
            using var run = MatchTests.InLobby();
            void PassThroughStock() => MatchTests.PassThroughStock(run, run.Resolve<MultiplayerModel>().MyUser);
            var stuck = InMatch(run);
            // FindObjectsOfTypeAll also finds the hint while it is inactive; there must be exactly
            // one.
            var hint = Resources.FindObjectsOfTypeAll<StuckTutorialView>().Single().gameObject;
            Assert.False(hint.activeInHierarchy);
            PassThroughStock();                                                             // a pass with no move: stuck
            Assert.Equal(1, stuck());
            Assert.True(hint.activeInHierarchy);
            // Still up after 4 s.
            run.Run(4 * 30);
            Assert.True(hint.activeInHierarchy);
            Assert.True(run.RunUntil(() => !hint.activeInHierarchy, 3 * 30));               // closes itself after 5 s
            // The server records the hint as shown, which keeps it away in later matches and
            // starts.
            Assert.True(run.RunUntil(() => Conditionals() == "stuckconditionaltutorial", 300), Conditionals());

            // Leaving asks for confirmation; the end screen is waited for and then closed to get
            // back to the lobby.
            run.Tap("GamePlayWindow/lobbyButton");                                          // the next match: no hint
            run.Tap("YES");
            Assert.True(run.RunUntil(() => run.IsShown("playAgainBtn"), 900), run.Screen);
            run.Run(300);
            run.Tap("closeButton");
            // A fresh counter subscribed to the new match.
            stuck = InMatch(run);
            PassThroughStock();
            // Being stuck is still counted, but the hint stays hidden.
            Assert.Equal(1, stuck());
            run.Run(30);
            Assert.False(hint.activeInHierarchy);

            run.Start();                                                                    // nor after a restart
            Enter(run);
            stuck = InMatch(run);
            // Found again, since the restart built a new scene.
            hint = Resources.FindObjectsOfTypeAll<StuckTutorialView>().Single().gameObject;
            PassThroughStock();
            Assert.Equal(1, stuck());
            run.Run(30);
            Assert.False(hint.activeInHierarchy);
        }

        // ---------- helpers ----------

        static GameRun Guest() => new GameRun();

        /// <summary>
        /// After a start the app may already be signed in, or may show the guest button. The model
        /// is taken from the core context once it exists.
        /// </summary>
        static TutorialModel Enter(GameRun run)
        {
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton") || Model(run) != null, 900), run.Screen);
            if (Model(run) == null) run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => Model(run) != null, 900), run.Screen);
            return Model(run);
        }

        static TutorialModel Model(GameRun run)
        {
            // Null until a CoreContext exists or while resolving still throws, so callers can poll
            // it.
            try { return run.Find<Core.CoreContext>() == null ? null : run.Resolve<TutorialModel>(); } catch (System.Exception) { return null; }
        }

        // Taps what each step asks until the step `until` comes; the steps met, in order.
        static List<TutorialModel.TutorialSteps> Play(GameRun run, TutorialModel.TutorialSteps until)
        {
            var model = Enter(run);
            var steps = new List<TutorialModel.TutorialSteps>();
            Assert.True(run.RunUntil(() => model.CurrentStep.Value != None, 900), run.Screen);
            // Loops until the last step met is `until`; the break below ends it too.
            while (steps.LastOrDefault() != until || steps.Count == 0)
            {
                var step = model.CurrentStep.Value;
                steps.Add(step);
                if (step == until) break;
                // Steps without an ask just wait for the game to move on.
                if (Asks.TryGetValue(step, out string ask)) Tap(run, ask);
                // Up to 1200 frames per step; on failure it names the stuck step and dumps the
                // screen.
                Assert.True(run.RunUntil(() => model.CurrentStep.Value != step, 1200), step + "\n" + run.Screen);
            }
            return steps;
        }

        static void Tap(GameRun run, string path)
        {
            for (int i = 0; i < 2; i++)                                                   // shown, started, then armed
            {
                run.Run(10);
                Assert.True(run.RunUntil(() => Target(path) != null, 600), "nothing to tap: " + path + "\n" + run.Screen);
            }
            // The device must confirm it tapped the object.
            Assert.True(Host.Device.Tap(Target(path)), path);
        }

        static GameObject Target(string path)
        {
            // The path is "object/child". The root is the last behaviour whose name starts with
            // the first part, so "CardView (Diamonds,Ace, None)" needs only a prefix. The child is
            // matched by exact name.
            var parts = path.Split('/');
            var root = Object.FindObjectsOfType<MonoBehaviour>().Where(m => m.name.StartsWith(parts[0])).Select(m => m.transform).LastOrDefault();
            var c = root?.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == parts[1]);
            // Returns the child only if the device can tap it and, when it has a Button, that
            // button is interactable. Otherwise null, which makes Tap keep waiting.
            return c != null && Host.Device.Tappables().Contains(c.gameObject) && (c.GetComponent<Button>()?.interactable ?? true) ? c.gameObject : null;
        }

        // From the lobby, PLAY on the Park, the match dealt; how often I have been stuck in it since.
        static Func<int> InMatch(GameRun run)
        {
            var match = MatchTests.Play(run, MatchTests.Deal());
            int stuck = 0;
            // Only my own stuck events are counted; the returned function reads the count as it
            // stands.
            match.UserStuckObserver.Where(u => u == match.MyUser.UserId).Subscribe(_ => stuck++);
            return () => stuck;
        }

        static string Conditionals()
        {
            string steps = null;
            // EditUsers serves here only to read the server's list of finished conditional steps,
            // joined by commas.
            GameServerApp.EditUsers(u => steps = string.Join(",", u.Custom["completedConditionalSteps"].AsArray().Select(n => (string)n)));
            return steps;
        }

        // A label of the welcome bonus view, shown or since hidden.
        static string Label(GameRun run, string name) => Resources.FindObjectsOfTypeAll<TutorialWelcomeBonusView>().Single()
            .GetComponentsInChildren<Text>(true).First(t => t.name == name).text;

        static string Saved()
        {
            string step = null;
            // The tutorial step last saved on the server, or null when none was read.
            GameServerApp.EditUsers(u => step = (string)u.Custom["completedTutorialStep"]);
            return step;
        }

        static decimal Coins()
        {
            decimal coins = 0;
            // 0 when the wallet has no coins entry.
            GameServerApp.EditUsers(u => coins = u.Wallet.TryGetValue("coins", out var c) ? c : 0);
            return coins;
        }
    }
}
