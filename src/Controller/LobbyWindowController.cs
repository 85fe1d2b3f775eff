/*
 * Runs the lobby window: location browsing, store, settings, invites and the player-stats window,
 * plus lobby-wide reactions to session state. Once a user id is known, it loads the locations,
 * picks one the user is eligible for, and switches to the tutorial location while a tutorial step
 * is active. Subscriptions on GameState drive background music, the leaderboard win/lose popup and
 * the shop-button animation. The Escape key either closes pet selection or opens the quit popup in
 * Lobby, unless a platform popup is open. Named mediator handlers are attached in OnStart and
 * detached in OnDestroy.
 */
using System;
using Object = UnityEngine.Object;
using Assets.Platform;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.Facebook.Scripts.View;
using Assets.Platform.InGameSettings.Scripts.View;
using Assets.Platform.InviteFriends.Scripts.Controllers;
using Assets.Platform.LeaderBoard.Scripts.View;
using Assets.Platform.StoreComponent.Scripts;
using Assets.Platform.WebApi;
using Assets.Scripts;
using Assets.Scripts.Controllers.Windows;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows;
using Assets.Scripts.View.Windows.Locations;
using Assets.Scripts.WebApi;
using Core;
using Facebook.Unity;
using System.Linq;
using UniRx;
using UnityEngine;
using Model;
using Zenject;

namespace Controller
{
    using Mediator;

    public class LobbyWindowController : OneMediationController<LobbyWindowMediator, LobbyWindow, GameSessionModel>
    {
        private LobbyModel _lobbyModel;
        private GameSessionModel _gameSession;
        private UsersModel _usersModel;
        private PetAvatarModel _petAvatarModel;
        private RuntimeLinksModel _runtimeLinksModel;
        private TutorialModel _tutorialModel;
        private MultiplayerModel _multiplayer;
        private SkLocationService _skLocationService;
        private PlatformMain _platformMain;
        private SkReportingService _skReportingService;
        private SimpleSoundHelperKS _soundHelper;
        private FeaturesService _featuresService;
        private SkUserService _userService;

        /// <summary>
        /// OnBind also assigns these fields directly from the DI containers.
        /// </summary>
        [Inject]
        private FaceBook _facebook;

        [Inject]
        private PlayerStatsWindowController _playerStatsWindowController;

        [Inject]
        private RateUsController _rateUsController;

        [Inject]
        private JoinedFriendsController _joinedFriendsController;
        
        public LobbyWindowController(Core.ICoreProvider coreProvider)
            : base(coreProvider)
        {
        }

        public override void OnBind()
        {
            base.OnBind();

            // Services come from two containers: SKLoaderInstaller for the game's services and
            // PlatformInstaller for the platform ones.
            _skLocationService = SKLoaderInstaller.DiContainer.Resolve<SkLocationService>();
            _platformMain = SKLoaderInstaller.DiContainer.Resolve<PlatformMain>();
            _skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            _joinedFriendsController = PlatformInstaller.DiContainer.Resolve<JoinedFriendsController>();

            _gameSession = this.Core.GetModel<GameSessionModel>();
            _lobbyModel = this.Core.GetModel<LobbyModel>();
            _usersModel = this.Core.GetModel<UsersModel>();
            _petAvatarModel = this.Core.GetModel<PetAvatarModel>();
            _tutorialModel = this.Core.GetModel<TutorialModel>();
            _runtimeLinksModel = this.Core.GetModel<RuntimeLinksModel>();
            _multiplayer = this.Core.GetModel<MultiplayerModel>();
            
            this.Mediator.BindModel<UsersModel>(_usersModel);
            this.Mediator.BindModel<LobbyModel>(_lobbyModel);
            this.Mediator.BindModel<PetAvatarModel>(_petAvatarModel);
            this.Mediator.BindModel<TutorialModel>(_tutorialModel);
            this.Mediator.BindModel<MultiplayerModel>(_multiplayer);
            
            _soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            _facebook = PlatformInstaller.DiContainer.Resolve<FaceBook>();
            _rateUsController = SKLoaderInstaller.DiContainer.Resolve<RateUsController>();
            _playerStatsWindowController = SKLoaderInstaller.DiContainer.Resolve<PlayerStatsWindowController>();
            // Hidden right after it is resolved; the window then opens only through
            // SwitchToUserStats.
            _playerStatsWindowController.HideWindow();
            _featuresService = PlatformInstaller.DiContainer.Resolve<FeaturesService>();
            _userService = SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
        }

