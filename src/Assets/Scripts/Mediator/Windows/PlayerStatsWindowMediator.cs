/*
 * Fills the player stats window with the current user's results and keeps its leaderboard line in
 * step with leaderboard updates. The constructor wires the Facebook connect and close buttons for
 * the mediator's whole lifetime. The leaderboard handler is attached only while the window is
 * shown. Each refresh reads the current user and avatar once, rebuilds the stats list in
 * PlayerStatsWindowModel, and tells the view how many rows to draw. The leaderboard text depends
 * on the Facebook login state.
 */
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.PlayerStats.Scripts;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows.PlayerStats;
using Assets.Scripts.WebApi.Models;
using Model;
using System;
using UniRx;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Mediator.Windows
{
    public class PlayerStatsWindowMediator : PlayerStatsWindowMediatorBase<SkUserProfile, SkCustomSettings, PlayerStatsWindow>
    {
        [Inject]
        private PetAvatarModel _petAvatarModel;

        [Inject]
        private PlayerStatsWindowModel _playerStatsWindowModel;

        [Inject]
        private FaceBook _facebook;

        [Inject]
        private LeaderBoard _leaderboard;

        public PlayerStatsWindowMediator(UsersModel usersModel, PlayerStatsWindow playerStatsWindow, string currencyKey = "") : base(usersModel, playerStatsWindow, currencyKey)
        {
            // An empty or null key falls back to "coins", replacing whatever the base constructor
            // stored for it.
            if (string.IsNullOrEmpty(currencyKey))
            {
                _currencyKey = "coins";
            }
            // These view handlers stay attached until Dispose, including while the window is
            // hidden.
            _view.OnConnectToFBClicked += FBConnect_ButtonClicked;
            _view.CloseClicked += _view_CloseClicked;
        }

        private void Leaderboard_OnUpdatedEventHandler()
        {
            // The position is written only when the default leaderboard exists, but UpdateView
            // then sets the leaderboard text again based on Facebook login, so that rule decides
            // what finally shows.
            if (_leaderboard.IsDefaultLeaderBoardAvailable)
            {
                _view.SetLeaderboardText(_leaderboard.DefaultLeaderBoard.UserScore.Position.ToString());
            }

            UpdateView();
        }

        private void FBConnect_ButtonClicked(object sender, EventArgs e)
        {
            // A click while already logged in does nothing.
            if (!_facebook.IsLoggedIn)
            {
                _facebook.ShowConnectToFaceBookPopup();
            }
        }

        public override void ShowView()
        {
            base.ShowView();
            // The handler is attached after the base show, so updates refresh the window only
            // while it is open; HideView, the close button and Dispose each remove it again.
            _leaderboard.OnUpdatedEvent += Leaderboard_OnUpdatedEventHandler;
            UpdateView();
        }

        public override void HideView()
        {
            base.HideView();
            _leaderboard.OnUpdatedEvent -= Leaderboard_OnUpdatedEventHandler;
        }

        public override void Dispose()
        {
            base.Dispose();
            _view.OnConnectToFBClicked -= FBConnect_ButtonClicked;
            _leaderboard.OnUpdatedEvent -= Leaderboard_OnUpdatedEventHandler;
            _view.CloseClicked -= _view_CloseClicked;
        }

        private void UpdateView()
        {
            // First() takes the first non-null user and then completes, so each UpdateView call
            // reads the profile once rather than keeping a live subscription. Win percentage: 7
            // wins out of 20 matches gives 0.35, and zero matches gives 0 instead of dividing by
            // zero.
            _userModelReactive.CurrentUser.Where(u => u != null).First().
                Subscribe(user =>
                        {
                            //WIN PERCENTAGE
                            _view.SetWinPercentage(user.Progress.Elo.TotalMatches > 0 ? (float)user.Progress.Elo.WinsCount / user.Progress.Elo.TotalMatches : 0);

                            //WIN STREAK

                            _view.SetWinStreak(user.WinStreak);

                            // Clearing first stops repeated refreshes from stacking duplicate
                            // rows, and SetupList at the end receives the final row count.
                            _playerStatsWindowModel.ResetList();
                            _playerStatsWindowModel.AddItem(new PlayerStatsListItemInfo { Name = "TOTAL GAMES WON", Value = user.Progress.Elo.WinsCount.ToString() });
                            _playerStatsWindowModel.AddItem(new PlayerStatsListItemInfo { Name = "GAMES PLAYED", Value = user.Progress.Elo.TotalMatches.ToString() });
                            //TOTAL WINIGS
                            _playerStatsWindowModel.AddItem(new PlayerStatsListItemInfo { Name = "TOTAL WINNINGS", Value = Platform.Common.TextTools.LongToStr(user.TotalWinnings, true) });
                            _playerStatsWindowModel.AddItem(new PlayerStatsListItemInfo { Name = "LONGEST STREAK", Value = TextTools.LongToStr(user.LongestWinStreak, true) });
                            var ts = user.TotalTimePlayed;
                            // Days and hours appear only when non-zero, but minutes always do: 1
                            // day, 0 hours and 5 minutes gives "1d 5m", and under a minute gives
                            // "0m".
                            _playerStatsWindowModel.AddItem(new PlayerStatsListItemInfo { Name = "TIME PLAYED", Value = (ts.Days > 0 ? ts.Days + "d " : string.Empty) + (ts.Hours > 0 ? ts.Hours + "h " : string.Empty) + ts.Minutes + "m"});
                            var ts2 = user.FastestWin;
                            // The row is left out when the value is zero or TimeSpan.MaxValue.
                            // Seconds are padded to two digits, so 2 minutes 7 seconds shows as
                            // "2:07".
                            if (ts2 < TimeSpan.MaxValue && ts2.TotalSeconds > 0)
                            {
                                _playerStatsWindowModel.AddItem(new PlayerStatsListItemInfo { Name = "FASTEST WIN", Value = ts2.Minutes + ":" + (ts2.Seconds <10 ?"0"+ ts2.Seconds : ts2.Seconds.ToString()) });
                            }
                            _view.SetupList(_playerStatsWindowModel.GetItemsCount());
                        });

            // This uses the same one-shot pattern for the ring: the first non-null avatar is
            // applied and the subscription ends.
            this._petAvatarModel.CurrentAvatar.Where(a => a != null).First().
                Subscribe(ring =>
                {
                    _view.SetRing(ring.AvatarToCmsMap, ring.name);
                });

            if (_facebook.IsLoggedIn)
            { 
                _view.SetLeaderboardText(_leaderboard.DefaultLeaderBoard.UserScore.Position.ToString());
            }
            else
            {
                // The true flag goes with the prompt text shown to players who are not logged in.
                _view.SetLeaderboardText("Connect to FB", true);
            }

        }

        private void _view_CloseClicked(object sender, EventArgs e)
        {
            _view.HideWithAnimation();
            // Closing detaches the leaderboard handler as well, so a hidden window is not
            // refreshed by leaderboard updates.
            _leaderboard.OnUpdatedEvent -= Leaderboard_OnUpdatedEventHandler;
        }
    }
}
