/*
 * Drives the end-of-match result window. It forwards the window's button events to listeners. When
 * the session state becomes GameResult it fills and shows the window, and it hides the window when
 * the state moves on. Names, pictures, avatar icons, win labels and the location reward are read
 * at that moment from the user, avatar, multiplayer and lobby models. GoToResultScreen plays a
 * one-second end animation and then reports that it has finished. AnimateGameOverOnResultScreen
 * and ShowLevelUp then play scores, prize and reward progress, using the level models given to
 * SetUserModels. Escape acts as the lobby button outside tutorials.
 */
using System;
using System.Linq;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.WebApi.Models;
using Mediator;
using Model;
using UniRx;
using UnityEngine;
using View;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models;
using Assets.Scripts;

namespace Mediator
{
	public class GameResultWindowMediator : RuntimeMediator<GameResultWindow>
    {
		private PetAvatarModel _petAvatarModel;
        private GameSessionModel _sessionModel;
        /// <summary>
        /// Filled only when a MultiplayerModel is bound through BindModel; the winner, opponent id,
        /// scores and prize are all read from it.
        /// </summary>
        private MultiplayerModel _multiplayer = null;
        private TutorialModel _tutorialModel;
        private UsersModel _users;
        private UserLevelModel _currentUserLevelModel;
        /// <summary>
        /// Passed together with _currentUserLevelModel to ResetVisuals and
        /// PlayGameOverAnimationSequence.
        /// </summary>
        private UserLevelModel _beforeMatchUserLevelModel;
        private SimpleSoundHelperKS _soundHelper;

        private LobbyModel LobbyModel;
        
        public GameResultWindowMediator(GameResultWindow view, GameSessionModel model) : base(view)
        {
            _sessionModel = model;
        }

		/// <summary>
		/// Each accessor hands the handler straight to the matching view event, so removal must use
		/// the same delegate that was added.
		/// </summary>
		public event System.Action OnPlayClicked
        {
            add { View.OnPlayBtnClicked += value; }
            remove { View.OnPlayBtnClicked -= value; }
        }

        public event System.Action OnLobbyClicked
        {
            add { View.OnLobbyBtnClicked += value; }
            remove { View.OnLobbyBtnClicked -= value; }
        }

        public event System.Action OnUnlockedRingClimed
        {
            add { View.OnUnlockedRingClimed += value; }
            remove { View.OnUnlockedRingClimed -= value; }
        }

        public event System.Action OnShow
        {
            add { View.OnShow += value; }
            remove { View.OnShow -= value; }
        }

        public void SetUserModels(UserLevelModel currentUserLevelModel, UserLevelModel beforeMatchUserLevelModel)
        {
            _currentUserLevelModel = currentUserLevelModel;
            _beforeMatchUserLevelModel = beforeMatchUserLevelModel;
        }

        /// <summary>
        /// Keeps the base binding and also captures the multiplayer model; other model types go
        /// only to the base.
        /// </summary>
        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is MultiplayerModel)
                _multiplayer = model as MultiplayerModel;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Skip(1) drops the value a reactive property emits on subscribe, so the window reacts
            // only to later state changes; the subscription is disposed with the mediator.
            DisposeAtDestroy(_sessionModel.GameState.Skip(1).Subscribe(_ => GameStateUpdated(null)));

            _soundHelper = SKLoaderInstaller.DiContainer.Resolve <SimpleSoundHelperKS>();

            // The reward-progress subscription is set up only if the lobby model is already
            // present at start.
            if (LobbyModel != null)
            {
                DisposeAtDestroy(LobbyModel.CurrentLocationObservable.Where(l => l != null).Subscribe(l =>
                    {
                        if (_users != null &&
                            _users.CurrentUser != null &&
                            _users.CurrentUser.Value != null &&
                            l != null && l.Dto != null)
                        {
                            int rewardProgress = _users.CurrentUser.Value.GetLocationRewardProgressBy(l.Dto.Id);
                            var reward = LobbyModel.CurrentLocation.Dto.Rewards.FirstOrDefault();

                            // An already owned reward avatar shows progress as full: with
                            // RewardsWinningsCount 5 and stored progress 2, owning the first
                            // reward's avatar makes the view receive 5.
                            if (reward != null &&
                                _petAvatarModel != null &&
                                _petAvatarModel.AllAvatars != null && _petAvatarModel.AllAvatars.Value != null &&
                                _petAvatarModel.AllAvatars.Value.Any(a => a != null && a.isInInventory && a.id == reward.ItemId))
                            {
                                rewardProgress = LobbyModel.CurrentLocation.Dto.RewardsWinningsCount;
                            }

                            View.SetLocationRewardState(rewardProgress);
                        }
                    }));
            }

