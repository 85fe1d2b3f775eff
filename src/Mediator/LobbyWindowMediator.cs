/*
 * Drives the lobby window from the session, user, lobby, tutorial, multiplayer and bonus models,
 * and turns the window's clicks into the mediator's own events. OnStart resolves services from DI
 * containers, relays view events with a button tap sound on most buttons, and subscribes to
 * reactive streams, each handed to DisposeAtDestroy. A combined game-state and multiplayer-state
 * stream shows, hides and locks the window. Location changes fill the carousel once, refresh lock
 * states and may start an unlock sequence. That sequence scrolls to the newest unlocked location,
 * animates it, unlocks the others instantly, and saves every shown id in the user's custom
 * settings.
 */
using UniRx;
using System;
using Assets.Scripts.WebApi;
using Model;
using UnityEngine;
using View;
using Assets.Scripts.View.Windows.Locations;
using Assets.Scripts.WebApi.Models;
using Assets.Platform.WebApi.DTO;
using System.Collections.Generic;
using Assets.Scripts;
using Controller;
using Assets.Scripts.Models.Lobby;
using Soomla.Store;
using Assets.Scripts.View.Windows.PlayerStats;
using Assets.Scripts.Models.PetSelection;
using System.Linq;
using Assets.Platform.Common;
using System.Text;
using Assets.Platform.WebApi.Core;

namespace Mediator
{
    public class LobbyWindowMediator : RuntimeMediator<LobbyWindow>
    {
        public event Action OnLeftBtnClicked;
        public event Action OnRightBtnClicked;
        public event Action OnStoreBtnClicked;
        public event Action OnOptionsBtnClicked;
        public event Action<int> OnCurrentLocationIndexChanged;
        public event Action OnLocationClick;
        public event Action OnFBInviteButtonClicked;
        public event Action OnInviteFriendsButtonClicked;
        public event Action OnSwitchToUserStatsClicked;

        private SkReportingService _skReportingService;
        private Assets.Platform.PlatformMain _platformMain;
        private readonly GameSessionModel _sessionModel;
        private UsersModel _usersModel;
        private LobbyModel _lobbyModel;
        private MultiplayerModel _multiplayer;
        private TutorialModel _tutorialModel;
        private SkUserService _skUserService;

        private PetAvatarModel _petAvatarModel;

        Action _floodFillLocationItemsOnceAction;
        SimpleSoundHelperKS _soundHelper;
        BonusManager _bonusManager;
        PlayerStatsWindow _playerStats;

        public LobbyWindowMediator(LobbyWindow view, GameSessionModel model)
            : base(view)
        {
            _sessionModel = model;
        }