        public override void OnStart()
        {
            base.OnStart();

            this.Mediator.OnLocationClick += MediatorOnOnPlayClicked;
            this.Mediator.OnLeftBtnClicked += Mediator_OnLeftBtnCliscked;
            this.Mediator.OnRightBtnClicked += Mediator_OnRightBtnCliscked;
            this.Mediator.OnStoreBtnClicked += Mediator_OnStoreBtnCliscked;
            this.Mediator.OnOptionsBtnClicked += Mediator_OnOptionsBtnCliscked;
            this.Mediator.OnCurrentLocationIndexChanged += Mediator_OnCurrentLocationIndexChanged;
            this.Mediator.OnFBInviteButtonClicked += FbInviteFriends;
            this.Mediator.OnInviteFriendsButtonClicked += InviteFriends;
            this.Mediator.OnSwitchToUserStatsClicked += SwitchToUserStats;

            // The profile update applies an empty change, so the call is made for what
            // UpdateUserProfile itself does after a prize or bonus is collected.
            _joinedFriendsController.OnPrizeClaimed += () =>
            {
                this.Core.Context.UpdateUserProfile(p => { });
            };
            PlatformInstaller.DiContainer.Resolve<BonusManager>().OnBonusCollected += id => this.Core.Context.UpdateUserProfile(p => { });

            // Polls the back key every frame, and it acts only while the session is in Lobby.
            this.DisposeAtDestroy(Observable.EveryUpdate().Where(_ => Input.GetKeyDown(KeyCode.Escape))
                .Subscribe(_ =>
                {
                    if (_gameSession.GameState.Value == EGameState.Lobby)
                    {
                        // With no tutorial step running, the back key closes pet selection
                        // instead of offering to quit.
                        if (Mediator.IsPetselectionShowing() && _tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.None)
                        {
                            Mediator.HidePetSelection();
                            return;
                        }

                        // GetComponentInChildren(true) also finds inactive components, so
                        // activeSelf is what decides whether each popup is open. Any open store,
                        // leaderboard, Facebook-connect or settings popup swallows the key, and
                        // the quit prompt appears only when none of them is open.
                        var store =
                            _platformMain.gameObject.GetComponentInChildren<Store>(true);
                        if (store != null && store.gameObject.activeSelf)
                        {
                            return;
                        }
                        var leaderBoard =
                            _platformMain.gameObject.GetComponentInChildren<TopListView>(true);
                        if (leaderBoard != null && leaderBoard.gameObject.activeSelf)
                        {
                            return;
                        }
                        var faceBook =
                            _platformMain.gameObject.GetComponentInChildren<ConnectToFBPopup>(true);
                        if (faceBook != null && faceBook.gameObject.activeSelf)
                        {
                            return;
                        }
                        var settings =
                            _platformMain.gameObject.GetComponentInChildren<InGameSettingsPopup>(true);
                        if (settings != null && settings.gameObject.activeSelf)
                        {
                            return;
                        }
                        // Confirming quits the application, and cancelling does nothing.
                        var exitWindow = this.Core.Context.WindowContext.ShowGameQuitPopup(() =>
                        {
	                        Application.Quit();
                        }, () => { });
                    }
                }));

            this.DisposeAtDestroy(_gameSession.MyUser.Where(s => !System.String.IsNullOrEmpty(s)).Subscribe(id =>
            {
                // Order matters here: the locations must be set before the eligible location is
                // selected and reward progress is applied. The tutorial location is set last so
                // that it overrides the eligible choice while a tutorial step is running.
                _skLocationService.GetLocations(list =>
                {
                    _lobbyModel.SetLocations(list);
                    _lobbyModel.SelectEligibleLocation(_usersModel.CurrentUser.Value);
                    _lobbyModel.SetLocationsRewardsProgress(_usersModel.CurrentUser.Value.LocationRewardProgress);

                    _tutorialModel.NotifyLocationsAreReady();

                    if (_tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.None)
                    {
                        _lobbyModel.SetTutorialLocation();
                    }
                });
            }));

            // Lobby plays lobby music at full volume.
            this.DisposeAtDestroy(_gameSession.GameState.Subscribe(state =>
            {
                if (state == EGameState.Lobby)
                {
                    _soundHelper.PlayLobbyMusic(1f);
                }

                // GamePlay plays the location track at half volume; every other state stops music.
                else if (state == EGameState.GamePlay)
                {
                    var clip = _lobbyModel.GetCurrentLocationMusic();
                    _soundHelper.PlayMusic(clip, 0.5f);
                }
                else
                {
                    _soundHelper.StopMusic();
                }
            }));

            // Every non-null profile update refreshes reward progress, but the location is
            // re-selected only in Lobby, so the selection does not change mid-match.
            this.DisposeAtDestroy(_usersModel.CurrentUser.Where(u => u != null).Subscribe(user =>
            {
                _lobbyModel.SetLocationsRewardsProgress(user.LocationRewardProgress);
                if (_gameSession.GameState.Value == EGameState.Lobby)
                {
                    _lobbyModel.SelectEligibleLocation(user);
                }
            }));

            this.DisposeAtDestroy(_gameSession.GameState.Subscribe(x => {
				// Looked up again on each state change; when no LeaderBoardHolder is in the scene,
				// nothing happens.
				var popup = Object.FindObjectOfType<LeaderBoardHolder>();
                if(_gameSession.GameState.Value == EGameState.Lobby) {
					if(popup != null)
					{
						popup.SetWinLosePopupEnable(true);
						popup.ShowPopup();
					}	
				}
				else {
					if(popup != null)
					{
						popup.SetWinLosePopupEnable(false);
					}
				}
			}));
						
            // Runs rate-us initialization each time AllDataCollected emits true.
            _runtimeLinksModel.AllDataCollected.Where(b => b).Subscribe(b => { _rateUsController.RateUsControlInitialize();
            });

            // Only Lobby and FindRoom pass the filter, so other states in between are invisible
            // here. Trace: Lobby→FindRoom and FindRoom→Lobby just record the state. FindRoom
            // followed by FindRoom, as when Play on the result window skips the lobby, restarts
            // the shop animation. A first event restarts it too when the initial _prevGameState is
            // neither Lobby nor FindRoom.
            this.DisposeAtDestroy(
                _gameSession.GameState.Where(state => state == EGameState.Lobby || state == EGameState.FindRoom)
                    .Subscribe(state =>
                    {
                        if (_prevGameState == EGameState.Lobby)
                        {
                            _prevGameState = state;
                            return;
                        }

                        if ((_prevGameState == state || _prevGameState == EGameState.FindRoom) && state == EGameState.Lobby)
                        {
                            _prevGameState = state;
                            return;
                        }

                        if (_prevGameState != state || _prevGameState == EGameState.FindRoom)
                        {
                            this.Mediator.RestartShopButtonAnimation();
                        }

                        _prevGameState = state;
                    }));
        }

