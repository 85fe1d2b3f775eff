// The lobby (locations, pets and rings, player stats, rate-us, settings, sound), driven
// through the scenes the start builds, by frames and taps.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.InGameSettings.Scripts.View;
using Assets.Scripts;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows.Locations;
using Assets.Scripts.View.Windows.PetSelection;
using Assets.Scripts.View.Windows.PlayerStats;
using GameServer;
using Model;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        // A guest in the lobby with its locations shown; edit changes the account on the server and
        // the game is started again, as after a restart.
        static GameRun Lobby(Action<User> edit = null)
        {
            var run = new GameRun();
            Enter(run);
            if (edit != null)
            {
                GameServerApp.EditUsers(edit);
                run.Start();
                Enter(run);
            }
            return run;
        }

        static void Enter(GameRun run)
        {
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton") || Icons(run).Count > 0, 900), run.Screen);
            if (run.IsShown("GuestButton")) run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => Icons(run).Count > 0 && run.IsShown("buttonRight") || run.IsShown("buttonLeft"), 900), run.Screen);
            run.Run(30);
        }

        static T Sk<T>() => SKLoaderInstaller.DiContainer.Resolve<T>();

        static LobbyWindow Window(GameRun run) => run.Find<LobbyWindow>();

        static List<LocationsIcon> Icons(GameRun run)
        {
            var window = Window(run);
            return window == null ? new List<LocationsIcon>() : window.GetComponentsInChildren<LocationsIcon>(true).ToList();
        }

        static GameObject Child(Component root, string name) =>
            root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

        static string Text(Component root, string name) => Child(root, name).GetComponent<Text>().text;

        static void Tap(GameRun run, Component root, string name)
        {
            Assert.True(Host.Device.Tap(Child(root, name)), name);
            run.Run(2);
        }

        static T OnServer<T>(Func<User, T> read)
        {
            T value = default;
            GameServerApp.EditUsers(u => value = read(u));
            return value;
        }

        static SimpleSoundHelperKS Sound(GameRun run) => run.Find<SimpleSoundHelperKS>();

        static AudioSource[] Sources(GameRun run) => Sound(run).GetComponents<AudioSource>();

        // Browse locations.
        [Fact]
        public void Locations_browse_in_order_with_their_terms_locks_and_one_unlock_animation()
        {
            using var run = Lobby();
            var lobby = Sk<LobbyModel>();
            Assert.Equal(new[] { "Park", "Harbour", "Casino", "Coming Soon" }, lobby.Locations.Select(l => l.Dto.Name));
            var icons = Icons(run);
            Assert.Equal(new[] { "Park", "100", "180", "1", "0/3" },
                new[] { "_locationName", "_locationFee", "_locationPrize", "_unlockLevel", "_progressText" }.Select(n => Text(icons[0], n)));
            Assert.Equal("Park", lobby.CurrentLocation.Dto.Name);
            Assert.False(run.IsShown("buttonLeft"));

            run.Tap("buttonRight");
            Assert.Equal("Harbour", lobby.CurrentLocation.Dto.Name);
            Assert.True(Child(icons[1], "_lock").activeSelf);
            Assert.False(Child(icons[1], "PlayLocation").activeSelf);
            run.Tap("buttonRight");
            run.Tap("buttonRight");
            Assert.Equal("Coming Soon", lobby.CurrentLocation.Dto.Name);
            Assert.False(run.IsShown("buttonRight"));
            Tap(run, icons[3], "PlayLocation");
            Assert.StartsWith("Stay tuned", Text(Window(run), "bubbleText"));
            run.Tap("buttonLeft");
            Assert.Equal("Casino", lobby.CurrentLocation.Dto.Name);

            // Level 3 unlocks the Harbour: its animation plays on the next start, and only then.
            GameServerApp.EditUsers(u => { u.Level = 3; u.Xp = 250; });
            run.Start();
            Enter(run);
            Assert.True(run.RunUntil(() => Child(Icons(run)[1], "_unlock").activeSelf, 300));
            Assert.True(run.RunUntil(() => !Child(Icons(run)[1], "_lock").activeSelf && !Child(Icons(run)[1], "_unlock").activeSelf, 300));
            Assert.Contains("loc_2", OnServer(u => u.Custom["locationsIdsUnlockedAnimationPlayed"].ToJsonString()));
            run.Start();
            Enter(run);
            Assert.False(run.RunUntil(() => Child(Icons(run)[1], "_unlock").activeSelf, 300));
            Assert.True(Child(Icons(run)[1], "PlayLocation").activeSelf);
        }

        // Choose a ring: the window opens on the worn one; an owned one is set active on the server and shown in the lobby; a locked one can't be.
        [Fact]
        public void Ring_window_opens_on_the_worn_ring_selects_an_unlocked_one_and_refuses_a_locked_one()
        {
            using var run = Lobby(u =>
            {
                u.Inventory.Add(new InventoryEntry { ItemId = "ring_2", Amount = 1 });
                u.Inventory.Add(new InventoryEntry { ItemId = "ring_3", Amount = 1 });
                u.ActiveAvatarItemId = "ring_3";
            });
            run.Tap("_userFbIcoWithRingButton");
            run.Tap("_ringSelectionButton");
            var pets = run.Find<PetSelectionWindow>();
            Assert.True(pets.gameObject.activeInHierarchy);
            Assert.Equal(new[] { "ring_2", "ring_3", "ring_4" }, Sk<PetAvatarModel>().SelectedAvatars.Value.Select(a => a.id));
            Assert.Equal("ring_3", Sk<PetAvatarModel>().GetPetAvatarById(pets.CurrentIndex).id);
            Assert.False(Child(pets, "selectBtn").activeSelf);

            Tap(run, pets, "buttonLeft");
            Tap(run, pets, "selectBtn");
            Assert.True(run.RunUntil(() => OnServer(u => u.ActiveAvatarItemId) == "ring_2", 300));
            Assert.Equal("ring_2(Clone)", Child(Window(run), "RingAvatarHolder").transform.GetChild(0).name);

            Tap(run, pets, "buttonRight");
            Tap(run, pets, "buttonRight");
            Assert.Equal("ring_4", Sk<PetAvatarModel>().GetPetAvatarById(pets.CurrentIndex).id);
            Assert.False(Child(pets, "selectBtn").activeSelf);
            Assert.True(Child(pets, "unlockButton").activeSelf);
            Assert.Equal(0f, Child(pets, "unlockProgress").GetComponent<Image>().fillAmount);
        }

        // Player stats.
        [Fact]
        public void Stats_window_shows_the_record_the_ring_and_asks_to_connect_to_facebook()
        {
            using var run = Lobby(u =>
            {
                u.TotalMatches = 4; u.WinsCount = 3; u.WinStreak = 2; u.LongestWinStreak = 3; u.TotalWinnings = 540;
                u.TotalTimePlayed = new TimeSpan(1, 2, 5, 0); u.Custom["completedTutorialStep"] = "WelcomeBonusTutorial";
            });
            run.Tap("_userFbIcoWithRingButton");
            var stats = run.Find<PlayerStatsWindow>();
            Assert.True(stats.gameObject.activeInHierarchy);
            Assert.Equal("75%", Text(stats, "_winRatioText"));
            Assert.Equal("2", Text(stats, "_winStreakText"));
            Assert.Equal(new[] { "TOTAL GAMES WON 3", "GAMES PLAYED 4", "TOTAL WINNINGS 540", "LONGEST STREAK 3", "TIME PLAYED 1d 2h 5m" }, Rows(stats));
            Assert.Equal("BLUE RING", Text(stats, "_equipedRingNameText"));
            Assert.Single(stats.GetComponentInChildren<Assets.Scripts.View.Windows.UserRingPicHolder>().transform.Find("RingAvatarHolder").Cast<Transform>()); // the ring's picture
            Assert.Equal("Connect to FB", Text(stats, "_leaderboardText"));
            Assert.True(Child(stats, "_connectLeaderboardButton").activeSelf);

            run.Tap("_closeButton");                                                // after a won match: the server's new record
            WinMatch(run);
            BackToLobby(run);
            run.Tap("_userFbIcoWithRingButton");
            var won = OnServer(u => u.FastestWin);
            Assert.Equal(new[] { "TOTAL GAMES WON 4", "GAMES PLAYED 5", "TOTAL WINNINGS 720", "LONGEST STREAK 3",
                "TIME PLAYED 1d 2h " + OnServer(u => u.TotalTimePlayed.Minutes) + "m", "FASTEST WIN " + won.Minutes + ":" + won.Seconds.ToString("00") }, Rows(stats));
        }

        // The stats rows as shown, in order: each row's name and value.
        static string[] Rows(Component stats) => Child(stats, "Content").transform.Cast<Transform>()
            .Select(r => string.Join(" ", Host.Device.Texts(r.gameObject))).ToArray();

        // A match won from the lobby as a player wins it: the server deals every card home but the
        // king of spades, alone on the first pile; a tap sends it home. Then the result screen's
        // game-over animation, after which the rate-us check runs.
        static void WinMatch(GameRun run)
        {
            var ranks = Enumerable.Range(0, 13).Reverse().Select(r => (CardRanks)r).ToList();   // ace to king
            var suits = new[] { CardSuits.Clubs, CardSuits.Diamonds, CardSuits.Hearts, CardSuits.Spades };
            GameServerApp.NextLayout = JsonConvert.SerializeObject(new StartDeskInfo
            {
                CardsAtStock = new BaseCardInfo[0],
                CardsAtWaste = new BaseCardInfo[0],
                CardsAtFoundation = suits.Select(s => ranks.Where(r => s != CardSuits.Spades || r != CardRanks.King)
                    .Select(r => new BaseCardInfo(s, r, 0, SurprizeCardTypes.None, true)).ToList()).ToArray(),
                CardsAtTableaus = Enumerable.Range(0, 7).Select(i => new List<BaseCardInfo>(i > 0 ? new BaseCardInfo[0]
                    : new[] { new BaseCardInfo(CardSuits.Spades, CardRanks.King, 0, SurprizeCardTypes.None, true) })).ToArray(),
            });
            Tap(run, Icons(run)[0], "PlayLocation");
            run.Tap("CardView (Spades,King, None)/actionTarget", 1200);
            Assert.True(run.RunUntil(() => Sk<GameSessionModel>().GameState.Value == EGameState.GameResult, 600), run.Screen);
            run.Run(300);
        }

        // The result window's lobby button, as the player leaves the result screen.
        static void BackToLobby(GameRun run)
        {
            run.Tap("closeButton");
            Assert.True(run.RunUntil(() => Sk<GameSessionModel>().GameState.Value == EGameState.Lobby && Child(Icons(run)[0], "PlayLocation").activeInHierarchy, 600), run.Screen);
            run.Run(30);
        }

        // A player past the tutorial, one win into the Park's reward, mid-level (two wins' XP don't level up).
        static Action<User> RateUsDue(double hoursAgo) => u =>
        {
            u.Level = 2; u.Xp = 100;
            u.LocationRewardProgress["loc_1"] = 1;
            u.Custom["completedTutorialStep"] = "WelcomeBonusTutorial";
            u.Custom["LastTimeWhenRateUS"] = DateTime.UtcNow.AddHours(-hoursAgo).ToString("o");
        };

        // A match lost from the lobby: the player quits it from the game screen and confirms.
        static void LoseMatch(GameRun run)
        {
            Tap(run, Icons(run)[0], "PlayLocation");
            run.Tap("GamePlayWindow/lobbyButton", 1200);
            run.Tap("YES");
            Assert.True(run.RunUntil(() => Sk<GameSessionModel>().GameState.Value == EGameState.GameResult, 600), run.Screen);
            run.Run(300);
        }

        static void Restart(GameRun run, Action<User> edit)
        {
            GameServerApp.EditUsers(edit);
            run.Start();
            Enter(run);
        }

        // Rate-us (the rate_us feature, cooldown 24 h): it asks only after a win with reward progress once the
        // cooldown is up; "No" starts the cooldown again; once rated ("Yes") it asks again only on a new app version.
        [Fact]
        public void Rate_us_asks_after_a_win_past_its_cooldown_saves_the_answer_and_once_rated_asks_on_a_new_version()
        {
            using var run = Lobby(RateUsDue(48));
            LoseMatch(run);
            Assert.False(run.IsShown("NoButton"), "lost");
            BackToLobby(run);
            WinMatch(run);
            run.Tap("NoButton");
            Assert.True(run.RunUntil(() => DateTime.Parse(OnServer(u => (string)u.Custom["LastTimeWhenRateUS"])).ToUniversalTime() > DateTime.UtcNow.AddMinutes(-5), 300));
            BackToLobby(run);
            WinMatch(run);
            Assert.False(run.IsShown("NoButton"), "within the cooldown");
            BackToLobby(run);

            Restart(run, RateUsDue(48));
            WinMatch(run);
            run.Tap("YesButton");
            Assert.True(run.RunUntil(() => OnServer(u => (bool?)u.Custom["UserRatedUs"]) == true, 300));
            Assert.Equal(Application.version, OnServer(u => (string)u.Custom["AppVersionWhenLastRateUS"]));
            BackToLobby(run);
            WinMatch(run);
            Assert.False(run.IsShown("NoButton"), "rated at this version");

            Restart(run, u => { RateUsDue(48)(u); u.Custom["UserRatedUs"] = true; u.Custom["AppVersionWhenLastRateUS"] = "0.9"; });
            WinMatch(run);
            Assert.True(run.IsShown("NoButton"), "rated at 0.9");

            // No reward progress at the result. A won match always brings some (the server counts it
            // before the result shows), so this is the result flow's calls on a match just begun.
            Restart(run, u => { RateUsDue(48)(u); u.LocationRewardProgress.Clear(); });
            var session = Sk<GameSessionModel>();
            Tap(run, Icons(run)[0], "PlayLocation");
            Assert.True(run.RunUntil(() => session.GameState.Value == EGameState.GamePlay, 1200), run.Screen);
            Sk<MultiplayerModel>().WinnerObserver = new ReactiveProperty<string>(Sk<UsersModel>().CurrentUser.Value.UserId);
            session.SetGameState(EGameState.GameResult);
            session.NoLevelUpNotify();
            run.Run(5);
            Assert.False(run.IsShown("NoButton"), "no progress");
        }

        // Two locks: a level above the player's hides the play button; an open location whose fee
        // is above the balance sends the player to the store instead of a match.
        [Fact]
        public void A_level_lock_hides_play_and_a_fee_above_the_balance_opens_the_store()
        {
            using var run = Lobby(u =>
            {
                u.Level = 3; u.Xp = 250; u.Wallet["coins"] = 400;
                u.Custom["completedTutorialStep"] = "WelcomeBonusTutorial";
            });
            var icons = Icons(run);
            Assert.True(run.RunUntil(() => !Child(icons[1], "_lock").activeSelf && !Child(icons[1], "_unlock").activeSelf, 300));
            Assert.True(Child(icons[2], "_lock").activeSelf);
            Assert.False(Child(icons[2], "PlayLocation").activeSelf);

            Assert.Equal("Harbour", Sk<LobbyModel>().CurrentLocation.Dto.Name);
            Assert.False(run.IsShown("StoreItem0"));
            Tap(run, icons[1], "PlayLocation");
            Assert.True(run.RunUntil(() => run.IsShown("StoreItem0"), 300), run.Screen);
            Assert.Equal(EGameState.Lobby, Sk<GameSessionModel>().GameState.Value);
        }

        // Settings popup.
        [Fact]
        public void Settings_popup_sets_the_volume_kept_across_runs_and_switches_facebook()
        {
            using var run = Lobby();
            run.Tap("optionsButton");
            var popup = run.Find<InGameSettingsPopup>();
            Assert.Equal("V" + Application.version, Text(popup, "versionText"));
            Assert.True(run.RunUntil(() => Text(popup, "userIdText") == "UserID: " + Sk<UsersModel>().CurrentUser.Value.UserId, 300));

            run.Enter("soundVolumeSlider 40");
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("SoundVolume"), 3);
            Assert.All(Sources(run), s => Assert.Equal(0.4f, s.volume, 3));

            run.Tap("fbSlider");                                            // a tap flips it on
            Assert.True(run.RunUntil(() => Facebook.Unity.FB.IsLoggedIn, 300));
            Assert.True(run.RunUntil(() => Child(popup, "fbSlider").GetComponent<Slider>().interactable, 300));   // locked 3 s after the sign-in
            run.Tap("fbSlider");
            Assert.True(run.RunUntil(() => !Facebook.Unity.FB.IsLoggedIn, 300));
            Input.PressKey(KeyCode.Escape);
            Assert.True(run.RunUntil(() => !popup.gameObject.activeSelf, 60));

            run.Start();
            Enter(run);
            Assert.All(Sources(run), s => Assert.Equal(0.4f, s.volume, 3));
            run.Tap("optionsButton");
            Assert.Equal(40f, Child(run.Find<InGameSettingsPopup>(), "soundVolumeSlider").GetComponent<Slider>().value, 3);
        }

        // Sound: taps play their clips at the set volume; the music follows the game state.
        [Fact]
        public void Sound_plays_taps_and_music_by_game_state()
        {
            using var run = Lobby();
            var fx = Sources(run)[0];
            var music = Sources(run)[1];
            Assert.Equal("lobbyMusic", music.clip.name);
            Assert.True(music.isPlaying);
            run.Tap("buttonRight");
            Assert.Equal("scrollingButton", fx.lastOneShot.name);
            Assert.Equal(1f, fx.lastOneShotVolume);
            run.Tap("optionsButton");
            Assert.Equal("buttonTap", fx.lastOneShot.name);
            Input.PressKey(KeyCode.Escape);
            run.Run(30);

            run.Tap("buttonLeft");
            Tap(run, Icons(run)[0], "PlayLocation");
            Assert.True(run.RunUntil(() => Sk<GameSessionModel>().GameState.Value == EGameState.FindRoom, 120));
            Assert.False(music.isPlaying);
            Assert.True(run.RunUntil(() => Sk<GameSessionModel>().GameState.Value == EGameState.GamePlay, 1200), run.Screen);
            Assert.Equal("LocationMusic1", music.clip.name);
            Assert.True(music.isPlaying);
        }
    }
}