        public override void OnStart()
        {
            base.OnStart();
            _soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            _bonusManager = Assets.Platform.PlatformInstaller.DiContainer.Resolve<BonusManager>();
            _playerStats = SKLoaderInstaller.DiContainer.Resolve<PlayerStatsWindow>();
            _skUserService = SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
            _skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            _platformMain = Assets.Platform.PlatformInstaller.DiContainer.Resolve<Assets.Platform.PlatformMain>();

            // The avatar is pushed only when both the value and the view's picture widget exist,
            // so a null emission leaves the current picture in place.
            DisposeAtDestroy(_petAvatarModel.CurrentAvatar.Subscribe(avatar =>
            {
                if (avatar != null && View.UserPicInfo != null)
                {
                    View.UpdateUserAwatar(avatar.AvatarToCmsMap);
                }
                
            }));

            // Each relay checks for null, so a click with no subscribers does nothing; only the
            // left and right arrows relay without a tap sound.
            View.OnLeftBtnCliscked += () => { if (OnLeftBtnClicked != null) OnLeftBtnClicked(); };
            View.OnRightBtnCliscked += () => { if (OnRightBtnClicked != null) OnRightBtnClicked(); };
            View.OnStoreBtnCliscked += () =>
            {
                _soundHelper.PlayButtonTap();
                if (OnStoreBtnClicked != null) OnStoreBtnClicked();
            };
            View.OnOptionsBtnCliscked += () =>
            {
                _soundHelper.PlayButtonTap();
                if (OnOptionsBtnClicked != null) OnOptionsBtnClicked();
            };

            View.OnFBInviteButtonClicked += () =>
            {
                _soundHelper.PlayButtonTap();
                if (OnFBInviteButtonClicked != null) OnFBInviteButtonClicked();
            };

            View.OnInviteFriendsButtonClicked += () =>
            {
                _soundHelper.PlayButtonTap();
                if (OnInviteFriendsButtonClicked != null) OnInviteFriendsButtonClicked();
            };

            View.OnFbIcoWithRingButtonClicked += () =>
            {
                _soundHelper.PlayButtonTap();
                if(OnSwitchToUserStatsClicked != null) OnSwitchToUserStatsClicked();
            };

            View.OnCurrentLocationIndexChanged += (ind) =>
            {
                if (OnCurrentLocationIndexChanged != null) OnCurrentLocationIndexChanged(ind);
            };

            View.OnLocationClick += () =>
            {
                OnLocationClicked(true);
            };

            // When the tutorial completes LobbyScreen2, the location click path runs without a tap
            // sound.
            DisposeAtDestroy(_tutorialModel.CompletedStep.Subscribe(step =>
            {
                if (step == TutorialModel.TutorialSteps.LobbyScreen2)
                {
                    OnLocationClicked(false);
                }
            }));

            // CombineLatest emits only after both streams have produced a value, then again on
            // every change to either one, so GameStateObserver always sees the latest pair.
            DisposeAtDestroy(_sessionModel.GameState.CombineLatest(_multiplayer.MultiplayerStateObservable, (g, m) => new Tuple<EGameState, EMultiplayerState>(g, m))
                .Subscribe(GameStateObserver));

            DisposeAtDestroy(
                _usersModel.CurrentUser.Where(u => u != null).Subscribe(user =>
                {
                    // The cast makes coins a long before formatting, and the pattern groups digits
                    // in threes with a final 0 placeholder: 1234567 becomes "1,234,567" under a
                    // comma-grouping culture, and 0 becomes "0".
                    View.WalletText = string.Format("{0:##,###,##0}", (long)user.GetCoins());
                })
                );

            // This action is not run here; UpdateCurrentLocation calls it for each non-null
            // location. Lock states are set straight after the items are filled, so SetLocked runs
            // against the newly built item views.
            _floodFillLocationItemsOnceAction = CallOnce.ToCallOnceAction(() =>
            {
                View.FloodFillLocationItems(_lobbyModel.Locations.ToList());
                UpdateLocationsLockState();
            });

            // Like the subscriptions above, this one and the next are handed to
            // DisposeAtDestroy.
            DisposeAtDestroy(_lobbyModel.CurrentLocationObservable.Subscribe(UpdateCurrentLocation));

            DisposeAtDestroy(_bonusManager.SubscribeByBonusTypeClientId("store").Subscribe(wrapper =>
            {
                View.UpdateBonusNotification(wrapper.IsBonusAvailable);
            }));

            // The parameterless call binds to the public SwitchToPetSelection() overload, not the
            // private one with an optional flag, so no tap sound plays here.
            _playerStats.OnRingSelectionClicked += (a, b) =>
            {
                SwitchToPetSelection();
            };

            DisposeAtDestroy(_sessionModel.UnlockedRingClimed.Where(x => x).Subscribe(_ =>
            {
                Debug.LogError("TODO Switch To RING Selection! Please don't forget about unlock location animation");
            }));

            // Each new user value also recomputes the location locks from the new level and closes
            // pet selection.
            DisposeAtDestroy(_usersModel.CurrentUser.Where(u => u != null).Subscribe(user =>
                {
                    var level = user.Progress.UserLevel;
                    View.SetPlayerLevel(level);
                    View.SetPlayerFbIcon(user.UserPicUrl());

                    UpdateLocationsLockState();
                    View.HidePetSelection();
                }));

            // NearestIndex is a fractional carousel position that blends the two neighbouring
            // backgrounds.
            DisposeAtDestroy(View.NearestIndex.Subscribe(ind =>
            {
                // For 2.3 the indices are 2 and 3, with weights 0.7 and 0.3; for exactly 2.0 both
                // indices are 2, with weights 1 and 0.
                var item1Index = (int)Mathf.Floor(ind);
                var item2Index = (int)Mathf.Ceil(ind);
                var item1Ratio = 1.0f - (ind - item1Index);
                var item2Ratio = ind - item1Index;

                if (_lobbyModel.Locations != null && _lobbyModel.Locations.Count > 0)
                {
                    View.SetBackground2(_lobbyModel.Locations[item1Index], item1Ratio, _lobbyModel.Locations[item2Index], item2Ratio);
                }
            }));
        }

        /// <summary>
        /// Called only with the sound flag; a call with no arguments resolves to the public
        /// overload below.
        /// </summary>
        void SwitchToPetSelection(bool withSound = true)
        {
            if (withSound)
                _soundHelper.PlayButtonTap();

            View.SwitchToPetSelection();
        }

        public bool IsPetselectionShowing()
        {
            return View.IsPetselectionShowing();
        }

        public void SwitchToPetSelection() {
            View.SwitchToPetSelection();
        }

