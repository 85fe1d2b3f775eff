// The start: the loader, a guest or Facebook sign-in reaching the lobby, and a later run.
using Assets.Platform;
using Assets.Scripts.View.Windows.Locations;
using Facebook.Unity;
using GameServer;
using Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start as a player meets it: the loader, then the lobby as guest or with Facebook.
    public class StartTests
    {
        static readonly string ServerWallet = ((long)GameData.Load().NewUser["Wallet"]["coins"]).ToString("##,###,##0");

        static bool InLobby(GameRun run) =>
            run.Find<PlatformMain>() is PlatformMain p && p.IsLoaderDestroyed.Value && run.Find<LobbyWindow>() != null;

        [Fact]
        public void StartShowsTheLoaderOfferingGuestAndFacebook()
        {
            using var run = new GameRun();
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton") && run.IsShown("FacebookButton"), 300), run.Screen);
            // PlatformInited follows Facebook's init and the images list; the overlays hang under PlatformMain.
            Assert.True(FB.IsInitialized && run.Find<PlatformMain>().PlatformInited.Value);
            Assert.NotNull(run.Find<PlatformMain>().GetComponentInChildren<Assets.Platform.Loader.Scripts.LoaderHolder>());
            Assert.Contains("Play as guest", run.Texts("GuestButton"));
            Assert.Contains("Connect with Facebook", run.Texts("FacebookButton"));
        }

        [Fact]
        public void GuestReachesTheLobbyWithTheServersWalletAndStaysTheSameUser()
        {
            using var run = new GameRun();
            run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => InLobby(run)), run.Screen);
            Assert.Null(run.Find("GuestButton"));
            Assert.Equal(ServerWallet, run.Text("walletText"));
            string user = run.Resolve<UsersModel>().CurrUserId;
            string token = PlayerPrefs.GetString("GuestToken");
            Assert.False(string.IsNullOrEmpty(user) || string.IsNullOrEmpty(token));

            run.Start();
            run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => InLobby(run)), run.Screen);
            Assert.Equal(token, PlayerPrefs.GetString("GuestToken"));
            Assert.Equal(user, run.Resolve<UsersModel>().CurrUserId);
        }

        [Fact]
        public void FacebookSignsInReachesTheLobbyAndALaterRunContinuesWithoutATap()
        {
            using var run = new GameRun();
            run.Tap("FacebookButton");
            Assert.True(run.RunUntil(() => InLobby(run)), run.Screen);
            Assert.True(FB.IsLoggedIn);
            // The server names an account after the Facebook user only when auth/login carried its token.
            Assert.Equal("Player " + AccessToken.CurrentAccessToken.UserId.Substring(AccessToken.CurrentAccessToken.UserId.Length - 4),
                run.Resolve<UsersModel>().CurrentUser.Value.FirstName);
            string user = run.Resolve<UsersModel>().CurrUserId;
            Assert.False(string.IsNullOrEmpty(user));

            run.Start();
            Assert.True(run.RunUntil(() => InLobby(run)), run.Screen);
            Assert.Equal(user, run.Resolve<UsersModel>().CurrUserId);
        }
    }
}
