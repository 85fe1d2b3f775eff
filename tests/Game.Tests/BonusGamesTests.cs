// The bonus games (catch the light, pick a box, the wheels, the slot machine): played, saved, resumed and claimed
// through the scenes the start builds; then their ladder and reel rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Platform;
using Assets.Platform.MiniGames;
using Assets.Platform.MiniGames.CatchTheLight.Scripts;
using Assets.Platform.MiniGames.DantesSpinWheel.scripts;
using Assets.Platform.MiniGames.PickABox.scripts;
using Assets.Platform.MiniGames.SlotMachine.Scripts;
using Assets.Platform.MiniGames.SpinWheel.scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.DTO.MiniGames;
using Assets.Platform.WebApi.MiniGamesServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test builds its own GameRun, disposed when the test ends, and drives the game through
    /// BonusPlay; every wait is a RunUntil whose second argument bounds how long it may run before
    /// the assertion fails.
    /// </summary>
    public class BonusGamesTests
    {
        [Fact]
        public void CatchTheLight_HitsClimbAMissDropsAndTheLastRoundEndsWithTheConsolation()
        {
            using var run = new GameRun();
            var play = new BonusPlay(run);
            var game = play.Load<CatchTheLightGame>("catch_the_light");
            play.Start(game);

            // Two hits climb two rungs of the 100-step ladder (100, then 200 at index 1), and each
            // tap uses one round: six at the start, four left.
            play.Hit();
            play.Hit();
            Assert.Equal((1, 200m, 4), (game.InfoData.Value.CurrentStreakIndex, game.InfoData.Value.CoinsWon, game.InfoData.Value.RoundsLeft));
            // A miss drops one rung, from 200 back to 100 and from index 1 to 0, and uses a round
            // just as a hit does.
            play.Miss();
            Assert.Equal((0, 100m, 3), (game.InfoData.Value.CurrentStreakIndex, game.InfoData.Value.CoinsWon, game.InfoData.Value.RoundsLeft));
            // The next three misses use the last three rounds; the second of them drops the ladder
            // from 100 to nothing, as the Rules test shows for a drop below 100.
            play.Miss();
            play.Miss();
            play.Miss();

            // Nothing left on the ladder: half the lowest rung, shown as a loss.
            Assert.Equal(50, play.PopupAmount(out bool won));
            Assert.False(won);
            // After Collect, CoinsWon holds the 50 consolation rather than the empty ladder's
            // nothing.
            play.Collect();
            Assert.Equal(50m, game.InfoData.Value.CoinsWon);
        }

        [Fact]
        public void PickABox_AStopPicksABoxInEachOfFourRowsAndThePrizesAddUp()
        {
            using var run = new GameRun();
            var play = new BonusPlay(run);
            var game = play.Load<PickABoxGame>("pick_a_box");
            play.Start(game);
            // One press of the stop per row, four rows in all.
            for (int row = 0; row < 4; row++) play.Pull("StopButton");

            long total = play.PopupAmount(out bool won);
            var info = game.InfoData.Value;
            var lines = ((PickAboxSettings)play.Model.GetSettings("pick_a_box")).Lines;
            long sum = 0;
            for (int row = 0; row < 4; row++)
            {
                // LinesHistory holds three amounts per row, so the box chosen in row r with choice
                // c sits at r * 3 + c; row 2, choice 1 is index 7.
                long chosen = info.LinesHistory[row * 3 + info.ChoiceHistory[row]];
                Assert.Contains(chosen, lines[row].Boxes.Select(b => (long)b.Amount));
                // The chosen box's label must show the same amount; boxes are named "Box" + row +
                // choice, e.g. "Box21".
                Assert.Equal(chosen, BonusPlay.Amount(GameObject.Find("Box" + row + info.ChoiceHistory[row]).GetComponentInChildren<Text>().text));
                sum += chosen;
            }
            Assert.True(won);
            // The popup's total is the sum of the four chosen prizes.
            Assert.Equal(sum, total);
            play.Collect();
        }

        [Fact]
        public void SpinWheelAndDantesSpinWheel_FourPullsAddTheSlotsTheWheelLandsOn()
        {
            using var run = new GameRun();
            var play = new BonusPlay(run);
            PlayWheel(play, play.Load<SpinWheelGame>("spin_wheel"), "spin_wheel");
            // The first wheel's scene is unloaded, and CurrentBonusGame must go back to "" before
            // the second wheel loads.
            play.Loader.UnLoadCurrentScene();
            Assert.True(run.RunUntil(() => play.Loader.CurrentBonusGame.Value == "", 100));
            PlayWheel(play, play.Load<DantesSpinWheelGame>("dantes_spin_wheel"), "dantes_spin_wheel");
        }

        /// <summary>
        /// Serves both wheel games through MiniGameBase&lt;T&gt;: four pulls, each checked against
        /// the settings' slots, then the popup total against their sum.
        /// </summary>
        static void PlayWheel<T>(BonusPlay play, MiniGameBase<T> game, string id) where T : MiniGamesInfoData
        {
            // Hidden and shown again (its popup closed and opened): the pull and the stop still work.
            game.gameObject.SetActive(false);
            game.gameObject.SetActive(true);
            play.Start(game);
            var settings = play.Model.GetSettings(id);
            // The two wheels have separate settings classes, each with its own Slots, so the list
            // is taken by type.
            var slots = settings is SpinWheelSettings wheel ? wheel.Slots : ((DantesSpinWheelSettings)settings).Slots;
            var landed = new List<long>();
            for (int pull = 0; pull < 4; pull++)
            {
                play.Pull("PullButton");
                // The label under the arrows, once the wheel has stopped and the amount is added.
                Assert.True(play.Run.RunUntil(() => game.InfoData.Value.CoinsWon > landed.Sum(), 600));
                // The label's text is parsed by Amount, which reads both the "1,600" and the "10K"
                // forms.
                landed.Add(BonusPlay.Amount(GameObject.Find("Prize0").GetComponent<Text>().text));
                // The failure message lists every amount landed so far and the coins, so a
                // mismatch shows where the run went.
                Assert.True(slots.Any(s => (long)s.Amount == landed[pull]), id + " landed " + string.Join(",", landed) + " coins " + game.InfoData.Value.CoinsWon);
            }
            // The popup total is the sum of the four landed amounts.
            Assert.Equal(landed.Sum(), play.PopupAmount(out bool won));
            Assert.True(won);
            play.Collect();
        }

        [Fact]
        public void SlotMachine_OnePullStopsThreeReelsAndPaysAMatchOrEndsWithoutAPrize()
        {
            using var run = new GameRun();
            var play = new BonusPlay(run);
            var game = play.Load<SlotMachineGame>("slot_machine");
            play.Start(game);
            play.Pull("PullButton");
            // A pull ends either with Finished and no popup (a loss) or with the win popup.
            Assert.True(run.RunUntil(() => play.Finished || play.PopupShown, 900));

            // GetSlotImageData(1) is each reel's centre row; its Position indexes the settings'
            // Slots.
            var centre = Enumerable.Range(0, 3).Select(i => GameObject.Find("Reel" + i).GetComponent<SlotItem>().GetSlotImageData(1).Position).ToArray();
            var slots = ((SlotMachineSettings)play.Model.GetSettings("slot_machine")).Slots;
            // A wild on any of the three reels can make a match.
            bool wild = centre.Any(p => slots[p].IsWild);
            if (!play.PopupShown)
            {
                // A loss: no two neighbours alike and no wild.
                Assert.True(centre[0] != centre[1] && centre[1] != centre[2] && !wild, string.Join(",", centre));
                Assert.False(game.InfoData.Value.IsWon);
                return;
            }
            long paid = play.PopupAmount(out _);
            Assert.True(centre[0] == centre[1] || centre[1] == centre[2] || wild, string.Join(",", centre));
            // Three alike pays that slot's ThreeMatches; otherwise the amount must be some slot's
            // ThreeMatches or TwoMatches, since a wild can complete three.
            if (centre.Distinct().Count() == 1) Assert.Equal((long)slots[centre[0]].ThreeMatches, paid);
            Assert.Contains(paid, slots.SelectMany(s => new[] { (long)s.ThreeMatches, (long)s.TwoMatches }));
            play.Collect();
            // IsWon is checked once the popup has been collected.
            Assert.True(game.InfoData.Value.IsWon);
        }

        [Fact]
        public void Progress_AGameLeftMidwayIsSavedToTheServerAndResumesAfterARestart()
        {
            using var run = new GameRun();
            var play = new BonusPlay(run);
            var light = play.Load<CatchTheLightGame>("catch_the_light");
            play.Start(light);
            // Two hits and a miss leave index 0, 100 coins and 3 rounds, the state that is checked
            // again after the restart.
            play.Hit();
            play.Hit();
            play.Miss();
            // The light game is left midway; a slot machine game then gets a ticket and is left
            // without a pull.
            play.Loader.UnLoadCurrentScene();
            Assert.True(run.RunUntil(() => play.Loader.CurrentBonusGame.Value == "", 100));
            play.Start(play.Load<SlotMachineGame>("slot_machine"));
            // The slot machine's ticket is kept to compare with the one the profile saves.
            string slotTicket = play.Ticket;
            run.Run(30); // users/setSettingsMany goes out in a half-second batch

            // A new run of the app; a new BonusPlay signs in again and waits for settings.
            run.Start();
            play = new BonusPlay(run);
            // The profile's copy of the progress arrives with the settings.
            Assert.True(run.RunUntil(() => play.Model.GetCustomSettings(BonusPlay.Location).CatchTheLight != null, 100));
            light = play.Load<CatchTheLightGame>("catch_the_light");
            // Init comes before TryStartGameIfWeHaveSavedGame, which resumes from the saved
            // progress instead of starting a new game.
            light.Init(BonusPlay.Location, "", "", "");
            Assert.True(light.TryStartGameIfWeHaveSavedGame());
            Assert.Equal((0, 100m, 3), (light.InfoData.Value.CurrentStreakIndex, light.InfoData.Value.CoinsWon, light.InfoData.Value.RoundsLeft));
            play.Loader.UnLoadCurrentScene();
            Assert.True(run.RunUntil(() => play.Loader.CurrentBonusGame.Value == "", 100));
            var slot = play.Load<SlotMachineGame>("slot_machine");
            slot.Init(BonusPlay.Location, "", "", "");
            Assert.True(slot.TryStartGameIfWeHaveSavedGame());
            // The saved slot machine progress keeps the ticket it was started with.
            Assert.Equal(slotTicket, play.Model.GetCustomSettings(BonusPlay.Location).SlotMachine.TicketId);
        }

        [Fact]
        public void Claim_TheWonPrizeIsCreditedToTheWalletOnceForItsTicket()
        {
            using var run = new GameRun();
            var play = new BonusPlay(run);
            var game = play.Load<CatchTheLightGame>("catch_the_light");
            play.Start(game);
            // Only misses, so the game ends with the 50 consolation that the wallet check below
            // expects.
            for (int i = 0; i < 4; i++) play.Miss();
            play.PopupAmount(out _);
            play.Collect();
            decimal before = play.Coins();

            // The prize is built from what the game reports as its total win.
            var prize = new List<CountableItem> { new CountableItem { ItemId = "coins", Amount = game.InfoData.Value.TotalCoinsWon } };
            Assert.True(play.Claim(prize));
            Assert.Equal(before + 50, play.Coins());
            // A second claim for the same ticket is refused and the wallet stays 50 up.
            Assert.False(play.Claim(prize));
            Assert.Equal(before + 50, play.Coins());
        }

        [Fact]
        public void Rules_TheLadderClimbsToItsTopAndDropsToNothing()
        {
            using var run = new GameRun();
            var ladder = new BonusPlay(run).Load<CatchTheLightGame>("catch_the_light").GetComponentInChildren<PrizesStreak>();
            // Eleven climbs from an empty ladder: 100 to 1000 in steps of 100, and the eleventh
            // stays at 1000, so the ladder has ten rungs.
            var climbed = Enumerable.Range(0, 11).Select(_ => ladder.IncAndGetPrize()).ToList();
            Assert.Equal(new long[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 1000 }, climbed);
            Assert.False(ladder.IsNextPrizeAvailable());
            // Eleven drops from the top: 900 down to 100, then 0 twice; the ladder ends with no
            // current prize and can be climbed again.
            var dropped = Enumerable.Range(0, 11).Select(_ => ladder.DecAndGetPrize()).ToList();
            Assert.Equal(new long[] { 900, 800, 700, 600, 500, 400, 300, 200, 100, 0, 0 }, dropped);
            Assert.Null(ladder.CurrentPrize);
            Assert.True(ladder.IsNextPrizeAvailable());
        }

        [Fact]
        public void Rules_ReelsDrawByTheirWeightsAndThePayTablePaysMatchesAndWilds()
        {
            using var run = new GameRun();
            var game = new BonusPlay(run).Load<SlotMachineGame>("slot_machine");
            // Both rules are private methods, so they are called through reflection.
            var draw = typeof(SlotMachineGame).GetMethod("GetWinPosition", BindingFlags.Instance | BindingFlags.NonPublic);
            var pay = typeof(SlotMachineGame).GetMethod("GetWinCoins", BindingFlags.Instance | BindingFlags.NonPublic);

            // Weights 25 25 20 15 10 5 (of 100) on every reel.
            var counts = new int[6];
            // 4000 draws spread over reels 0, 1 and 2 by i % 3; dividing a count by 40 gives a
            // percentage, e.g. 1000 draws of position 0 give 25.0, allowed within three points.
            for (int i = 0; i < 4000; i++) counts[(int)draw.Invoke(game, new object[] { i % 3 })]++;
            var expected = new[] { 25, 25, 20, 15, 10, 5 };
            for (int p = 0; p < 6; p++) Assert.InRange(counts[p] / 40.0, expected[p] - 3, expected[p] + 3);

            // GetWinCoins returns a list; Paid takes its first positive entry, or 0 when none is
            // positive.
            decimal Paid(params int[] pos) => ((List<decimal>)pay.Invoke(game, new object[] { pos })).FirstOrDefault(x => x > 0);
            Assert.Equal(300, Paid(0, 0, 0));   // three of a kind
            Assert.Equal(80, Paid(1, 1, 2));    // two on the left
            Assert.Equal(120, Paid(3, 2, 2));   // two on the right
            Assert.Equal(0, Paid(0, 1, 0));     // not neighbours
            Assert.Equal(0, Paid(0, 1, 2));
            Assert.Equal(800, Paid(2, 5, 2));   // a wild completes three
            Assert.Equal(5000, Paid(5, 5, 5));
        }
    }

    // A signed-in player who loads bonus games through the bound loader and plays them by tapping, making
    // the calls a caller of the game code makes (Init, a saved game or a ticket, Finished, ClaimPrize).
    sealed class BonusPlay
    {
        /// <summary>
        /// The one location used for Init, tickets, claims and the saved custom settings.
        /// </summary>
        public const string Location = "loc_1";
        public readonly GameRun Run;
        public readonly BonusGamesModel Model;
        public readonly BonusGamesLoaderBase Loader;
        /// <summary>
        /// Set by Start from the ticket answer, and used by Claim.
        /// </summary>
        public string Ticket;
        /// <summary>
        /// Set by the game's Finished event, which Start attaches; nothing here clears it again.
        /// </summary>
        public bool Finished;

        /// <summary>
        /// The games whose settings the constructor waits for.
        /// </summary>
        static readonly string[] GameIds = { "catch_the_light", "pick_a_box", "spin_wheel", "slot_machine", "dantes_spin_wheel" };

        public BonusPlay(GameRun run)
        {
            Run = run;
            var platform = UnityEngine.Object.FindObjectOfType<PlatformMain>();
            // The platform may already be ready, or may show the guest button, which is tapped to
            // sign in; run.Screen becomes the failure message.
            Assert.True(run.RunUntil(() => platform.PlatformReady.Value || run.IsShown("GuestButton"), 3000), run.Screen);
            if (!platform.PlatformReady.Value) run.Tap("GuestButton");
            // The model and loader come from the project container that the loader scene's
            // installers filled.
            Model = PlatformInstaller.DiContainer.Resolve<BonusGamesModel>();
            Loader = PlatformInstaller.DiContainer.Resolve<BonusGamesLoaderBase>();
            // Each game's settings come in their own answer, in any order: wait for all of them.
            Assert.True(run.RunUntil(() => Model.IsBonusGamesEnabled && GameIds.All(id => Model.GetSettings(id) != null), 600), run.Screen);
        }

        public T Load<T>(string bonusGameId) where T : Component
        {
            // Loads the game's scene, waits until the loader reports it current, then finds the
            // game's component.
            Loader.LoadSceneByBonusGameId(bonusGameId);
            Assert.True(Run.RunUntil(() => Loader.CurrentBonusGame.Value == bonusGameId, 100));
            return Run.Find<T>();
        }

        // Init, then a new game with a fresh ticket.
        public void Start<T>(MiniGameBase<T> game) where T : MiniGamesInfoData
        {
            game.Init(Location, "link", "description", "caption");
            // A multi bonus of 1 leaves the prizes unscaled.
            game.SetMultiBonusData(new MultiBonusData { MultiBonus = 1 });
            game.Finished += (s, e) => Finished = true;
            Ticket = null;
            // The ticket comes back through a callback, so StartGame waits until it is set.
            PlatformInstaller.DiContainer.Resolve<BonusGameService>()
                .GetTicket(new GetTicketViewModel { LocationId = Location }, r => Ticket = r.Ticket);
            Assert.True(Run.RunUntil(() => Ticket != null, 100));
            game.StartGame(Ticket);
        }

        // Catch the light: stop while the light is on the winning (seventh) lamp, coming from the sixth.
        public void Hit()
        {
            // Lamps are numbered from 0: the wait for lamp 5 and then lamp 6 within 30 makes the
            // tap land while the light has just arrived from the sixth lamp.
            Assert.True(Run.RunUntil(() => Lit(5), 600));
            Assert.True(Run.RunUntil(() => Lit(6), 30));
            Run.Tap("StopButton");
        }

        // ... or while it is on the third.
        public void Miss()
        {
            // Lamp 2 is the third lamp, away from the winning one.
            Assert.True(Run.RunUntil(() => Lit(2), 600));
            Run.Tap("StopButton");
        }

        /// <summary>
        /// A lamp counts as lit when the alpha of its image is above 0.5.
        /// </summary>
        bool Lit(int lamp) => GameObject.Find("Lamp" + lamp).GetComponentInChildren<Image>().color.a > 0.5f;

        // Taps a game's button once it takes taps.
        public void Pull(string button)
        {
            var b = GameObject.Find(button).GetComponent<Button>();
            // The button is tapped only after it turns interactable.
            Assert.True(Run.RunUntil(() => b.interactable, 900), Run.Screen);
            Run.Tap(button);
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so this is true only while the popup is up.
        /// </summary>
        public bool PopupShown => GameObject.Find("MiniGamesWinLosePopup") != null;

        // The amount the win/lose popup shows, once it is up.
        public long PopupAmount(out bool won)
        {
            Assert.True(Run.RunUntil(() => PopupShown, 900), Run.Screen);
            // The popup gets one more step before its labels are read.
            Run.Run(1);
            // The popup is a win when its winHolder is active.
            won = GameObject.Find("winHolder") != null;
            return Amount(GameObject.Find("prizeText").GetComponent<Text>().text);
        }

        public void Collect()
        {
            Run.Tap("CollectButton");
            // Collecting closes the popup and raises the game's Finished.
            Assert.True(Run.RunUntil(() => Finished, 100));
        }

        public bool Claim(List<CountableItem> prize)
        {
            bool? ok = null;
            // The claim's answer arrives through the callback; null until then.
            Model.ClaimPrize(Location, Ticket, prize, r => ok = r);
            Assert.True(Run.RunUntil(() => ok.HasValue, 100));
            return ok.Value;
        }

        public decimal Coins()
        {
            UserProfile profile = null;
            // The wallet is read from a fresh profile request.
            PlatformInstaller.DiContainer.Resolve<PlatformUserService>().GetProfile(p => profile = p);
            Assert.True(Run.RunUntil(() => profile != null, 100));
            return profile.Wallet["coins"];
        }

        // "1,600" or "10K" as the labels show amounts.
        public static long Amount(string text)
        {
            // Commas are dropped first: "1,600" becomes 1600; "10K" becomes 10 × 1000 = 10000, and
            // "1.5K" becomes 1500, with '.' as the decimal point under the invariant culture.
            text = text.Replace(",", "");
            return text.EndsWith("K") ? (long)(decimal.Parse(text.TrimEnd('K'), CultureInfo.InvariantCulture) * 1000) : long.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