        public void HidePetSelection() {
            View.HidePetSelection();
        }
        /// <summary>
        /// A location is locked when the player's level is below its UnlockingLevel: at level 4 a
        /// location needing 5 is locked, and at level 5 it is open. CurrentUser.Value must be
        /// non-null whenever locations exist.
        /// </summary>
        void UpdateLocationsLockState()
        {
            if (_lobbyModel.Locations != null && _lobbyModel.Locations.Count > 0)
            {
                for (int i = 0; i < _lobbyModel.Locations.Count; i++)
                {
                    var item = _lobbyModel.Locations[i];
                    var playerLevel = _usersModel.CurrentUser.Value.Progress.UserLevel.Level;
                    View.GetItemViewByIndex(i).SetLocked(playerLevel < item.Dto.UnlockingLevel);
                }
            }
        }

        /// <summary>
        /// Runs on every combined state change and shows, hides or locks the window to fit the
        /// pair.
        /// </summary>
        void GameStateObserver(Tuple<EGameState, EMultiplayerState> tuple)
        {
            EGameState gameState = tuple.Item1; 
            EMultiplayerState multiplayerState = tuple.Item2; 

            // Lobby and FindRoom both keep the window visible; an eligible location is chosen only
            // when entering Lobby, and only if the window was not already showing.
            if ((gameState == EGameState.Lobby || gameState == EGameState.FindRoom) && !View.isActiveAndEnabled)
            {
                View.Show();

                if(gameState == EGameState.Lobby)
                {
                    _lobbyModel.SelectEligibleLocation(_usersModel.CurrentUser.Value);
                }
            }

            if (gameState != EGameState.Lobby && gameState != EGameState.FindRoom && View.isActiveAndEnabled)
            {
                View.Hide();
            }

            // Reads isActiveAndEnabled again, so the Show or Hide above has already taken effect
            // here.
            if (View.isActiveAndEnabled)
            {
                if(gameState == EGameState.FindRoom)
                {
                    View.SetLocationScrollerActive(false);
                    // While finding a room, the lobby stays usable only in the Refuse or Prepare
                    // multiplayer states; the scroller is off in every case.
                    if (multiplayerState != EMultiplayerState.Refuse
                        && multiplayerState != EMultiplayerState.Prepare)
                    {
                        View.SetLobbyInteractible(false);
                    }
                    else
                    {
                        View.SetLobbyInteractible(true);
                    }
                }
                else if(gameState == Model.EGameState.Lobby)
                {
                    View.SetLobbyInteractible(true);
                    View.SetLocationScrollerActive(true);

                    // A refusal back in the lobby plays the deselect animation, and only after it
                    // finishes sets the multiplayer state to Disconnected.
                    if (multiplayerState == EMultiplayerState.Refuse)
                    {
                        View.PlayDeSelectLocationAnimation(() =>
                        {
                            _multiplayer.MultiplayerState = EMultiplayerState.Disconnected;
                        });
                    }
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void ShowPetBubble(string message)
        {
            View.ShowPetBubble(message);
        }

        /// <summary>
        /// withSound is false only on the tutorial path.
        /// </summary>
        void OnLocationClicked(bool withSound = true)
        {
            if (withSound)
                _soundHelper.PlayButtonTap();

            var loc = _lobbyModel.CurrentLocation;
            var coins = _usersModel.CurrentUser.Value.GetCoins();

            // The store opens only with no tutorial step running when the first entry fee is
            // more than the coin balance; during the tutorial the checks below decide.
            var entryFee = _lobbyModel.CurrentLocation.Dto.EntranceFee.FirstOrDefault();
            if (entryFee != null && entryFee.Amount > coins && _tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.None)
            {
                _skReportingService.Multiple_ShowStoreNotEnoughCoins(_usersModel.CurrentUser.Value.Wallet);
                _platformMain.ShowStore();
            }
            else if (!loc.IsComingSoon() && !loc.IsClosedByBalance(coins))
            {
                // The scroller is disabled before the select animation, so the current location
                // cannot change before OnLocationClick fires in the animation callback.
                View.SetLocationScrollerInteractible(false);

                View.PlaySelectLocationAnimation(() =>
                {
                    if (OnLocationClick != null)
                        OnLocationClick();
                });
            }
            else if (loc.IsComingSoon())
            {
                // The last branch is reached only for a location that is not coming soon but is
                // closed by the coin balance.
                ShowPetBubble("Stay tuned for new pets, places to play & more coming soon!");
            }
            else
            {
                ShowPetBubble("You have a lot of money! Play on more expansive locations :)");
            }
            
        }

        public void RestartShopButtonAnimation()
        {
            View.RestartShopButtonAnimation();
        }

        /// <summary>
        /// Static, so the count is shared by every instance; it is bumped at each unlock-sequence
        /// start and used only to tag log lines.
        /// </summary>
        static int AnimationId;
        /// <summary>
        /// Runs on each current-location emission. A null location skips everything except the
        /// arrow update, which hides the left arrow on the first location and the right arrow on
        /// the last.
        /// </summary>
        void UpdateCurrentLocation(LocationItemInfo location)
        {
            if (location != null)
            {
                _floodFillLocationItemsOnceAction();
                View.SetBackground(location.Background);

                View.SetLocationScrollerVisibility(true);

                // A non-empty list starts the unlock sequence, which scrolls on its own; otherwise
                // the carousel scrolls to the current index with no callback.
                var locations = _lobbyModel.LocationsToPlayUnlockAnim(_usersModel);
                if (locations != null && locations.Count > 0)
                {

                    PlayUnlockAnimation(locations);
                }
                else
                {
                    View.ScrollLocationTo(_lobbyModel.CurrentLocationIndex, null);
                }

                // The asset set is looked up by the location's Position, and the small icon is
                // updated only when an entry exists.
                var loactionAssetsData = Singleton<LocationsAssetConfig>.Instance.LocationAssetsByPosition(location.Dto.Position);
                if (loactionAssetsData != null)
                    View.UpdateLocationSet(loactionAssetsData.smallIcon);
            }


            View.SetArrowButtonsVisibility(!_lobbyModel.IsCurrentLocationFirst, !_lobbyModel.IsCurrentLocationLast);
        }

        /// <summary>
        /// True from the start of an unlock sequence until the last location's view animation calls
        /// back; while it is set, new requests return at once.
        /// </summary>
        bool unlockAnimationStarted;
        /// <summary>
        /// Scrolling stays off for the whole sequence and comes back only in the final animation
        /// callback, together with the arrow state.
        /// </summary>
        void PlayUnlockAnimation(List<LocationItemInfo> locations)
        {
            if(unlockAnimationStarted)
            {
                return;
            }

            unlockAnimationStarted = true;
            View.SetScrolable(false);
            Debug.Log("[PlayUnlockAnimation] [lock] Id:" + ++AnimationId);
            // The last list entry is the one selected, scrolled to and given the full animation;
            // the others are unlocked instantly once the scroll ends.
            var lastLocation = locations.Last();
            _lobbyModel.SelectEligibleLocationForLocationUnlock(lastLocation);

            var index = _lobbyModel.GetLocationIndex(lastLocation);

            View.ScrollLocationTo(index, () =>
            {
                var sb = new StringBuilder();
                foreach (var location in locations)
                {
                    sb.Append(location.Dto.Id + "----");
                }

                Debug.Log("[PlayUnlockAnimation] [View.ScrollLocationTo Callback] " + sb + " lastLocation: " + lastLocation.Dto.Id + " Id: " + AnimationId);

                // Matching is by Dto.Id against the last entry. Each id is saved as played right
                // after its unlock call is issued, without waiting for the animation to finish.
                foreach (var location in locations)
                {
                    if (location.Dto.Id == lastLocation.Dto.Id)
                    {
                        View.PlayUnlockAnimation(index, () =>
                        {
                            Debug.Log("[PlayUnlockAnimation] [View.PlayUnlockAnimation Callback] Id:" + AnimationId);
                            View.SetScrolable(true);

                            View.SetArrowButtonsVisibility(!_lobbyModel.IsCurrentLocationFirst, !_lobbyModel.IsCurrentLocationLast);
                            unlockAnimationStarted = false;
                        });
                    }
                    else
                    {
                        View.UnlockLocationInstantly(_lobbyModel.GetLocationIndex(location));
                    }
                    SaveUnlockAnimationPlayed(location.Dto.Id);
                }
            });
        }

        /// <summary>
        /// Creates the played-id list on first use, appends the id, and then writes the whole list
        /// back through SetSettings, with the lambda picking the settings field.
        /// </summary>
        public void SaveUnlockAnimationPlayed(string locationId)
        {
            
            var customSettings = _usersModel.CurrentUser.Value.Progress.Custom;

            if (customSettings.locationsIdsUnlockedAnimationPlayed == null)
            {
                customSettings.locationsIdsUnlockedAnimationPlayed = new List<string>();

            }
            customSettings.locationsIdsUnlockedAnimationPlayed.Add(locationId);
            _skUserService.SetSettings(x => customSettings.locationsIdsUnlockedAnimationPlayed, customSettings.locationsIdsUnlockedAnimationPlayed);
        }
    }
}
