// Leaderboards, the contest prize and Facebook (sign-in, friends invited and joined), through the scenes the
// start builds, by taps; then the invites' blocks of 50.
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.PlayerStats.Scripts;
using Facebook.Unity;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every fact but the last builds its own GameRun and drives it by taps and waits; the last
    /// calls FaceBook.InviteFriends directly and checks only what lands in FB.Sent.
    /// </summary>
    public class SocialTests
    {
        /// <summary>
        /// The expression body resolves the leaderboard from the container on every read, so no
        /// helper keeps a reference taken before a login or logout.
        /// </summary>
        static LeaderBoard Board => PlatformInstaller.DiContainer.Resolve<LeaderBoard>();

        /// <summary>
        /// PlayerId is the id on the player's own leaderboard entry, so it changes with the
        /// account; LogInAndOutWithFacebook compares it before and after logout.
        /// </summary>
        static string PlayerId => Board.DefaultLeaderBoard.UserScore.UserId;

        // Plays as guest until the lobby has its leaderboard.
        static void EnterLobby(GameRun run)
        {
            run.Tap("GuestButton", 900);
            // Both conditions must hold: later helpers read PlayerId through the leaderboard and
            // Wallet through walletText.
            Assert.True(run.RunUntil(() => Board.IsDefaultLeaderBoardAvailable && run.IsShown("walletText"), 3000), run.Screen);
        }

        // From the lobby's badge: connect, then log in on the connect popup.
        static void LogInFromBadge(GameRun run)
        {
            run.Tap("ConnectToFBButton");
            run.Tap("LoginWithFacebookButton");
            // Waiting for the popup to close as well keeps the next tap from landing on it.
            Assert.True(run.RunUntil(() => run.IsShown("YouPlacePanel") && !run.IsShown("ConnectToFBPopup"), 900), run.Screen);
        }

        /// <summary>
        /// Wallet keeps only the digits of the first walletText string, so "12,500" parses as 12500
        /// whatever separators the label uses.
        /// </summary>
        static long Wallet(GameRun run) => long.Parse(new string(run.Texts("walletText")[0].Where(char.IsDigit).ToArray()));

        /// <summary>
        /// Each text may match a different string of the element, and matching is by substring, so
        /// "1" also matches "10" or "6,001"; with no texts only visibility is checked.
        /// </summary>
        static bool Shows(GameRun run, string name, params string[] texts) =>
            run.IsShown(name) && texts.All(t => run.Texts(name).Any(s => s.Contains(t)));

        // The player tops every contest and the contests end: the next poll (within a minute) brings the prize.
        static void WinContest(GameRun run)
        {
            GameServerApp.AddScore(PlayerId, null, 6000);
            GameServerApp.EndContests();
            // The limit, 65 * 30 = 1950, is the longest wait in this class because it covers a
            // server poll rather than a tap.
            Assert.True(run.RunUntil(() => Shows(run, "WinLostPopup", "YOUR PLACE: 1"), 65 * 30), run.Screen);
        }

        [Fact]
        public void LeaderboardBadgeAndTopList()
        {
            using var run = new GameRun();
            EnterLobby(run);
            // While logged out, the lobby shows the connect panel where the place badge would be.
            Assert.True(run.IsShown("ConnectToFBPanel"));
            run.Tap("LeaderboardButton");
            Assert.True(run.IsShown("ConnectToFBPopup") && !run.IsShown("TopListView"), run.Screen);
            run.Tap("LoginWithFacebookButton");
            // The badge shows place 4 before the player scores anything.
            Assert.True(run.RunUntil(() => Shows(run, "YouPlacePanel", "4"), 900), run.Screen);

            // Polling: the player's new score shows within a minute; the badge alternates with the time left.
            GameServerApp.AddScore(PlayerId, null, 6000);
            Assert.True(run.RunUntil(() => Shows(run, "YouPlacePanel", "1"), 65 * 30), run.Screen);
            // The place panel and the timer alternate, so this waits for a moment when the timer
            // is up and the place is hidden.
            Assert.True(run.RunUntil(() => run.IsShown("TimerPanel") && !run.IsShown("YouPlacePanel"), 35 * 30), run.Screen);
            Assert.Contains(run.Texts("TimerPanel"), t => t.Any(char.IsDigit));

            run.Tap("LeaderboardButton");
            Assert.True(run.RunUntil(() => Shows(run, "ScoresList", "Anna", "Boris", "Chen"), 60), run.Screen);
            // The player's row must show place 1 and a text containing "6", which comes from the
            // 6000 points just added.
            Assert.True(Shows(run, "PlayerScoreRow", "1", "6"), run.Screen);
            run.Tap("ViewPrizesButton");
            Assert.True(run.RunUntil(() => run.IsShown("PrizesContent") && Shows(run, "PrizesList", "1ST PLACE", "2ND PLACE", "3RD PLACE"), 60), run.Screen);
            // Any exception the run recorded fails the test, even though every screen check
            // passed.
            Assert.Empty(run.Exceptions);
        }

        // With the share toggle on: the prize is collected, the popup closes and the win is shared to the feed.
        [Fact]
        public void ContestWonPrizeIsCollectedAndShared()
        {
            using var run = new GameRun();
            EnterLobby(run);
            WinContest(run);
            // The wallet is read only after the prize popup is up, so the 5000 checked below is
            // the prize and nothing earlier.
            long before = Wallet(run);
            run.Tap("ShareWinToggle");
            run.Tap("CollectPrizeButton");
            Assert.True(run.RunUntil(() => Wallet(run) == before + 5000, 300), run.Screen);
            Assert.True(run.RunUntil(() => !run.IsShown("WinLostPopup"), 60));
            // Single also requires exactly one feed share, so collecting twice or sharing twice
            // would fail here.
            Assert.EndsWith("fb_redirect/web_app_share", (string)FB.Sent.Single(s => (string)s["kind"] == "feedShare")["link"]);
        }

        [Fact]
        public void LogInAndOutWithFacebook()
        {
            using var run = new GameRun();
            EnterLobby(run);
            // The guest id is kept so that logout can be shown to produce a different account.
            string guestId = PlayerId;
            LogInFromBadge(run);
            string fbId = AccessToken.CurrentAccessToken.UserId;
            // auth/login ran again with the token: the lobby shows the Facebook account's name and picture.
            Assert.True(run.RunUntil(() => Board.DefaultLeaderBoard.UserScore.UserName == "Player " + fbId.Substring(fbId.Length - 4), 300));
            var icon = run.Find<PlayerFbIcon>();
            // The private field _avatarUrl is read by reflection, so renaming it breaks this line;
            // the URL must end with the account id after login.
            Assert.EndsWith("users/avatar/" + PlayerId, (string)typeof(PlayerFbIcon).GetField("_avatarUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(icon));
            run.Tap("_userFbIcoWithRingButton");
            Assert.True(run.RunUntil(() => Shows(run, "_playerNameText", "PLAYER " + fbId.Substring(fbId.Length - 4)), 120), run.Screen);

            // Logging out in the settings: auth/FacebookLogout, then a guest login gives a new guest account.
            run.Tap("optionsButton");
            Assert.True(run.RunUntil(() => run.IsShown("fbSlider"), 120), run.Screen);
            // Setting fbSlider to 0 is the logout step; everything after it is checked through FB
            // and the leaderboard.
            run.Enter("fbSlider 0");
            Assert.True(run.RunUntil(() => !FB.IsLoggedIn && Board.DefaultLeaderBoard.UserScore.UserName.StartsWith("Guest"), 600), run.Screen);
            Assert.NotEqual(guestId, PlayerId);
            Assert.True(run.RunUntil(() => run.IsShown("ConnectToFBPanel"), 120));
        }

        // The filter (any case, any part of the name) and "select all" act on the friends shown; a hidden
        // friend keeps his selection and is invited; the popup opened again keeps the filter.
        [Fact]
        public void InviteFriendsFilterSelectAndSend()
        {
            using var run = new GameRun();
            EnterLobby(run);
            LogInFromBadge(run);
            run.Tap("InviteFriendsPopupButton");
            Assert.True(run.RunUntil(() => Shows(run, "FriendsList", "Anna Berg", "Ben Carter", "Clara Diaz"), 300), run.Screen);
            // All three friends start selected; the expected text includes the rich-text closing
            // tag because the count is matched as raw text.
            Assert.True(Shows(run, "SelectedFriends", "3 / </color>3"), run.Screen);

            run.Tap("SelectAllToggle");
            Assert.True(Shows(run, "SelectedFriends", "0 / </color>3"), run.Screen);
            run.Enter("SearchBar = BEN");
            // The filter "BEN" matches "Ben Carter", so matching ignores case; Names drops labels
            // without a space.
            Assert.Equal(new[] { "Ben Carter" }, Names(run));
            // With the filter applied exactly one toggle remains, and Single fails if the filter
            // left more.
            Assert.True(Host.Device.Tap(run.Find("FriendsList").GetComponentsInChildren<Toggle>().Single().gameObject));
            run.Enter("SearchBar = diaz");
            run.Tap("SelectAllToggle");
            // Select-all now acts only on Clara, and the count shows 1 / 1 for the visible list,
            // while Ben stays selected out of sight.
            Assert.True(Shows(run, "SelectedFriends", "1 / </color>1"), run.Screen);
            run.Tap("InviteButton");
            Assert.True(run.RunUntil(() => FB.Sent.Any(s => (string)s["kind"] == "appRequest"), 120));
            var request = FB.Sent.Single(s => (string)s["kind"] == "appRequest");
            // Both the hidden and the visible selection go out in one request, in this order.
            Assert.Equal(new[] { "100000000000102", "100000000000103" }, (List<string>)request["to"]);
            var data = JObject.Parse((string)request["data"]);
            Assert.Equal("invite_friend", (string)data["message"]);
            Assert.Equal(PlayerId, (string)data["value"]);

            run.Tap("CloseInviteFriendsButton");
            // Running 30 steps lets the popup finish closing before it is opened again.
            run.Run(30);
            run.Tap("InviteFriendsPopupButton");
            Assert.True(run.RunUntil(() => Shows(run, "SelectedFriends", "1 / </color>1"), 300), run.Screen);
            Assert.Equal(new[] { "Clara Diaz" }, Names(run));

            // The lobby's own invite button: the request's data carries the sender's Facebook id.
            run.Tap("CloseInviteFriendsButton");
            run.Run(30);
            run.Tap("_inviteFriendsButton");
            // Last picks the newest request, because the popup's request is still in FB.Sent; no
            // wait precedes it, so the lobby button must send on the tap itself.
            var lobbyRequest = FB.Sent.Last(s => (string)s["kind"] == "appRequest");
            Assert.Equal(AccessToken.CurrentAccessToken.UserId, (string)JObject.Parse((string)lobbyRequest["data"])["fid"]);
        }

        /// <summary>
        /// Full names contain a space, which keeps other list labels out of the comparison.
        /// </summary>
        static string[] Names(GameRun run) => run.Texts("FriendsList").Where(t => t.Contains(" ")).ToArray();

        [Fact]
        public void JoinedFriendsAreClaimed()
        {
            using var run = new GameRun();
            // Logging in with Facebook on the loader: the account's messages hold two joined friends.
            run.Tap("FacebookButton", 900);
            Assert.True(run.RunUntil(() => Board.IsDefaultLeaderBoardAvailable && run.IsShown("walletText"), 3000), run.Screen);
            // Two joined friends are listed with 250 each, so the claim below adds 2 × 250 = 500.
            Assert.True(run.RunUntil(() => Shows(run, "FBJoinedFriendsView", "Alice", "Bob", "2", "250"), 300), run.Screen);
            long before = Wallet(run);
            // The claim button becomes interactable only after a delay, so tapping too early would
            // do nothing.
            Assert.True(run.RunUntil(() => run.Find("ClaimFriendsBonusButton").GetComponent<Button>().interactable, 150));
            run.Tap("ClaimFriendsBonusButton");
            Assert.True(run.RunUntil(() => Wallet(run) == before + 500, 300), run.Screen);
            Assert.True(run.RunUntil(() => !run.IsShown("JoinedFriends"), 120));
        }

        [Fact]
        public void LoggedOutSocialButtonsAskToConnect()
        {
            using var run = new GameRun();
            EnterLobby(run);
            // Each button is tried in turn, and the popup is closed before the next one so that
            // every button opens it afresh.
            foreach (var button in new[] { "LeaderboardButton", "LeaderboardBadgeButton", "InviteFriendsPopupButton" })
            {
                run.Tap(button);
                Assert.True(run.IsShown("ConnectToFBPopup"), button + "\n" + run.Screen);
                run.Tap("CloseConnectToFBButton");
                Assert.True(run.RunUntil(() => !run.IsShown("ConnectToFBPopup"), 60));
            }
            Assert.False(run.IsShown("TopListView") || run.IsShown("InviteFriendsContent"));
            // None of the logged-out taps may send anything through FB.
            Assert.Empty(FB.Sent);
        }

        [Fact]
        public void InvitesGoInBlocksOfFifty()
        {
            // The exact counts below rely on FB.Sent holding only this test's requests.
            FB.ResetStandIn();
            var ids = Enumerable.Range(0, 120).Select(i => "id" + i).ToList();
            new FaceBook().InviteFriends(ids, "Join", "{\"message\":\"invite_friend\"}");
            // The 120 ids split into blocks of 50, 50 and 20.
            Assert.Equal(new[] { 50, 50, 20 }, FB.Sent.Select(s => ((List<string>)s["to"]).Count).ToArray());
            // The third block starts at id100 (2 × 50), so the ids stay in order across blocks.
            Assert.Equal("id100", ((List<string>)FB.Sent[2]["to"])[0]);
            Assert.All(FB.Sent, s => Assert.Equal("{\"message\":\"invite_friend\"}", s["data"]));
            new FaceBook().InviteFriends(new List<string>(), "Join", "");
            // An empty list sends no request, so the count stays at 3.
            Assert.Equal(3, FB.Sent.Count);
        }
    }
}