            // Polls every frame for Escape. The press is ignored during any tutorial step or while
            // the window is hidden; otherwise it plays the tap sound and fires the lobby button as
            // if it were clicked.
            DisposeAtDestroy(Observable.EveryUpdate().Where(_ => (Input.GetKeyDown(KeyCode.Escape))).Subscribe(x =>
            {
                if (_tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.None) return;
                if (!View.isActiveAndEnabled) return;
                _soundHelper.PlayButtonTap();
                View.InvokeOnLobbyBtn();
            }));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void GameStateUpdated(ModelChangedEventArgs obj)
        {
            // A hidden window is filled and shown on entering GameResult, while an already visible
            // one is left as it is. Any other state hides a visible window.
            if (!View.isActiveAndEnabled && _sessionModel.GameState.Value == EGameState.GameResult)
            {
				var winner = _multiplayer.WinnerObserver.Value;

				// currentUser and opponent are reactive values whose current Value is read once
				// here.
				var currentUser = _users.GetUserById(_sessionModel.MyUser.Value);
				var opponent = _users.GetUserById(_multiplayer.MyUser.OpponentId);

				View.SetPlayerName("You");
				if (_petAvatarModel.CurrentAvatar.Value != null)
					View.SetPlayerIcon(_petAvatarModel.CurrentAvatar.Value.AvatarToCmsMap);
				View.SetPlayerFbImage(currentUser.Value.UserPicUrl());

				// Only the first reward of the current location is shown; with none, the reward
				// slot is hidden.
				var reward = LobbyModel.CurrentLocation.Dto.Rewards.FirstOrDefault();

				if (reward != null)
				{
					var rewardId = reward.ItemId;
					var rewardPetInfo = _petAvatarModel.FindPetAvatarById(rewardId);
					View.SetLocationReward(rewardPetInfo.AvatarToCmsMap, LobbyModel.CurrentLocationObservable.Value.Dto.Position);
				}
				else
				{
					View.HideLocationReward();
				}

				// Sets the icon again once the first non-null avatar arrives; First() ends the
				// stream after that value, so later avatar changes are not applied here.
				_petAvatarModel.CurrentAvatar.Where(a => a != null).First().Subscribe(avatar =>
				{
					View.SetPlayerIcon(avatar.AvatarToCmsMap);
				});

				View.SetOpponentName(opponent.Value.FirstName);
				View.SetOpponentIcon(opponent.Value.ActiveAvatarItemId);
				View.SetOpponentFbImage(opponent.Value.UserPicUrl());

				// Any winner value other than the local user's id marks the opponent as the
				// winner.
				if (_sessionModel.MyUser.Value == winner) 
				{
					View.SetPlayerWinLabel(true);
					View.SetOpponentWinlabel(false);
				}
				else
				{
					View.SetPlayerWinLabel(false);
					View.SetOpponentWinlabel(true);
				}

                View.Show();

                View.ScaleOut();

				// ResetVisuals runs after the window is shown, and only when the current location
				// and its data exist.
				if (LobbyModel != null &&
                    LobbyModel.CurrentLocation != null && LobbyModel.CurrentLocation.Dto != null)
				{
					View.ResetVisuals(LobbyModel.CurrentLocation.Dto.RewardsWinningsCount, _currentUserLevelModel, 
                                      _beforeMatchUserLevelModel);
				}
			}
			else if (View.isActiveAndEnabled && _sessionModel.GameState.Value != EGameState.GameResult)
			{
				View.Hide();
			}
        }

        public void AnimateGameOverOnResultScreen(System.Action onComplete = null)
        {
            // Read before the checks; the prize passed on is the location's first WinPrize amount
            // for a win and 0 otherwise.
            var winner = _multiplayer.WinnerObserver.Value;

            // If the user or the current location data is missing, no animation plays and
            // onComplete is never invoked.
            if (_users != null &&
                _users.CurrentUser != null &&
                _users.CurrentUser.Value != null &&
                LobbyModel != null && LobbyModel.CurrentLocation != null && LobbyModel.CurrentLocation.Dto != null)
            {
                int rewardProgress = _users.CurrentUser.Value.GetLocationRewardProgressBy(LobbyModel.CurrentLocation.Dto.Id);

                int winSize = LobbyModel.CurrentLocation.Dto.RewardsWinningsCount;

                var reward = LobbyModel.CurrentLocation.Dto.Rewards.FirstOrDefault();

                // Same rule as in OnStart: an owned reward avatar shows progress as the full
                // winSize.
                if (reward != null &&
                    _petAvatarModel.AllAvatars.Value.Any(a => a.isInInventory && a.id == reward.ItemId))
                {
                    rewardProgress = winSize;
                }

                // Passes the local desk score, the opponent foundations score, the prize, reward
                // progress and its target, and both level models; the last callback forwards to
                // onComplete.
                View.PlayGameOverAnimationSequence(
                    _multiplayer.MyUser.Desk.ScoreObserver.Value,
                    _multiplayer.MyUser.OpponentFoundations.ScoreObserver.Value,
                    _sessionModel.MyUser.Value == winner ? (long)_multiplayer.LocationInfo.Value.Dto.WinPrize.FirstOrDefault().Amount : 0,
                    rewardProgress,
                    winSize,
                    _currentUserLevelModel,
                    _beforeMatchUserLevelModel,
                    () =>
                {
                    if (onComplete != null) onComplete();
                });
            }
        }

        public void ShowLevelUp(int newLevel, CountableItem[] levelUpBonus)
        {
            // The level-up widget opens only after the game-over animation completes, so nothing
            // opens when that animation is skipped.
            AnimateGameOverOnResultScreen(() =>
                View.ShowLevelUpWidget(newLevel, levelUpBonus));
        }

        public void GoToResultScreen(bool isWin, System.Action OnOpenAnimationCompleted)
        {
            // The end animation shows at once and win music plays only for a win. One second later
            // the tutorial is told the result screen is up, the animation is hidden and the
            // caller's callback runs.
            View.ShowGameEndAnimation(isWin);
            if (isWin)
			{
				_soundHelper.PlayWinMusic();
			}

            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(l =>
                {
                    _tutorialModel.NotifyOnResultScreenShown();
                    View.HideGameEndAnimation();
                    if (OnOpenAnimationCompleted != null)
                        OnOpenAnimationCompleted();
                });
        }
    }
}