        /// <summary>
        /// Last Lobby or FindRoom state seen by the shop-animation subscription; it starts at
        /// default(EGameState).
        /// </summary>
        private EGameState _prevGameState;


        private void Mediator_OnStoreBtnCliscked()
        {
            _platformMain.ShowStore();
        }

        private void Mediator_OnOptionsBtnCliscked()
        {
            _platformMain.ShowInGameSettings();
        }

        private void Mediator_OnCurrentLocationIndexChanged(int newIndex)
        {
            _lobbyModel.SetLocationIndex(newIndex);
            _soundHelper.PlayScrollingButton(1f);
        }

        /// <summary>
        /// Detaches the named mediator handlers attached in OnStart.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            this.Mediator.OnLocationClick -= MediatorOnOnPlayClicked;
            this.Mediator.OnLeftBtnClicked -= Mediator_OnLeftBtnCliscked;
            this.Mediator.OnRightBtnClicked -= Mediator_OnRightBtnCliscked;
            this.Mediator.OnStoreBtnClicked -= Mediator_OnStoreBtnCliscked;
            this.Mediator.OnOptionsBtnClicked -= Mediator_OnOptionsBtnCliscked;
            this.Mediator.OnCurrentLocationIndexChanged -= Mediator_OnCurrentLocationIndexChanged;
            this.Mediator.OnFBInviteButtonClicked -= FbInviteFriends;
            this.Mediator.OnInviteFriendsButtonClicked -= InviteFriends;
            this.Mediator.OnSwitchToUserStatsClicked -= SwitchToUserStats;
        }

