// The store (coin packs paid through billing, the notifications switch) and the bonuses (welcome, store),
// through the scenes the start builds, by taps; then the bonus timer's rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Assets.Platform.StoreComponent.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Store = Assets.Platform.StoreComponent.Scripts.Store;
using GameServer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test builds its own GameRun and drives it by taps, waiting on frames with RunUntil; the
    /// billing outcome is set through static test switches on StandardPurchasingModule, so every
    /// test starts from InLobby, which resets them.
    /// </summary>
    public class StoreAndBonusTests
    {
        // A guest in the lobby, the loader gone.
        static GameRun InLobby()
        {
            // Popups, the paid flag and the failure reason are static and outlive a test, so they
            // are reset before the run starts. Otherwise an earlier test's popup or paid switch
            // would leak into this one.
            MNPopup.Open.Clear();
            StandardPurchasingModule.TestPaid = false;
            StandardPurchasingModule.TestFailureReason = PurchaseFailureReason.PaymentDeclined;
            var run = new GameRun();
            run.Tap("GuestButton");
            // Both conditions are needed: the store button can be present while the loader still
            // covers the lobby. On failure the assertion message dumps the screen.
            Assert.True(run.RunUntil(() => run.Find<PlatformMain>().IsLoaderDestroyed.Value && run.IsShown("_storeButton")), run.Screen);
            return run;
        }

        static decimal Coins(GameRun run)
        {
            // GetProfile answers through a callback that may come frames later, so the profile is
            // polled with RunUntil rather than read at once.
            UserProfile profile = null;
            PlatformInstaller.DiContainer.Resolve<PlatformUserService>().GetProfile(p => profile = p);
            Assert.True(run.RunUntil(() => profile != null));
            return profile.Wallet["coins"];
        }

        /// <summary>
        /// Either the lobby's store button or the wallet's add-coins button opens the store. The
        /// store counts as open once its first item shows.
        /// </summary>
        static Store OpenStore(GameRun run, string button = "_storeButton")
        {
            run.Tap(button);
            Assert.True(run.RunUntil(() => run.IsShown("StoreItem0")), run.Screen);
            // Returns the one Store in the scene; closing only deactivates it, so the same object
            // serves a reopen.
            return UnityEngine.Object.FindObjectOfType<Store>();
        }

        /// <summary>
        /// All texts under the named object joined by "|", so one string checks a whole item: for
        /// example "6,000|Bag of coins|$4.99|$5.99" is the amount, the name and two prices.
        /// </summary>
        static string Label(GameRun run, string name) => string.Join("|", run.Texts(name));

        // The coin on the lobby's store button that shows a store bonus is ready.
        static GameObject LobbyBonusCoin() => UnityEngine.Object.FindObjectOfType<LobbyStoreButtonHolder>()
            .GetComponentsInChildren<Image>(true).First(i => i.name == "_bonusCoin").gameObject;

        /// <summary>
        /// Popup is never called in this file.
        /// </summary>
        static bool Popup(string title) => MNPopup.Open.Any(p => p.Title == title);

        [Fact]
        public void TheStoreListsTheCoinPacksWithPricesAndClosesBackToTheLobby()
        {
            using var run = InLobby();
            var store = OpenStore(run);

            // Items 0 to 3 exist and no item 4; item 2 is not checked here but is bought in the
            // purchase test.
            Assert.Equal("1,000|Pile of coins|$0.99", Label(run, "StoreItem0"));
            Assert.Equal("6,000|Bag of coins|$4.99|$5.99", Label(run, "StoreItem1"));
            Assert.Equal("40,000|Vault of coins|$19.99|$29.99", Label(run, "StoreItem3"));
            Assert.False(run.IsShown("StoreItem4"));
            Assert.Equal("COINS", Label(run, "Title"));

            // Closing deactivates the store rather than destroying it, and the lobby's store
            // button is back.
            run.Tap("StoreCloseButton");
            run.Run(10);
            Assert.False(store.gameObject.activeSelf);
            Assert.True(run.IsShown("_storeButton"));

            OpenStore(run, "addCoinsButton");
            Assert.True(store.gameObject.activeSelf);
        }

        // A coin pack refused by billing (declined, or cancelled by the player) leaves the wallet and is reported;
        // a paid one is credited and goes to AppsFlyer; a second one tapped while the first is fulfilled is refused.
        [Fact]
        public void ACoinPackRefusedByBillingLeavesTheWalletAndOnlyOnePaidOneRunsAtATime()
        {
            using var run = InLobby();
            OpenStore(run);
            // A guest starts with 1,000 coins.
            Assert.True(run.RunUntil(() => Label(run, "MoneyCount") == "1,000"), Label(run, "MoneyCount"));
            run.Tap("StoreItem1");
            // A declined payment shows a popup naming the failure reason.
            Assert.True(run.RunUntil(() => MNPopup.Open.Any(p => p.Message.Contains("PaymentDeclined"))));
            // Switched to a player cancel, which shows a different message.
            StandardPurchasingModule.TestFailureReason = PurchaseFailureReason.UserCancelled;
            run.Tap("StoreItem0");
            Assert.True(run.RunUntil(() => MNPopup.Open.Any(p => p.Message.Contains("You will not be charged"))));
            // Both refusals reach the server as reports.
            Assert.True(run.RunUntil(() => Reported("purchase/failed") && Reported("purchase/canceled")));
            Assert.Equal(1000, Coins(run));
            Assert.Equal("1,000", Label(run, "MoneyCount"));

            // Cleared so that the Single call below sees only this purchase.
            AppsFlyer.Calls.Clear();
            // The finally block puts the switch back, since it is static and would make later
            // tests pay.
            StandardPurchasingModule.TestPaid = true;
            try
            {
                // The first pack is tapped straight on the device and, before it is fulfilled,
                // item 2 is tapped too.
                Assert.True(Host.Device.Tap("StoreItem0"));
                run.Tap("StoreItem2");
                // 1,000 + 1,000 = 2,000: only the first pack is credited, and the 60 further
                // frames confirm item 2 never lands.
                Assert.True(run.RunUntil(() => Label(run, "MoneyCount") == "2,000"), Label(run, "MoneyCount"));
                run.Run(60);
                Assert.Equal(2000, Coins(run));
                // The refused second purchase is reported as purchase/error.
                Assert.True(run.RunUntil(() => Reported("purchase/error")));
                // Exactly one rich event, the af_purchase for the credited pack.
                var (_, args) = AppsFlyer.Calls.Single(c => c.Method == "trackRichEvent");
                Assert.Equal("af_purchase", args[0]);
                var values = (Dictionary<string, string>)args[1];
                Assert.Equal(("coins_1", "USD", "Coins"), (values["af_content_id"], values["af_currency"], values["af_content_type"]));

                run.Tap("StoreItem1");                                              // the lock released once the first is done
                // 2,000 + 6,000 for the Bag of coins = 8,000.
                Assert.True(run.RunUntil(() => Label(run, "MoneyCount") == "8,000"), Label(run, "MoneyCount"));
                Assert.Equal(8000, Coins(run));
            }
            finally { StandardPurchasingModule.TestPaid = false; }
        }

        /// <summary>
        /// Matches any server report whose text contains the name.
        /// </summary>
        static bool Reported(string name) => GameServerApp.Reports.Any(r => r.Text.Contains(name));

        [Fact]
        public void TheNotificationsSwitchInTheStoreSetsTheUsersSetting()
        {
            using var run = InLobby();
            OpenStore(run);
            var toggle = run.Find("NotificationsToggle").GetComponent<Toggle>();
            // The switch starts on for a new guest.
            Assert.True(toggle.isOn);

            run.Tap("NotificationsToggle");
            // Each tap must reach the server's profile, not just flip the toggle.
            Assert.True(run.RunUntil(() => !NotificationsAllowed(run).Value));
            run.Tap("NotificationsToggle");
            Assert.True(run.RunUntil(() => NotificationsAllowed(run).Value));
        }

        static bool? NotificationsAllowed(GameRun run)
        {
            UserProfile profile = null;
            PlatformInstaller.DiContainer.Resolve<PlatformUserService>().GetProfile(p => profile = p);
            run.RunUntil(() => profile != null);
            // Null when no profile arrived, because the RunUntil above is not asserted; the
            // caller's .Value then throws.
            return profile?.IsNotificationsAllowed;
        }

        [Fact]
        public void TheWelcomeBonusPopupShowsAfterTheLoaderAndCollectsItsCoins()
        {
            using var run = InLobby();
            // The welcome popup opens by itself once the lobby is up, offering 500 coins.
            Assert.True(run.RunUntil(() => run.IsShown("WelcomeCollectButton")), run.Screen);
            Assert.Contains("500", run.Texts("Popup"));

            run.Tap("WelcomeCollectButton");
            Assert.True(run.RunUntil(() => !run.IsShown("WelcomeCollectButton"), 150));
            // 1,000 + 500 = 1,500, on the server and in the lobby's wallet text.
            Assert.Equal(1500, Coins(run));
            Assert.True(run.RunUntil(() => run.Text("walletText") == "1,500", 150), run.Screen);
        }

        [Fact]
        public void TheStoreBonusShowsReadyIsCollectedAndThenWaitsForItsNextTime()
        {
            using var run = InLobby();
            // Found once; the same coin object is watched through the whole test.
            var lobbyCoin = LobbyBonusCoin();
            Assert.True(run.RunUntil(() => lobbyCoin.activeSelf));
            OpenStore(run);
            // The ready store bonus offers 200 coins.
            Assert.True(run.RunUntil(() => Label(run, "currentBonusValue") == "200"));
            Assert.Equal("Free coins", Label(run, "currentBonusText"));

            run.Tap("StoreBonusCollectButton");
            // 1,000 + 200 = 1,200.
            Assert.True(run.RunUntil(() => Label(run, "MoneyCount") == "1,200"), Label(run, "MoneyCount"));
            // Collecting starts the next wait at once, and the lobby's coin goes out.
            Assert.StartsWith("3:59:", Label(run, "nextBonusTimer"));
            Assert.False(lobbyCoin.activeSelf);

            // A second tap while it waits collects nothing.
            Assert.False(run.Find("StoreBonusCollectButton").GetComponent<Button>().interactable);
            run.Tap("StoreBonusCollectButton");
            run.Run(60);
            // The wallet stays at 1,200.
            Assert.Equal(1200, Coins(run));
        }

        [Fact]
        public void ElapsedTimeRunsDownTheCooldownFirstThenTheTimerAndLeftoversUnderHalfASecondCountAsDone()
        {
            // A 10 s cooldown then a 20 s timer; during cooldown the bonus is not shown in the
            // store.
            var bonus = new UserBonus { Cooldown = TimeSpan.FromSeconds(10), Timer = TimeSpan.FromSeconds(20) };
            Assert.False(bonus.IsReadyToBeShownInStore());

            // 15 s elapsed: the cooldown takes 10 and drops to 0, the other 5 come off the timer,
            // 20 - 5 = 15.
            bonus.UpdateBonusCorrespondToTime(Time.realtimeSinceStartup - 15f);
            Assert.Equal(0, bonus.Cooldown.TotalSeconds);
            Assert.Equal(15, bonus.Timer.TotalSeconds, 2);
            // With only the timer left it is shown, waiting and not collectable.
            Assert.True(bonus.IsReadyToBeShownInStore() && bonus.IsInWaitMode() && !bonus.IsReadyToCollection());

            // A further 14.6 s leaves 0.4 s on the timer, under half a second, so it counts as
            // collectable with 0 seconds to collect.
            bonus.UpdateBonusCorrespondToTime(Time.realtimeSinceStartup - 14.6f);
            Assert.True(bonus.IsReadyToCollection());
            Assert.Equal(0, bonus.SecondsToCollect());
        }

        [Fact]
        public void AWaitingBonusIsFetchedAgainWhenItsTimeIsUpAndShowsReady()
        {
            using var run = InLobby();
            var manager = PlatformInstaller.DiContainer.Resolve<BonusManager>();
            // The "store" subscription follows the bonus of that client type held by the manager.
            var store = manager.SubscribeByBonusTypeClientId("store");
            Assert.True(run.RunUntil(() => store.IsBonusAvailable));

            var waiting = new UserBonus { BonusId = "bonus_store", BonusTypeClientId = "store", StoreTypeId = "lobby_coins", Timer = TimeSpan.FromSeconds(3),
                Items = new[] { new CountableItem { ItemId = "coins", Amount = 200 } } };
            // Forcing a bonus with a 3 s timer replaces the ready one at once: unavailable, 3 s
            // left, no lobby coin.
            manager.ForceUpdateBonuses(new List<UserBonus> { waiting });
            Assert.False(store.IsBonusAvailable);
            Assert.Equal(3, store.LeftTime);
            Assert.False(LobbyBonusCoin().activeSelf);

            // 3.5 s later the manager asks the server again, which has it ready.
            run.Run(90);
            // Right after the timer runs out the bonus is still not available; it turns ready only
            // when the refetch answers, within the next 60 frames.
            Assert.False(store.IsBonusAvailable);
            Assert.True(run.RunUntil(() => store.IsBonusAvailable, 60));
            Assert.True(LobbyBonusCoin().activeSelf);
        }
    }
}
