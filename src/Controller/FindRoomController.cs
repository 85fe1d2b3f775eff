/*
 * Runs the matching screen flow between the lobby and gameplay, using models resolved in OnBind,
 * which must run before OnStart. A listener on the session game state puts the multiplayer model
 * into Prepare with the current location whenever the state becomes FindRoom. Pressing play checks
 * the entrance fee, waits 2 seconds, sets Matching and asks the multiplayer context for a room.
 * 3.5 seconds after a match it sets Playing and switches to gameplay. Cancel works only in
 * Prepare, where it stops the pending delay and returns to the lobby. The GamePlay1 tutorial step
 * jumps straight to gameplay.
 */
using System;
using Model;
using Core;
using Assets.Scripts;
using Assets.Scripts.View.Windows;
using Assets.Scripts.WebApi;
using UniRx;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using UnityEngine;
using Mediator;
using System.Linq;

namespace Controller {
    public class FindRoomController : OneMediationController <MatchingWindowMediator, MatchingWindow, GameSessionModel> {

        private SkReportingService _skReportingService;
        private GameSessionModel _gameSession;
        private MultiplayerModel _multiplayer;
        private LobbyModel _lobbyModel;
        private UsersModel _usersModel;
        private TutorialModel _tutorialModel;
        /// <summary>
        /// _findRoomListener holds the pending 2-second delay so cancel can dispose it.
        /// _gameStateListener is disposed in OnDestroy.
        /// </summary>
        private IDisposable _findRoomListener, _gameStateListener;

        public FindRoomController(ICoreProvider coreProvider) : base(coreProvider) {

        }

        public override void OnBind() {
            base.OnBind();
            _skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            _gameSession = Core.GetModel<GameSessionModel>();
            _multiplayer = Core.GetModel<MultiplayerModel>();
            _lobbyModel = Core.GetModel<LobbyModel>();
            _usersModel = Core.GetModel<UsersModel>();
            _tutorialModel = Core.GetModel<TutorialModel>();

            Mediator.BindModel(_multiplayer);
            Mediator.BindModel(_usersModel);
            Mediator.BindModel(_tutorialModel);
            Mediator.BindModel(Core.GetModel<PetAvatarModel>());
        }

        private void StartTutorialMatchingFlow()
        {
            _multiplayer.MultiplayerState = EMultiplayerState.Playing;
            Model.SetGameState(EGameState.GamePlay);
        }

        public override void OnStart() {
            base.OnStart();
            Mediator.BindModel(_tutorialModel);

            // Skip(1) drops the value the reactive property emits on subscribe, so only later
            // state changes call GameStateUpdated.
            _gameStateListener = _gameSession.GameState.Skip(1).Subscribe(x => { GameStateUpdated(null); });

            // Whenever the tutorial reaches GamePlay1, matching is skipped and the state goes
            // straight to Playing and gameplay.
            _tutorialModel.CurrentStep.Where(step => step == TutorialModel.TutorialSteps.GamePlay1).Subscribe(_ => StartTutorialMatchingFlow());

            Mediator.OnPlayClicked += InitMatchingFlow;
            Mediator.OnCancelBtnClicked += OnCancelBtnClickedEventHandler;
        }

        private void InitMatchingFlow()
        {         
            // The tutorial plays the room CreateTutorialRoom made: the matching window's play does not search.
            if (_tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.None && _tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.LobbyScreen2)
                return;
            // Reports the play tap with the current location's id.
            _skReportingService.Matching_TapOnPlay(_lobbyModel.CurrentLocation.Dto.Id);
           
            // Takes only the first non-null current user, so the fee check runs once per play tap.
            _usersModel.CurrentUser.Where(x => x != null).First().Subscribe(x =>
            {
                var entranceFee = _lobbyModel.CurrentLocation.Dto.EntranceFee.FirstOrDefault();                                
                // Without enough coins for the first entrance fee, the state is still set to
                // Matching. During the LobbyScreen2 tutorial step this case is only logged.
                if (entranceFee != null  && entranceFee.Amount > x.GetCoins())
                {
                    if (_tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.LobbyScreen2)
                        _multiplayer.MultiplayerState = EMultiplayerState.Matching;
                    else
                        Debug.LogError("[FindRoomController] (InitMatchingFlow) Something went wrong! In this place user should have coins to start game!");
                }
                else
                {   _findRoomListener = Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(t =>
                    {
                        // While the delay runs, cancel can dispose this timer and set Refuse. If
                        // Refuse is set by the time the timer fires, no search starts and an error
                        // is logged.
                        if (_multiplayer.MultiplayerState != EMultiplayerState.Refuse)
                        {
                            _multiplayer.MultiplayerState = EMultiplayerState.Matching;
                            // Each room result moves the state to MatchingFinished and schedules
                            // the switch to gameplay 3.5 seconds later.
                            Core.Context.MultiplayerContext.FindRoomObservable().Subscribe(r =>
                           {
                               _multiplayer.MultiplayerState = EMultiplayerState.MatchingFinished;
                               
                               Observable.Timer(TimeSpan.FromSeconds(3.5)).Subscribe(_ =>
                               {
                                   _multiplayer.MultiplayerState = EMultiplayerState.Playing;
                                   Model.SetGameState(EGameState.GamePlay);
                               });
                           });
                        }
                        else
                        {
                            Debug.LogError("[FindRoomController] MATCHING REFUSED!!!!!");
                        }
                    });
                }
            });
        }

        /// <summary>
        /// The location is reported only when one is set. Cancel takes effect only in Prepare. Once
        /// the delay has set Matching or a later state, it only logs a warning.
        /// </summary>
        private void OnCancelBtnClickedEventHandler() {
            if (_lobbyModel.CurrentLocation != null)
            {
                _skReportingService.Matching_TapOnClose(_lobbyModel.CurrentLocation.Dto.Id);
            }
            if (_multiplayer.MultiplayerState == EMultiplayerState.Prepare)
            {
                if (_findRoomListener != null)
                    _findRoomListener.Dispose();
                _multiplayer.MultiplayerState = EMultiplayerState.Refuse;
                Model.SetGameState(EGameState.Lobby);
            }
            else
                Debug.LogWarning("[FindRoomController] Something Wrong! OnCancelBtnClicked when MultiplayerState=" + _multiplayer.MultiplayerState);
        }

        /// <summary>
        /// Only the game state listener is released here.
        /// </summary>
        public override void OnDestroy() {
            base.OnDestroy();
            if (_gameStateListener != null)
            {
                _gameStateListener.Dispose();
            }
        }

        /// <summary>
        /// Called with null from the game state listener, and the argument is not read. Entering
        /// FindRoom stores the current location on the multiplayer model and sets Prepare, the
        /// state in which cancel works.
        /// </summary>
        private void GameStateUpdated(ModelChangedEventArgs obj) {
            if (_gameSession.GameState.Value == EGameState.FindRoom) {
                _multiplayer.SetLocationInfo(_lobbyModel.CurrentLocation);
                _multiplayer.MultiplayerState = EMultiplayerState.Prepare;
            }
        }
    }
}