        /// <summary>
        /// Reports the tapped location's id before switching to FindRoom, which starts matchmaking
        /// for the current location.
        /// </summary>
        private void MediatorOnOnPlayClicked()
        {
            _skReportingService.Lobby_TapOnLocation(_lobbyModel.CurrentLocation.Dto.Id);
            this.Model.SetGameState(EGameState.FindRoom);
        }

        private void Mediator_OnLeftBtnCliscked()
        {
            _lobbyModel.DecreaseCurrentLocationIndex();
            _soundHelper.PlayScrollingButton(1f);
        }

        private void Mediator_OnRightBtnCliscked()
        {
            _lobbyModel.IncreaseCurrentLocationIndex();
            _soundHelper.PlayScrollingButton(1f);
        }

        private void FbInviteFriends()
        {
            _facebook.InviteFriends();
        }

        private void SwitchToUserStats()
        {
            _playerStatsWindowController.ShowWindow();
        }

        /// <summary>
        /// A logged-in user gets a Facebook app request aimed at friends who are not app users,
        /// carrying JSON data with the action, the sender's Facebook user id and a type. Otherwise
        /// the connect-to-Facebook popup is shown instead.
        /// </summary>
        private void InviteFriends()
        {
            _soundHelper.PlayButtonTap(1f);
            if (_facebook.IsLoggedIn)
            {
                string[] usersStr = { "app_non_users" };
                var roomIdPref = new
                {
                    action = "Invite",
                    fid = _facebook.CurrentAccessToken.UserId,
                    type = "1"
                };
                FB.AppRequest("Come play with me on Solitaire Live!", null, usersStr, null, null,
                    Newtonsoft.Json.JsonConvert.SerializeObject(roomIdPref), "INVITE FRIENDS", OnFriendsInvitationComplete);
            }
            else
            {
                _facebook.ShowConnectToFaceBookPopup();
            }
        }

        /// <summary>
        /// Cancelled requests are ignored. Otherwise the raw result is parsed with JsonUtility, and
        /// the recipients list is only logged.
        /// </summary>
        private void OnFriendsInvitationComplete(IAppRequestResult result)
        {
            if (result.Cancelled) return;
            Debug.Log("Facebook.Unity.IAppRequestResult: " + result.RawResult);
            var facebookPostDTO = JsonUtility.FromJson<FbInviteFriendsResponce>(result.RawResult);

            if (facebookPostDTO != null && facebookPostDTO.to != null)
            {
                Debug.Log("Here we should send selected recipients IDs to the server! " + facebookPostDTO.to);
            }
            else
            {
                Debug.LogError("something went wrong with FB apprequest inviration responce");
            }
        }
    }
}
