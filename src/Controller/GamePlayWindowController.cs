/*
 * Runs the gameplay screen of a multiplayer solitaire match. When the session enters the gameplay
 * state, it builds card, tableau and foundation mediators from the local player's desk model. It
 * then turns taps, drags, drops and pointer events into move requests and keeps the booster
 * buttons in step with the player's booster state. Moves go through one FIFO queue: QueueMove
 * enqueues, and PushMoves sends one move at a time to MakeMove, resuming only after a non-null
 * response. A drag first moves cards into a selection tableau. Those cards are then either pushed
 * to the target or returned to the tableau recorded in _dragStarterId. OnDestroy and Cleanup
 * release the spawned mediators and reset this state, and GameStateUpdated rebuilds everything
 * through OnDestroy, OnBind, OnStart and StartGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.WebApi;
using Core;
using Mediator;
using Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UniRx;
using View;
using Zenject;
using Random = UnityEngine.Random;

namespace Controller
{
    /// <summary>
    /// Controller for the gameplay window. The generic base ties the gameplay mediator, the
    /// GamePlayWindow view and the GameSessionModel together and exposes them as Mediator, the view
    /// and Model.
    /// </summary>
    public class GamePlayWindowController : WindowControllerBase<GameplayWindowMediator, GamePlayWindow, GameSessionModel>
    {
        /// <summary>
        /// These injected fields are reassigned in OnBind from the static DI containers, so the
        /// values resolved there are the ones used at runtime.
        /// </summary>
        [Inject] private SkReportingService _skReportingService;
        [Inject] private PlatformMain _platformMain;
        [Inject] private SkUserService _skUserService;
        [Inject] private SkMatchService _skMatchService;

        /// <summary>
        /// Every mediator created for the current game goes here. ConnectToInitedDeskModel calls
        /// OnStart on all of them once they are built, and Cleanup calls OnDestroy on each and
        /// empties the list.
        /// </summary>
        private readonly List<MediatorBase> spawnedMediators = new List<MediatorBase>();
        /// <summary>
        /// Global lock ANDed into each booster's availability. It is set during the joker bomb,
        /// during surprise-card animations and once a winner is announced. SetValueAndForceNotify
        /// is used so subscribers re-evaluate even when the value does not change.
        /// </summary>
        private ReactiveProperty<bool> isBoostersLocked = new ReactiveProperty<bool>(false);

        private ResourcesModel _resources;

        private RuntimeLinksModel _runtime;
        private MultiplayerModel _multiplayer;
        private PetAvatarModel _petAvatarModel;
        private UsersModel _usersModel;
        private FeaturesService _featuresService;
        private ScoresFeature _scoresFeature;
        private GameSettingsFeature _gameSettingsFeature;

        private SelectionTableauMediator _selectionTableau;
        private StarterTableauMediator _starterTableau;
        private ItemsModel _itemsModel;

        private UsersPanelMediator _usersMediator;
        private TutorialModel _tutorialModel;

        /// <summary>
        /// Result of the newest move-history entry seen by the previous CardUpdatedOnDesck call. It
        /// lets that handler tell a fresh OpenSuccess apart from a repeated one.
        /// </summary>
        private CardsActionResultType _prevResult = CardsActionResultType.MoveSuccess;

        private SimpleSoundHelperKS _soundHelper;

        /// <summary>
        /// One pending move from one tableau to another. Count is a delegate that PushMoves
        /// evaluates at dequeue time, so the number of cards reflects the desk after earlier queued
        /// moves have completed, not the desk at enqueue time.
        /// </summary>
        private class MoveData
        {
            public readonly int From;
            public readonly int To;

            public readonly Func<int> Count;

            public MoveData(int from, int to, Func<int> count)
            {
                From = from;
                To = to;
                Count = count;
            }
        }
        
        /// <summary>
        /// FIFO of moves waiting to be sent. PushMoves drains it one move per server response while
        /// _moveProcessing is true.
        /// </summary>
        private readonly Queue<MoveData> _moveQueue = new Queue<MoveData>();

        /// <summary>
        /// Id of the foundation currently under the pointer, or -1. Only foundation PointerEnter
        /// and PointerExit write it, and Tick reads it to avoid cancelling a drag that is hovering
        /// a drop target.
        /// </summary>
        private int _tableauSelectedForCardDrop = -1;

        private Vector2 _lastDragPoint;

        /// <summary>
        /// The getter returns the stored world-space point, and the setter takes a screen position
        /// and converts it to world space at depth 100. Callers therefore assign mouse positions
        /// but read world coordinates.
        /// </summary>
        private Vector2 LastDragPoint
        {
            get { return _lastDragPoint; }
            set
            {
                _lastDragPoint = (Vector2)(Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 100)));
            }
        }


        /// <summary>
        /// Tableau id the current drag started from, or -1 when nothing is being dragged.
        /// RevokeSelected sends the selection back to this tableau, and Tick only acts while it is
        /// not -1.
        /// </summary>
        private int _dragStarterId = -1;

        private IGameRulesProvider _gameRules;
        private bool _gameStarted;
        /// <summary>
        /// True from the moment a move is sent to MakeMove until a non-null response arrives. While
        /// it is true, PushMoves returns without sending and single taps on cards are ignored.
        /// </summary>
        private bool _moveProcessing;

        private Model.IMultiplayerUserProvider _me;
        /// <summary>
        /// True while a surprise card is being revealed. The booster CombineLatest selectors read
        /// it, but it is a plain field, so they only see a new value when isBoostersLocked is
        /// force-notified alongside it.
        /// </summary>
        private bool isSurpriseCardAnimaion = false;
        private PopupInflater _waitOpponentPopup;
        private int _movesToStuck;

        public Action<Vector3> OnCardOpenned;

        /// <summary>
        /// Number of surprise-card reveals still animating. It goes up in SurprizeCardOppened and
        /// down in SurpriseCollected, and the lock is only released when it returns to zero.
        /// </summary>
        private int _surprizeCardAnimating;

        /// <summary>
        /// Tick is subscribed to every frame from construction on. It does nothing until a drag
        /// sets _dragStarterId.
        /// </summary>
        public GamePlayWindowController(ICoreProvider coreProvider) : base(coreProvider)
        {
            Observable.EveryUpdate().Subscribe(x => Tick());
        }

        /// <summary>
        /// Resolves services from the static DI containers and models from Core, then binds the pet
        /// avatar, multiplayer and users models to the window mediator. The feature fields stay
        /// null until PlatformReady emits true, which is why SubscribeBoostersCallbacks checks
        /// _gameSettingsFeature for null.
        /// </summary>
        public override void OnBind()
        {
            base.OnBind();

            _skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            _platformMain = PlatformInstaller.DiContainer.Resolve<PlatformMain>();

            _skUserService = SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
            _skMatchService = SKLoaderInstaller.DiContainer.Resolve<SkMatchService>();

            _resources = Core.GetModel<ResourcesModel>();
            _runtime = Core.GetModel<RuntimeLinksModel>();
            _multiplayer = Core.GetModel<MultiplayerModel>();
            _petAvatarModel = Core.GetModel<PetAvatarModel>();
            _usersModel = Core.GetModel<UsersModel>();
            _tutorialModel = Core.GetModel<TutorialModel>();
            _soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();

            Mediator.BindModel(_petAvatarModel);
            Mediator.BindModel(_multiplayer);
            Mediator.BindModel(Core.GetModel<UsersModel>());

            // The Where filter makes the feature lookups run only on emissions where the platform
            // reports ready.
            DisposeAtDestroy(_platformMain.PlatformReady.Where(ready => ready).Subscribe((_) =>
            {
                _featuresService = PlatformInstaller.DiContainer.Resolve<FeaturesService>();
                _scoresFeature = _featuresService.GetFeature<ScoresFeature>();
                _gameSettingsFeature = _featuresService.GetFeature<GameSettingsFeature>();
            }));
        }

        /// <summary>
        /// Registers the game-state listener, the lobby button handler and two keyboard shortcuts.
        /// Skip(1) drops the first emission of GameState, so GameStateUpdated only runs on later
        /// state changes.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            DisposeAtDestroy(Model.GameState.Skip(1).Subscribe(x => GameStateUpdated(null)));

            _itemsModel = Core.GetModel<ItemsModel>();
            Mediator.OnLobbyButtonClick += OnLobbyBtnPressed;

            // Escape opens the quit-to-lobby popup, but only outside the tutorial, only during
            // GamePlay and only when the popup is not already up, as tracked by
            // UserTriedQuitToLobby.
            DisposeAtDestroy(Observable.EveryUpdate().Where(_ => Input.GetKeyDown(KeyCode.Escape)).Subscribe(x =>
            {
                if (_tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.None)
                    return;

                if (!Model.UserTriedQuitToLobby
                    && Model.GameState.Value == EGameState.GamePlay)
                {
                    OnLobbyBtnPressed();
                    return;
                }

            }));

            // Debug shortcut: D prints the opponent foundations' desk info. The null-conditional
            // is needed because _me is null before StartGame and after Cleanup.
            DisposeAtDestroy(Observable.EveryUpdate().Where(_ => Input.GetKeyDown(KeyCode.D)).Subscribe(x =>
            {
                _me?.OpponentFoundations.PrintDeskDebugInfo();
            }));
        }

        /// <summary>
        /// If a game is in progress, any dragged cards are first queued back to their source
        /// tableau. This has to happen before Cleanup, which nulls _me and _selectionTableau, both
        /// of which RevokeSelected uses.
        /// </summary>
        public override void OnDestroy()
        {
            if (Model.GameState.Value == EGameState.GamePlay && _me != null)
            {
                RevokeSelected();
            }

            base.OnDestroy();
            Mediator.OnLobbyButtonClick -= OnLobbyBtnPressed;
            Cleanup();
        }

        /// <summary>
        /// Reacts only when the state becomes GamePlay. It tears down with OnDestroy and then
        /// rebinds, so the previous game's mediators, queue flags and selection are discarded
        /// before OnBind and OnStart create fresh ones.
        /// </summary>
        private void GameStateUpdated(ModelChangedEventArgs obj)
        {
            if (Model.GameState.Value != EGameState.GamePlay)
                return;
            OnDestroy();
            OnBind();
            OnStart();

            // если в процессе игры гейм стейт превратился в gameplay, то по факту запускается игра
            StartGame();
        }

        /// <summary>
        /// Set as CardLandedHandler on every local foundation mediator. It picks the landing
        /// animation from the current user's active pet avatar and falls back to the Ring type when
        /// no avatar with that id is found.
        /// </summary>
        public void OnPlayerFoundationUpdated()
        {
            var avatar = _petAvatarModel.FindPetAvatarById(_usersModel.CurrentUser.Value.ActiveAvatarItemId);

            if (avatar != null)
            {
                _usersMediator.PlayPlayerFoundationUpdateAnimation(avatar.type);
            }
            else
            {
                _usersMediator.PlayPlayerFoundationUpdateAnimation(PetAvatarInfo.AvatarType.Ring);
            }
        }

        /// <summary>
        /// The steps before the _gameStarted guard run on every call: they reset the bot label and
        /// unlock boosters. The rest wires one game's subscriptions and runs again only after
        /// EndGame or Cleanup clears the flag.
        /// </summary>
        private void StartGame()
        {
            var botInfo = _runtime.DebugBotInfo;
            // Outside debug mode the bot details are blanked (empty name, strength -1), so the
            // users panel shows the same placeholder values as when no bot info exists.
            if (_platformMain.IsDebugMode == false && botInfo != null)
            {
                botInfo.BotName = string.Empty;
                botInfo.BotStrength = -1;
            }

            isBoostersLocked.SetValueAndForceNotify(false);
            Mediator.SetBoosterLock(isBoostersLocked);

            if (botInfo != null)
            {
                Mediator.UsersPanel.UpdateBotInfo(botInfo.BotName, botInfo.BotStrength);
            }
            else
            {
                Mediator.UsersPanel.UpdateBotInfo(string.Empty, -1);
            }

            if (_gameStarted)
                return;

            _gameStarted = true;
            _me = _multiplayer.MyUser;

            // When the match already has a finish time in the future, for example on rejoining,
            // the countdown is started straight away instead of waiting for
            // UserStartFinishTimerObserver.
            if (_multiplayer.FinishTimeObserver.Value > DateTime.UtcNow)
                ShowWaitPopup(_multiplayer.FinishTimeObserver.Value);

            DisposeAtDestroy(_me.OutOfCoinsStream.Subscribe(_ =>
            {
                _skReportingService.Multiple_ShowStoreNotEnoughCoins(_usersModel.CurrentUser.Value.Wallet);
                _platformMain.ShowStore();
            }));

            // A booster button is enabled only if the model allows it, boosters are not locked and
            // no surprise card is animating. CombineLatest recomputes the result whenever either
            // observable emits.
            var hintAllowedStream =
                _me.HintEnabled.CombineLatest(isBoostersLocked, (hintEnabled, hintLocked) => hintEnabled && !hintLocked && !isSurpriseCardAnimaion);

            DisposeAtDestroy(hintAllowedStream.Subscribe(isEnabled =>
            {
                Mediator.BoosterPanel.SetBoosterEnable(BoosterType.Hint, isEnabled);
            }));

            var undoAllowed =
                _me.UndoEnabled.CombineLatest(isBoostersLocked, (undoEnabled, undoLocked) => undoEnabled && !undoLocked && !isSurpriseCardAnimaion);

            DisposeAtDestroy(undoAllowed.Subscribe(isEnabled =>
            {
                if (Mediator != null)
                    Mediator.BoosterPanel.SetBoosterEnable(BoosterType.Undo, isEnabled);
            }));

            var magnetAllowed =
                _me.MagnetEnabled.CombineLatest(isBoostersLocked,
                    (magnetEnabled, magnetLocked) => magnetEnabled && !magnetLocked && !isSurpriseCardAnimaion);

            DisposeAtDestroy(magnetAllowed.Subscribe(isEnabled =>
            {
                if (Mediator != null)
                    Mediator.BoosterPanel.SetBoosterEnable(BoosterType.Magnet, isEnabled);
            }));

            // The Joker has no model-side enable flag here, so only the lock and the surprise flag
            // control it. In tutorial step GamePlay6, the Joker is switched back off right after
            // being enabled.
            DisposeAtDestroy(isBoostersLocked.Subscribe(isBoostersLocked =>
            {
                if (Mediator != null)
                {
                    Mediator.BoosterPanel.SetBoosterEnable(BoosterType.Joker, !isBoostersLocked && !isSurpriseCardAnimaion);
                    if (_tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.GamePlay6
                        && !isBoostersLocked && !isSurpriseCardAnimaion)
                        Mediator.BoosterPanel.SetBoosterEnable(BoosterType.Joker, false);
                }
            }));

            // ConnectToInitedDeskModel creates _usersMediator, so it must run before
            // ResetTimerPanel and the OnGoToWin wiring that depend on it.
            ConnectToInitedDeskModel();
            SubscribeBoostersCallbacks(Mediator.BoosterPanel);

            _gameRules = new DefaultSolitaireRules(_me, _scoresFeature);
            _usersMediator.ResetTimerPanel();
            // When the match completes, the profile is fetched first. Only inside its callback are
            // the wait popup closed, the multiplayer state set to Disconnected and the game state
            // moved to GameResult.
            DisposeAtDestroy(
                _multiplayer.MatchCompletedObserver.Subscribe(winnerIdAndMatchResult =>
                {
                    _skUserService.GetProfile(p =>
                    {
                        Core.GetModel<UsersModel>().InsertOrUpdateUser(p);
                        if (_waitOpponentPopup != null && _waitOpponentPopup.IsActive)
                            _waitOpponentPopup.Close();

                        _multiplayer.MultiplayerState = EMultiplayerState.Disconnected;
                        Model.SetGameState(EGameState.GameResult);
                    });
                })
            );

            // Only the local user's own finish-timer start triggers the countdown display.
            DisposeAtDestroy(
                _multiplayer.UserStartFinishTimerObserver.Where(u => u == _multiplayer.MyUser.UserId)
                    .Subscribe(u =>
                    {
                        OnUserStartedTimer(u);
                        Utils.Log.D("User {0} StartFinishTimerObserver", u);
                    })
            );

            // Listens for runtime gap option changes so desk tableaus can be re-laid out. Cleanup
            // removes this handler.
            SROptions.Current.PropertyChanged += OnGameOptionsChanged;

            // If the quit popup was open when the game was rebuilt, it is shown again so the
            // user's pending choice survives the restart.
            if (Model.UserTriedQuitToLobby)
            {
                OnLobbyBtnPressed();
            }

            Mediator.TableauHighlightHolder.HideEffect();
        }

        /// <summary>
        /// Gives the users panel a text provider that it calls for the remaining time. Minutes and
        /// seconds are clamped at zero. For example, 95 seconds left gives TotalMinutes 1.58, which
        /// truncates to 1, and 95 % 60 gives 35, so the text is "1:35". Any time after the finish
        /// shows "0:00".
        /// </summary>
        private void ShowWaitPopup(DateTime timerfinish)
        {
            _usersMediator.StartStuckTimer(() =>
            {
                var tss = timerfinish - DateTime.UtcNow;
                int min = (int)Mathf.Clamp((int)tss.TotalMinutes, 0, float.PositiveInfinity);
                int sec = (int)Mathf.Clamp((int)tss.TotalSeconds % 60, 0, float.PositiveInfinity);
                return $"{min}:{sec:D2}";
            });
        }

        private void OnUserStartedTimer(string player)
        {
            ShowWaitPopup(_multiplayer.FinishTimeObserver.Value);
        }

        /// <summary>
        /// Reports the lobby tap and marks the quit as attempted, then shows the confirmation
        /// popup. Confirm ends the game as Surrendering and Decline only clears the flag. Both
        /// paths report the current scores of both sides.
        /// </summary>
        private void OnLobbyBtnPressed()
        {
            _soundHelper.PlayButtonTap(1f);
            _skReportingService.Gameplay_Lobby(_multiplayer.CurrentMatchId, _me.Desk.ScoreObserver.Value,
                _me.OpponentFoundations.ScoreObserver.Value);

            Model.UserTriedQuitToLobby = true;
            var popUp = Core.Context.WindowContext.ShowLobbyQuitPopup(() =>
            {
                _skReportingService.Gameplay_LeaveGamePopup_Confirm(_multiplayer.CurrentMatchId,
                    _me.Desk.ScoreObserver.Value, _me.OpponentFoundations.ScoreObserver.Value);
                Model.UserTriedQuitToLobby = false;
                EndGame(WinType.Surrendering);
            }, () =>
            {
                _skReportingService.Gameplay_LeaveGamePopup_Decline(_multiplayer.CurrentMatchId,
                    _me.Desk.ScoreObserver.Value, _me.OpponentFoundations.ScoreObserver.Value);
                Model.UserTriedQuitToLobby = false;
            });

            // попап закроется, если экран станет недоступен (тнагрузка, обновление и т.п.)
            Model.GameState.Where(state => state == EGameState.GameResult).First()
                .Subscribe(state =>
                {
                    Model.UserTriedQuitToLobby = false;
                    popUp.Hide(null);
                }
                );
        }

        /// <summary>
        /// Clears _gameStarted even when there is no user. While any tutorial step is active, the
        /// game always ends as BoardCompleted, whatever type was requested.
        /// </summary>
        private void EndGame(WinType endType)
        {
            _gameStarted = false;

            if (_me == null)
                return;

            var result = _tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.None
                ? endType
                : WinType.BoardCompleted;
            _me.EndMyGame(result);
        }

        /// <summary>
        /// Subscribed to the users panel's OnGoToWin. It reports the end-of-game event, ends the
        /// game as Stuck and plays the end sound.
        /// </summary>
        private void EndGame()
        {
            _skReportingService.Gameplay_EndGame(_multiplayer.CurrentMatchId, _me.Desk.ScoreObserver.Value,
                _me.OpponentFoundations.ScoreObserver.Value);
            EndGame(WinType.Stuck);
            _soundHelper.PlayEndGame(1f);
        }

        /// <summary>
        /// Resets everything StartGame and ConnectToInitedDeskModel built. _runtime.RemoveAll
        /// empties the shared registries, so the next connect can register the same card and
        /// tableau ids again. The reset flags let the next StartGame pass its guard.
        /// </summary>
        private void Cleanup()
        {
            foreach (var m in spawnedMediators)
            {
                m.OnDestroy();
            }

            _runtime.RemoveAll();

            spawnedMediators.Clear();
            _me = null;
            _gameStarted = false;
            _selectionTableau = null;
            _moveProcessing = false;
            _dragStarterId = -1;

            Mediator.BoosterPanel.ClenupEvents();

            if (_waitOpponentPopup != null && _waitOpponentPopup.IsActive)
                _waitOpponentPopup.Close();

            if (_usersMediator != null)
                _usersMediator.OnGoToWin -= EndGame;

            SROptions.Current.PropertyChanged -= OnGameOptionsChanged;
        }

        /// <summary>
        /// Builds the visual side of the local desk. It creates one card mediator per model card
        /// under the Starter root, then tableau mediators by type, where views are matched to
        /// tableau ids by position. It subscribes to desk update streams and creates the users
        /// panel plus the two sets of foundation mini-mediators. Finally it starts every spawned
        /// mediator.
        /// </summary>
        private void ConnectToInitedDeskModel()
        {
            foreach (var card in _me.Desk.Cards.Values)
            {
                var cardMediator = MediatorFactory.InitMediatorForView<CardViewMediator, CardView>(
                    _resources.NewView<CardView>(), Mediator.Starter.GetRoot(),
                    $"({card.Suit},{card.Rank}, {card.BonusType})");
                cardMediator.Show();
                cardMediator.SetIgnoreRaycast(false);
                cardMediator.SetVisualCollection(_resources.DefaultDeck);

                cardMediator.BindModel(_resources);
                cardMediator.BindDesk(_me.Desk);

                cardMediator.Id = card.Id;
                cardMediator.IsSurprizeCard = card.IsSurprize;
                cardMediator.UpdateView(null);

                spawnedMediators.Add(cardMediator);
                SubscribeCardToEvents(cardMediator);

                // cardsPool maps a card id to its mediator. BeginDrag uses it to find the mediator
                // of the first opened card when a closed card is grabbed.
                _runtime.cardsPool.Add(cardMediator.Id, cardMediator);
            }


            // The nth Desk tableau id, in the dictionary's enumeration order, is paired with the
            // nth view in DeckTableaus. The callback wires input events before the mediator is
            // bound to the desk.
            foreach (var deskTableau in ConnectSpawnedTableauMediators<DeskTableauMediator, DeskTableauView>(
                _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Desk).Select(t => t.Key).ToList(),
                Mediator.DeckTableaus,
                SubscrubeTableauToEvents
            ))
            {
                UpdateGaps(deskTableau);
                deskTableau.BindModel(Model);
                deskTableau.UpdateView(_me.Desk.Tableaus[deskTableau.Id]);
                // If a joker was in its Prepare state when the desk was rebuilt, desk tableaus
                // start out selected, matching the joker flow in which a deselected tableau marks
                // the tap target.
                deskTableau.IsSelected = _me.BoostersUsage.JokerUsageInfo.state == JokerBoosterUsageState.Prepare;
            }

            foreach (var foundationTableau in ConnectSpawnedTableauMediators<FoundationTableauMediator, FoundationTableauView>(
               _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Foundation).Select(t => t.Key).ToList(),
                Mediator.Foundations,
                SubscribeFoundationToEvents
            ))
            {
                foundationTableau.UpdateView(_me.Desk.Tableaus[foundationTableau.Id]);
            }

            // The registry is filtered down to foundation mediators so each one reports card
            // landings to OnPlayerFoundationUpdated.
            foreach (var foundation in _runtime.localTableauMediators.Select(x => x.Value).ToArray().Where(t => t is FoundationTableauMediator))
            {
                var foundationMediator = (FoundationTableauMediator)foundation;
                foundationMediator.CardLandedHandler = () => OnPlayerFoundationUpdated();
            }

            // After any Stock or Waste update, the end-game button appears once both are empty,
            // meaning there are no cards left to draw. The first Stock and first Waste tableau are
            // looked up again on every update.
            DisposeAtDestroy(
                _me.Desk.TableauUpdateObserver
                    .Where(command => command.runtimeTableauInfo != null &&
                                      (command.runtimeTableauInfo.type == TableauType.Stock ||
                                       command.runtimeTableauInfo.type == TableauType.Waste))
                    .Subscribe(command =>
                    {
                        var stockId = _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Stock).ToArray()[0].Value
                            .tableauId;
                        var wasteId = _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Waste).ToArray()[0].Value
                            .tableauId;
                        if (_me.Desk.Tableaus[stockId].cards.Count == 0 &&
                            _me.Desk.Tableaus[wasteId].cards.Count == 0)
                            _usersMediator.ShowEndGAmeButton();
                    })
            );


            // Any update to a foundation advances the tutorial when it is at the step waiting for
            // an ace drop (GamePlay2) or a two-onto-ace drop (GamePlay5).
            DisposeAtDestroy(
                _me.Desk.TableauUpdateObserver
                    .Where(command => command.runtimeTableauInfo.type == TableauType.Foundation)
                    .Subscribe(command =>
                    {
                        if (_tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.GamePlay2)
                        {
                            _tutorialModel.NotifyAceDraggedToFoundation();
                        }

                        if (_tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.GamePlay5)
                        {
                            _tutorialModel.NotifyTwoDraggedToAceInFoundation();
                        }
                    })
            );

            DisposeAtDestroy(
                _me.Desk.TableauUpdateObserver
                    .Where(command => command.runtimeTableauInfo.type == TableauType.Desk)
                    .Subscribe(command =>
                    {
                        if (_tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.GamePlay4)
                        {
                            // Subtracting 9 gives the same tutorial-relative tableau index used in
                            // CanInteractInTutorial. For example, a tableau with id 11 maps to 2,
                            // which is the tableau this step checks for.
                            if (command.runtimeTableauInfo.tableauId - 9 == 2)
                                _tutorialModel.NotifyTenDraggedToJack();
                        }
                    })
            );

            // Once a winner is announced, all boosters are locked for the rest of the match.
            DisposeAtDestroy(_multiplayer.WinnerObserver.Subscribe(
                (s) => { isBoostersLocked.SetValueAndForceNotify(true); }));

            // There is exactly one selection view, so First() takes the single created mediator
            // and any extra selection ids are ignored. At least one Selection tableau id must
            // exist, because the view loop indexes into the id list.
            _selectionTableau = ConnectSpawnedTableauMediators<SelectionTableauMediator, SelectionTableauView>(
                    _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Selection).Select(t => t.Key).ToList(),
                    new[] { Mediator.SelectionTableau })
                .First();
            foreach (var stock in ConnectSpawnedTableauMediators<StockTableauMediator, StockTableauView>(
                _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Stock).Select(t => t.Key).ToList(),
                new[] { Mediator.Stock },
                SubscribeStockToEvents))
            {
                stock.UpdateView(_me.Desk.Tableaus[stock.Id]);
            }

            foreach (var waste in ConnectSpawnedTableauMediators<WasteTableauMediator, WasteTableauView>(
                _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Waste).Select(t => t.Key).ToList(),
                new[] { Mediator.Waste }
            ))
            {
                waste.UpdateView(_me.Desk.Tableaus[waste.Id]);
            }

            // The starter tableau holds the root that card views are parented to (see
            // Mediator.Starter.GetRoot above).
            _starterTableau = ConnectSpawnedTableauMediators<StarterTableauMediator, StarterTableauView>(
                _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Starter).Select(t => t.Key).ToList(),
                new[] { Mediator.Starter }).First();

            // The users panel mediator is bound to the multiplayer, users and session models and
            // registered in _runtime, so other mediators can reach it. Its OnGoToWin triggers the
            // parameterless EndGame.
            _usersMediator = MediatorFactory.InitMediatorForView<UsersPanelMediator, UsersPanelView>(Mediator
                    .UsersPanel);
            _usersMediator.BindModel(Core.GetModel<MultiplayerModel>(), Core.GetModel<UsersModel>(), Model);
            spawnedMediators.Add(_usersMediator);
            _usersMediator.OnGoToWin += EndGame;
            _usersMediator.BindModel(_petAvatarModel);
            _runtime.usersPanelMediator = _usersMediator;
            _runtime.gameplayWindowMediator = this.Mediator;

            ///initialize oponent foundations
            var ids = _me.OpponentFoundations.Foundations.Keys.ToList();

            var idIndex = 0;
            foreach (var of in _usersMediator.OpponentFoundations)
            {
                var opf = MediatorFactory.InitMediatorForView<OpponentFoundationMediator, OpponentFoundationView>(of);
                opf.Id = ids[idIndex++];
                spawnedMediators.Add(opf);
                opf.BindModel(_resources);
                opf.BindDesk(_me.OpponentFoundations);
                _runtime.opponentMediators.Add(opf.Id, opf);
            }

            ///initialize my foundations
            var ids2 = _me.Desk.Tableaus.Where(t => t.Value.type == TableauType.Foundation).Select(t => t.Key)
                .ToList();

            var idIndex2 = 0;

            // The player's own foundation minis reuse the opponent mediator type but are bound to
            // the local desk. They are not added to _runtime.opponentMediators.
            foreach (var of in _usersMediator.MyFoundations)
            {
                var opf = MediatorFactory.InitMediatorForView<OpponentFoundationMediator, OpponentFoundationView>(of);
                opf.Id = ids2[idIndex2++];
                spawnedMediators.Add(opf);
                opf.BindModel(_resources);

                opf.BindDesk(_me.Desk);
            }

            _runtime.OpponentIcon = _usersMediator.OpponentIcon.GetComponent<RectTransform>();
            _runtime.UsersPanelMediator = _usersMediator;

            // OnStart runs only after every mediator has been bound, so card, tableau and panel
            // mediators all start against a fully registered runtime.
            foreach (var m in spawnedMediators)
                m.OnStart();
        }

        /// <summary>
        /// Desk tableau spacing depends on device orientation: portrait uses the Portrait gap
        /// options and anything else uses the Landscape ones. Closed and opened gaps are passed
        /// separately.
        /// </summary>
        private void UpdateGaps(DeskTableauMediator mediator)
        {
            var openedCardsGap = Core.Context.InputContext.DeviceOrientation == DeviceOrientation.Portrait
                ? SROptions.Current.OpenedCardsGapPortrait
                : SROptions.Current.OpenedCardsGapLandscape;
            var closedCardsGap = Core.Context.InputContext.DeviceOrientation == DeviceOrientation.Portrait
                ? SROptions.Current.ClosedCardsGapPortrait
                : SROptions.Current.ClosedCardsGapLandscape;

            mediator.SetGaps(closedCardsGap, openedCardsGap);
        }

        /// <summary>
        /// Creates one mediator per view and takes tableau ids by matching position, so tableauIds
        /// needs at least as many entries as views. The init callback runs before BindModel and
        /// BindDesk. The result is a filled List, so every mediator is created and registered in
        /// localTableauMediators even when the caller only takes First().
        /// </summary>
        private IEnumerable<TTableauMediator> ConnectSpawnedTableauMediators<TTableauMediator, TView>(
            List<int> tableauIds,
            TView[] views,
            Action<TTableauMediator> initCallback = null)
            where TTableauMediator : TableauMediatorBase<TView>
            where TView : TableauViewBase
        {
            var result = new List<TTableauMediator>();
            int index = 0;
            foreach (var view in views)
            {
                var m = MediatorFactory.InitMediatorForView<TTableauMediator, TView>(view);
                m.Id = tableauIds[index++];
                spawnedMediators.Add(m);
                initCallback?.Invoke(m);
                m.BindModel(_runtime);
                m.BindDesk(_me.Desk);
                result.Add(m);
                _runtime.localTableauMediators.Add(m.Id, m);
            }

            return result;
        }

        /// <summary>
        /// Plays the tap sound even when no game is active. The booster is used only while _me
        /// exists.
        /// </summary>
        private void HintPressed()
        {
            _soundHelper.PlayHintPressed(1f);

            if (_me != null)
            {
                _me.UseBooster(BoosterType.Hint);
            }
        }

        private void UndoPressed()
        {
            _soundHelper.PlayUndoPressed(1f);

            if (_me != null)
            {
                _me.UseBooster(BoosterType.Undo);
            }
        }

        private void JokerPressed()
        {
            _soundHelper.PlayJokerPressed(1f);

            if (_me != null)
            {
                _me.UseBooster(BoosterType.Joker);
            }
        }

        /// <summary>
        /// Unlike the other boosters, the sound is chosen after UseBooster from the resulting
        /// magnet state, so the same button plays the activate or the deactivate sound.
        /// </summary>
        private void MagnetPressed()
        {
            if (_me != null)
            {
                _me.UseBooster(BoosterType.Magnet);

                if (_me.BoostersUsage.MagnetUsageInfo.state == MagnetBoosterUsageState.Active)
                {
                    _soundHelper.PlayMagnetActivated(1f);
                }
                else
                {
                    _soundHelper.PlayMagnetDeactivated(1f);
                }
            }
        }

        /// <summary>
        /// Builds the tutorial bubble text from the per-game joker limit. It falls back to "ONCE"
        /// while the settings feature is not loaded, and a limit of 4 gives "4 TIMES". Each price
        /// is set before its press handler is attached.
        /// </summary>
        private void SubscribeBoostersCallbacks(BoosterButtonsPanel mediatorBoosterPanel)
        {
            var jokerLimitText = "ONCE";
            if (_gameSettingsFeature != null)
            {
                switch (_gameSettingsFeature.MaxJokerAmountPerGame)
                {
                    case 1: jokerLimitText = "ONCE";
                        break;
                    case 2:
                        jokerLimitText = "TWICE";
                        break;
                    case 3:
                        jokerLimitText = "THRICE";
                        break;
                    default:
                        jokerLimitText = _gameSettingsFeature.MaxJokerAmountPerGame + " TIMES"; 
                        break;
                }               
            }
            mediatorBoosterPanel.SetJokerLimitationTextToTutorialBuble(
                "THE JOKER BOOSTER CAN BE USED ONLY " + jokerLimitText + " IN A GAME");

            UpdateBosterPrices(BoosterType.Hint);
            mediatorBoosterPanel.hintPressed += HintPressed;

            UpdateBosterPrices(BoosterType.Joker);
            mediatorBoosterPanel.jokerPressed += JokerPressed;

            UpdateBosterPrices(BoosterType.Undo);
            mediatorBoosterPanel.undoPressed += UndoPressed;

            UpdateBosterPrices(BoosterType.Magnet);
            mediatorBoosterPanel.magnetPressed += MagnetPressed;

            // Gates the buttons by tutorial step: each Boosters step enables only the booster it
            // teaches, gameplay and end-game steps disable all four, and None enables all four.
            // Steps not listed leave the previous settings in place.
            DisposeAtDestroy(
                _tutorialModel.CurrentStep.Subscribe(steps =>
                {
                    switch (steps)
                    {
                        case TutorialModel.TutorialSteps.None:
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Hint, true);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Joker, true);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Magnet, true);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Undo, true);
                            break;
                        case TutorialModel.TutorialSteps.Boosters1:
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Hint, true);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Joker, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Magnet, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Undo, false);
                            break;
                        case TutorialModel.TutorialSteps.Boosters2:
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Hint, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Joker, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Magnet, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Undo, true);
                            break;
                        case TutorialModel.TutorialSteps.Boosters3:
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Hint, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Joker, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Magnet, true);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Undo, false);
                            break;
                        case TutorialModel.TutorialSteps.Boosters4:
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Hint, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Joker, true);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Magnet, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Undo, false);
                            break;
                        case TutorialModel.TutorialSteps.GamePlay1:
                        case TutorialModel.TutorialSteps.GamePlay2:
                        case TutorialModel.TutorialSteps.GamePlay3:
                        case TutorialModel.TutorialSteps.GamePlay4:
                        case TutorialModel.TutorialSteps.GamePlay5:
                        case TutorialModel.TutorialSteps.GamePlay6:
                        case TutorialModel.TutorialSteps.GamePlay7:
                        case TutorialModel.TutorialSteps.EndGameTutorial:
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Hint, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Joker, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Magnet, false);
                            mediatorBoosterPanel.SetBoosterEnableInTutorial(BoosterType.Undo, false);
                            break;
                    }
                }));

            // Completing a Boosters tutorial step fires the matching booster, as if its button had
            // been pressed.
            DisposeAtDestroy(
                _tutorialModel.CompletedStep.Subscribe(steps =>
                {
                    switch (steps)
                    {
                        case TutorialModel.TutorialSteps.Boosters1:
                            HintPressed();
                            break;
                        case TutorialModel.TutorialSteps.Boosters2:
                            UndoPressed();
                            break;
                        case TutorialModel.TutorialSteps.Boosters3:
                            MagnetPressed();
                            break;
                        case TutorialModel.TutorialSteps.Boosters4:
                            JokerPressed();
                            break;
                    }
                }));

            // After a booster purchase, only that booster's price label is refreshed.
            DisposeAtDestroy(
                _me.BoosterBuy.Subscribe(type =>
                {
                    UpdateBosterPrices(type);
                }));
        }

        /// <summary>
        /// Shows a price of 0 when the user has a free booster of that type, along with the free
        /// count, and otherwise the shop cost. The magnet label is not touched while the magnet is
        /// active, and the Joker label goes through SetBombPrice.
        /// </summary>
        void UpdateBosterPrices(BoosterType type)
        {
            var shopItemsContext = _multiplayer.MyUser.ShopContext;
            var user = _usersModel.CurrentUser.Value;
            var freeCount = user.GetCountOfFreeBooster(_itemsModel.GetBoosterItemId(type));
            var price = shopItemsContext.GetBoosterCost(type);

            switch (type)
            {
                case BoosterType.Hint:
                    Mediator.BoosterPanel.SetHintPrice(
                        user.HaveFreeBooster(_itemsModel.GetBoosterItemId(BoosterType.Hint)) ? 0 : price, freeCount);
                    break;
                case BoosterType.Joker:
                    Mediator.BoosterPanel.SetBombPrice(
                        user.HaveFreeBooster(_itemsModel.GetBoosterItemId(BoosterType.Joker)) ? 0 : price, freeCount);
                    break;
                case BoosterType.Magnet:
                    if (_me.BoostersUsage.MagnetUsageInfo.state != MagnetBoosterUsageState.Active)
                        Mediator.BoosterPanel.SetMagnetPrice(
                            user.HaveFreeBooster(_itemsModel.GetBoosterItemId(BoosterType.Magnet)) ? 0 : price, freeCount);
                    break;
                case BoosterType.Undo:
                    Mediator.BoosterPanel.SetUndoPrice(
                        user.HaveFreeBooster(_itemsModel.GetBoosterItemId(BoosterType.Undo)) ? 0 : price, freeCount);
                    break;
            }
        }

        /// <summary>
        /// Tapping the stock draws one card to the waste. When the stock is empty, it moves all
        /// waste cards back to the stock. The waste count is read when the move is dequeued, not
        /// when it is queued.
        /// </summary>
        private void SubscribeStockToEvents(StockTableauMediator stock)
        {
            stock.PointerDown += () =>
            {
                var cards = _me.Desk.Tableaus[stock.Id].cards;
                int wasteId =
                    _me.Desk.Tableaus.FirstOrDefault(t => t.Value.type == TableauType.Waste).Value.tableauId;
                if (cards.Any())
                {
                    QueueMove(stock.Id, () => { return 1; }, wasteId);
                    return;
                }
                else
                {
                    QueueMove(wasteId, () => { return _me.Desk.Tableaus[wasteId].cards.Count; }, stock.Id);
                    return;
                }
            };
        }

        /// <summary>
        /// Runs every frame during a drag. While a desk or foundation tableau is recorded as the
        /// drop target, it leaves the drag alone so the Drop handler can complete it. Otherwise,
        /// once no touch and no left mouse button is held, the selection is returned to its source.
        /// </summary>
        private void Tick()
        {
            if (_dragStarterId != -1)
            {                
                if (_tableauSelectedForCardDrop != -1)
                    if (_me.Desk.Tableaus[_tableauSelectedForCardDrop].type == TableauType.Desk ||
                        _me.Desk.Tableaus[_tableauSelectedForCardDrop].type == TableauType.Foundation)
                        return;
                if (Input.touchCount == 0 && !Input.GetMouseButton(0))
                {
                    RevokeSelected();
                    return;
                }
            }
        }

        /// <summary>
        /// A drop on a foundation pushes the selection only when the rules allow it. An empty
        /// selection or a rejected push does nothing here, which leaves EndDrag or Tick to return
        /// the cards.
        /// </summary>
        private void SubscribeFoundationToEvents(FoundationTableauMediator foundation)
        {
            foundation.Drop += (data) =>
            {
                var selection = _me.Desk.Tableaus.FirstOrDefault(t => t.Value.type == TableauType.Selection).Value;
                if (selection.cards.Count == 0)
                    return;
                if (_gameRules.CanPushCardsTo(selection.cards, foundation.Id))
                {
                    PushSelectedCardsTo(foundation.Id);
                }
            };

            foundation.PointerEnter += () => { _tableauSelectedForCardDrop = foundation.Id; };
            foundation.PointerExit += () => { _tableauSelectedForCardDrop = -1; };
        }

        /// <summary>
        /// Dropping a non-empty selection on a desk tableau pushes it when the rules allow it.
        /// Dropping with nothing selected queues a revoke. A rejected push is left for EndDrag or
        /// Tick to return.
        /// </summary>
        private void SubscrubeTableauToEvents(DeskTableauMediator tableau)
        {
            tableau.Drop += (data) =>
            {
                if (_selectionTableau.CardsCount > 0)
                {
                    if (_gameRules.CanPushCardsTo(_me.Desk.Tableaus[_selectionTableau.Id].cards, tableau.Id))
                    {
                        PushSelectedCardsTo(tableau.Id);
                    }
                }
                else
                {
                    RevokeSelected();
                }
            };

            // While the joker is in its Prepare state, pointer down deselects the tableau and
            // begin drag selects it again. A plain tap therefore arrives at PointerUp deselected,
            // but a drag does not.
            tableau.PointerDown += () =>
            {
                if (_me.BoostersUsage.JokerUsageInfo.state == JokerBoosterUsageState.Prepare)
                {
                    tableau.IsSelected = false;
                }
            };

            tableau.BeginDrag += (data) =>
            {
                if (_me.BoostersUsage.JokerUsageInfo.state == JokerBoosterUsageState.Prepare)
                {
                    tableau.IsSelected = true;
                }
            };

            // During a drag, hovering a tableau highlights its cards. An empty tableau gets a
            // fixed-size highlight placed at the tableau instead.
            tableau.PointerEnter += () =>
            {
                ///highlight cards over me
                if (_dragStarterId != -1)
                {
                    var cardViews = tableau.GetCards();
                    if (cardViews.Length <= 0)
                    {
                        Mediator.TableauHighlightHolder.MakeEffect(tableau, new Vector2(207f, 282f));
                    }
                    else Mediator.TableauHighlightHolder.MakeEffect(cardViews);
                }
            };

            tableau.PointerExit += () =>
            {
                Mediator.TableauHighlightHolder.HideEffect();
            };

            // The joker target is chosen on PointerUp. A tableau that contains at least one closed
            // card finishes the joker, locks boosters and starts the bomb animation, and MakeJoker
            // runs after JokerBombTotalDuration seconds. Any other tableau is re-selected as not
            // valid. The tutorial is notified in both cases.
            tableau.PointerUp += () =>
            {
                if (_me.BoostersUsage.JokerUsageInfo.state == JokerBoosterUsageState.Prepare && !tableau.IsSelected)
                {
                    var tableauItemsIds = _me.Desk.Tableaus[tableau.Id].cards.ToList();
                    var tableauItems = tableauItemsIds.Select(id => _me.Desk.Cards[id]).ToList();

                    if (tableauItems.Any() && tableauItems.Any(i => i.IsOpened == false))
                    {
                        _soundHelper.PlayJokerTableuSelected(1f);
                        _me.BoostersUsage.JokerUsageInfo = new JokerBoosterUsageInfo(JokerBoosterUsageState.Finished, tableau.Id);
                        isBoostersLocked.SetValueAndForceNotify(true);
                        _me.StartJokerBombAnimation();

                        DisposeAtDestroy(
                            Observable.Timer(TimeSpan.FromSeconds(WasteTableauView.JokerBombTotalDuration))
                                .Subscribe(_ => { _me.MakeJoker(tableau.Id); }));
                    }
                    else
                    {
                        tableau.IsSelected = true;
                    }

                    _tutorialModel.NotifyTableuSelectedForBomb();
                }
            };
        }

        /// <summary>
        /// Outside the tutorial every card is allowed. During it, the pair (tableau id minus 9,
        /// index in that tableau) must be in the step's candidate list. For example, the fourth
        /// card of tableau 10 is (1, 3). Rejected opened cards play the refusal animation, and
        /// closed ones fail silently.
        /// </summary>
        private bool CanInteractInTutorial(CardViewMediator card)
        {
            if (_tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.None)
                return true;

            var tableauId = card.TableauOwner;
            var cardInd = card.Desk.Tableaus[tableauId].cards.IndexOf(card.Id);

            var candidates = _tutorialModel.CardsInCurrentStep.Value;
            if (candidates.Contains(new Tuple<int, int>(tableauId - 9, cardInd)) == false)
            {
                if (card.IsOpened)
                    card.PlayCantAutoDrag();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Move the card to the first suitable foundation
        /// </summary>
        /// <param name="card"></param>
        /// <returns>True, if the card is moved</returns>
        private bool MoveCardToFoundation(CardViewMediator card, Vector2 mousePos)
        {
            var tableauItems = _me.Desk.Tableaus[card.TableauOwner].cards;
            if (tableauItems.IndexOf(card.Id) != tableauItems.Count - 1)
                return false;

            var foundations = _me.Desk.Tableaus.Values.Where(t => t.type == TableauType.Foundation);
            foreach (var f in foundations)
            {
                if (f.tableauId == card.TableauOwner)
                    continue;

                if (_gameRules.CanPushCardsTo(new[] { card.Id }, f.tableauId) == false)
                    continue;

                LastDragPoint = mousePos;
                QueueMove(card.TableauOwner, () => { return 1; }, f.tableauId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Move the card + all right cards to the first suitable deck
        /// </summary>
        /// <param name="card"></param>
        /// <returns>True, if the cards were moved</returns>
        private bool MoveCardToDesk(CardViewMediator card, Vector2 mousePos)
        {
            var desks = _me.Desk.Tableaus.Values.Where(t => t.type == TableauType.Desk);
            var tableauItems = _me.Desk.Tableaus[card.TableauOwner].cards;
            var cardIndex = tableauItems.IndexOf(card.Id);
            var cardsToSelect = tableauItems.Skip(cardIndex).ToArray();

            foreach (var d in desks)
            {
                if (d.tableauId == card.TableauOwner)
                    continue;

                if (_gameRules.CanPushCardsTo(cardsToSelect, d.tableauId) == false)
                    continue;

                LastDragPoint = mousePos;
                QueueMove(card.TableauOwner, () => cardsToSelect.Length, d.tableauId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a tap. It reports taps on the top card when it is closed, then applies the
        /// tutorial and rules checks. For non-foundation cards it tries a foundation, then a desk
        /// tableau, then, for a waste card with an empty stock, recycling the waste. Anything left
        /// over, including cards already on a foundation, plays the refusal animation.
        /// </summary>
        private void CardSingleTapHandler(CardViewMediator card, Vector2 mousePos)
        {
            var tableauInfo = _me.Desk.Tableaus[card.TableauOwner];
            var cardInfo = _me.Desk.Cards[card.Id];

            if (!card.IsViewOpened && tableauInfo.cards.IndexOf(card.Id) == tableauInfo.cards.Count - 1)
            {
                _skReportingService.TapOnLastClosedCard(_multiplayer.CurrentMatchId, false,
                    cardInfo.Suit.ToString(), cardInfo.Rank.ToString(), card.TableauOwner);
            }

            if (!CanInteractInTutorial(card))
                return;

            if (!_gameRules.CanInteractWithCard(_me.Desk.Cards[card.Id]))
                return;

            if (_me.Desk.Tableaus[card.TableauOwner].type != TableauType.Foundation)
            {
                var moved = MoveCardToFoundation(card, mousePos);
                if (moved)
                    return;

                moved = MoveCardToDesk(card, mousePos);
                if (moved)
                    return;

                //Если этой карте не нашлось места ни в фундаменте, ни в колоде, то пытаемся передвинуть Waste в Stock
                if (_me.Desk.Tableaus[card.TableauOwner].type == TableauType.Waste)
                {
                    int wasteId = _me.Desk.Tableaus.FirstOrDefault(t => t.Value.type == TableauType.Waste).Value
                        .tableauId;
                    int stockId = _me.Desk.Tableaus.FirstOrDefault(t => t.Value.type == TableauType.Stock).Value
                        .tableauId;
                    if (_me.Desk.Tableaus[stockId].cards.Count == 0)
                    {
                        QueueMove(wasteId, () => { return _me.Desk.Tableaus[wasteId].cards.Count; }, stockId);
                        return;
                    }
                }
            }

            card.PlayCantAutoDrag();
        }

        private void SubscribeCardToEvents(CardViewMediator card)
        {
            // Taps are ignored while a move is waiting for its server response, so a tap cannot
            // act on a desk that is about to change.
            card.SingleTap += (d) =>
            {
                if (_moveProcessing == false)
                    CardSingleTapHandler(card, d.currentInputModule.input.mousePosition);
            };


            // Starting a drag is refused during the tutorial check, while the selection already
            // holds cards, or for foundation cards. Grabbing a closed card instead drags from the
            // lowest opened card of the same tableau. For example, in [closed, closed, open3,
            // open4], the drag starts at open3 with two cards, snapped to the grabbed card's rect.
            card.BeginDrag += (data) =>
            {
                if (!CanInteractInTutorial(card))
                    return;

                bool wasSelectedAnotherCard =
                    _me.Desk.Tableaus.FirstOrDefault(t => t.Value.type == TableauType.Selection).Value.cards.Count != 0;
                if (wasSelectedAnotherCard)
                    return;

                //return if this is a foundation
                if (_me.Desk.Tableaus.ContainsKey(card.TableauOwner) &&
                    (_me.Desk.Tableaus[card.TableauOwner].type == TableauType.Foundation))
                    return;

                //if draging the unopened card, try to recursive drag the first opened set
                if (!_gameRules.CanInteractWithCard(_me.Desk.Cards[card.Id]))
                {
                    var unopenedTableau = _me.Desk.Tableaus[card.TableauOwner];
                    var openedTableaus = unopenedTableau.cards.Where(ind => _me.Desk.Cards[ind].IsOpened);

                    if (openedTableaus.Count() <= 0) return;

                    var firstOpenedCardId = openedTableaus.First();
                    var firstOpenedCard = _runtime.cardsPool[firstOpenedCardId];
                    SelectCardsToSelectedCard(firstOpenedCard, data.currentInputModule.input, card.GetRectTransform());
                    return;
                }

                SelectCardsTo(card, data.currentInputModule.input);
            };

            // Moves the selection by the world-space distance since the last drag event. For
            // example, a last point of (1,1) and a current point of (1.5,1) give a delta of
            // (0.5,0). The final setter call then stores the new pointer in place of the delta
            // written just before.
            card.Drag += (data) =>
            {
                //translate and save relative translation
                var mousePos = data.currentInputModule.input.mousePosition;
                var pointerPos = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 100));
                var delta = _lastDragPoint = pointerPos - (Vector3)LastDragPoint;
                _selectionTableau.Translate(delta);
                LastDragPoint = data.currentInputModule.input.mousePosition;
            };

            // Dropping onto a card: an empty selection is ignored, and dropping onto one of the
            // selected cards cancels the drag. A desk or foundation card accepts the selection
            // when the rules allow. Every other case returns the cards to their source.
            card.Drop += (data) =>
            {
                //return if no totch over mediators on release
                if (_selectionTableau.CardsCount <= 0)
                    return;
                var selectionTableau = _me.Desk.Tableaus[_selectionTableau.Id];

                //drop selection over itself - cancel drag
                if (selectionTableau.cards.Any(c => c == card.Id))
                {
                    RevokeSelected();
                    return;
                }

                var tableau = _me.Desk.Tableaus[card.TableauOwner];
                if (tableau.type == TableauType.Desk ||
                    tableau.type == TableauType.Foundation)
                {
                    if (_gameRules.CanPushCardsTo(selectionTableau.cards, card.TableauOwner))
                    {
                        PushSelectedCardsTo(card.TableauOwner);
                        return;
                    }
                }

                RevokeSelected();
            };

            // EndDrag always queues a revoke. If the selection was already pushed, the Selection
            // tableau is empty when PushMoves evaluates the revoke's count, so that move is
            // dropped without being sent.
            card.EndDrag += (data) => { RevokeSelected(); };

            // Reads the newest move-history entry. The match sound is skipped when this is a fresh
            // OpenSuccess (different from the previous result) for an opened card. Otherwise it
            // plays when this card is the top of its tableau. The result is remembered for the
            // next call either way.
            card.CardUpdatedOnDesck = (pos) =>
            {
                var response = _multiplayer.MyUser.movesHistory.Reverse().ToArray();
                if (response.Length == 0) return;

                if (response[0].result == CardsActionResultType.OpenSuccess && response[0].result != _prevResult &&
                    card.IsOpened)
                {
                }
                else
                {
                    RuntimeTableauInfo cardTableau;
                    if (_me.Desk.Tableaus.TryGetValue(card.TableauOwner, out cardTableau))
                    {
                        var cardCommonCollectionInd = cardTableau.cards.IndexOf(card.Id);
                        if (cardCommonCollectionInd == cardTableau.cards.Count - 1)
                        {
                            _soundHelper.PlayTableauMatch(1f);
                        }
                    }
                }

                _prevResult = response[0].result;
            };

            // A surprise reveal blocks input: it increments the counter, sets the flag, makes all
            // tableaus ignore raycasts, force-notifies the booster lock and starts the animation.
            card.SurprizeCardOppened = () =>
            {
                _surprizeCardAnimating++;
                isSurpriseCardAnimaion = true;
                LockAllTableaus(true);

                isBoostersLocked.SetValueAndForceNotify(true);
                _me.StartSurpriseAnimation();
            };

            card.CardOppened = (pos) =>
            {
                if (_runtime.OnCardOpenned != null)
                    _runtime.OnCardOpenned.Invoke(pos);
            };

            // Reports the collection, mapping Bomb to the Joker booster. Input is unlocked only
            // when no reveal is still animating and the next card is not a surprise. It then sends
            // the collected item to the match service and adds it locally as a free booster. For
            // Coins, bType keeps its default of Undo, so the Undo price is the one refreshed.
            card.SurpriseCollected = (type, count) =>
            {
                if (type == SurprizeCardTypes.Coins)
                {
                    _skReportingService.SurpriseCard_Collect_Coins(_multiplayer.CurrentMatchId, count,
                        _me.Desk.ScoreObserver.Value,
                        _me.OpponentFoundations.ScoreObserver.Value);
                }
                else
                {
                    var boosterType = BoosterType.Undo;
                    switch (type)
                    {
                        case SurprizeCardTypes.Bomb:
                            boosterType = BoosterType.Joker;
                            break;
                        case SurprizeCardTypes.Magnet:
                            boosterType = BoosterType.Magnet;
                            break;
                        case SurprizeCardTypes.Hint:
                            boosterType = BoosterType.Hint;
                            break;
                        case SurprizeCardTypes.Undo:
                            boosterType = BoosterType.Undo;
                            break;
                    }

                    _skReportingService.SurpriseCard_Collect_Booster(_multiplayer.CurrentMatchId, count, boosterType,
                        _me.Desk.ScoreObserver.Value,
                        _me.OpponentFoundations.ScoreObserver.Value);
                }

                _surprizeCardAnimating--;
                if (!_me.NextCardIsSurprise(card.Id, card.TableauOwner) && _surprizeCardAnimating == 0)
                {
                    isSurpriseCardAnimaion = false;
                    LockAllTableaus(false);

                    isBoostersLocked.SetValueAndForceNotify(false);
                    _me.CompleteSurpriseAnimation();
                }

                var data = new CollectionData
                {
                    LocationId = _multiplayer.LocationInfo.Value.Dto.Id,
                    MatchId = _multiplayer.CurrentMatchId
                };

                string itemId = string.Empty;
                BoosterType bType = BoosterType.Undo;
                switch (type)
                {
                    case SurprizeCardTypes.Coins:
                        itemId = _itemsModel.GetCoinsItemId();
                        break;
                    case SurprizeCardTypes.Bomb:
                        itemId = _itemsModel.GetBoosterItemId(BoosterType.Joker);
                        bType = BoosterType.Joker;
                        break;
                    case SurprizeCardTypes.Magnet:
                        itemId = _itemsModel.GetBoosterItemId(BoosterType.Magnet);
                        bType = BoosterType.Magnet;
                        break;
                    case SurprizeCardTypes.Hint:
                        itemId = _itemsModel.GetBoosterItemId(BoosterType.Hint);
                        bType = BoosterType.Hint;
                        break;
                    case SurprizeCardTypes.Undo:
                        itemId = _itemsModel.GetBoosterItemId(BoosterType.Undo);
                        bType = BoosterType.Undo;
                        break;
                }

                var item = new CountableItem
                {
                    Amount = count,
                    ItemId = itemId
                };

                data.Items = new CountableItem[]
                {
                    item
                };

                _usersModel.CurrentUser.Value.AddLocalFreeBooster(item.ItemId);

                UpdateBosterPrices(bType);

                _skMatchService.CollectSurprizeCard(data);
            };
        }

        /// <summary>
        /// Every tableau in the local desk is looked up in the registry by id and cast to
        /// ITableauBoosterEffectShower. Each desk tableau must therefore be registered with a
        /// mediator of that interface, or the cast gives null.
        /// </summary>
        private void LockAllTableaus(bool isLock)
        {
            var tableats =
                _me.Desk.Tableaus.Values.Select(
                    t => _runtime.localTableauMediators[t.tableauId] as ITableauBoosterEffectShower);
            foreach (var tableat in tableats)
            {
                tableat.SetIgnoreRaycast(isLock);
            }
        }

        /// <summary>
        /// Drag setup used when a closed card is grabbed. Negative or waste owners are ignored. The
        /// selection tableau is snapped to the grabbed card's rect, and every card from the
        /// snapping card to the top is queued into the selection; for example, a card at index 2 of
        /// 5 moves 3 cards.
        /// </summary>
        private void SelectCardsToSelectedCard(CardViewMediator snappingCard, BaseInput input,
            RectTransform selectedCard)
        {
            LastDragPoint = input.mousePosition;

            var tabId = snappingCard.TableauOwner;
            if (tabId < 0 || _me.Desk.Tableaus[tabId].type == TableauType.Waste)
                return;
            _selectionTableau.MagnetToSelectedCard(snappingCard,
                _runtime.localTableauMediators[tabId] as DeskTableauMediator, selectedCard);
            _dragStarterId = tabId;

            int cardsCount = _me.Desk.Tableaus[tabId].cards.SkipWhile(c => c != snappingCard.Id).Count();

            if (cardsCount > 0)
                QueueMove(tabId, () => cardsCount, _selectionTableau.Id);
        }

        /// <summary>
        /// Drag setup for an interactable card. The selection snaps onto the card's tableau, the
        /// source is recorded in _dragStarterId, and the card plus every card above it is queued
        /// into the selection.
        /// </summary>
        private void SelectCardsTo(CardViewMediator card, BaseInput input)
        {
            LastDragPoint = input.mousePosition;

            var tabId = card.TableauOwner;
            _selectionTableau.MagnetTo(card, _runtime.localTableauMediators[tabId] as DeskTableauMediator);
            _dragStarterId = tabId;

            int cardsCount = _me.Desk.Tableaus[tabId].cards.SkipWhile(c => c != card.Id).Count();

            if (cardsCount > 0)
                QueueMove(tabId, () => cardsCount, _selectionTableau.Id);
        }

        /// <summary>
        /// Queues the selection's cards back to _dragStarterId. The destination is copied into the
        /// move when it is queued, so resetting _dragStarterId afterwards does not change it. The
        /// count is read when the move is dequeued, so an already emptied selection yields nothing.
        /// </summary>
        private void RevokeSelected()
        {
            QueueMove(_selectionTableau.Id,
                () =>
                    _me.Desk.Tableaus.FirstOrDefault(t => t.Value.type == TableauType.Selection).Value.cards
                        .Count, _dragStarterId);
            Mediator.TableauHighlightHolder.HideEffect();
            _dragStarterId = -1;
        }

        /// <summary>
        /// The count comes from the selection mediator when the move is dequeued, so it includes
        /// cards added by selection moves queued before this one.
        /// </summary>
        private void PushSelectedCardsTo(int tableauId)
        {
            QueueMove(_selectionTableau.Id, () => _selectionTableau.CardsCount, tableauId);
        }

        /// <summary>
        /// Enqueues the move, then reports it using the count as it is now. The reported card is
        /// the lowest card being moved. For example, a source holding 5 cards with a count of 2
        /// reports the card at index 3. Nothing is reported for an empty source. The getter runs
        /// again at dequeue and may return a different number then.
        /// </summary>
        void QueueMove(int from, Func<int> cardsCountGetter, int to)
        {
            _moveQueue.Enqueue(new MoveData(from, to, cardsCountGetter));

            if (_me.Desk.Tableaus[from].cards.Count > 0)
            {
                var cardId = _me.Desk.Tableaus[from].cards[
                    _me.Desk.Tableaus[from].cards.Count - cardsCountGetter.Invoke()];
                _skReportingService.GameplayMove(_multiplayer.CurrentMatchId, from,
                    _me.Desk.Cards[cardId].Rank.ToString(), _me.Desk.Cards[cardId].Suit.ToString(),
                    _me.Desk.Cards[cardId].IsOpened, Time.timeSinceLevelLoad,
                    MoveIndexerHelper.Index);
            }

            PushMoves();
        }

        /// <summary>
        /// Sends at most one move at a time. It dequeues until it finds a move with a positive
        /// count or the queue runs out, discarding zero-count moves, including the last one. A
        /// failed move queues a revoke, and only a non-null response clears _moveProcessing and
        /// pulls the next move.
        /// </summary>
        void PushMoves()
        {
            Debug.Log("PushMoves moveProcessing  " + _moveProcessing + "   _moveQueue.Count: " +
                      _moveQueue.Count);
            if (_moveProcessing || _moveQueue.Count == 0)
                return;

            MoveData moveData;

            int count;
            do
            {
                moveData = _moveQueue.Dequeue();
                count = moveData.Count.Invoke();
            } while (_moveQueue.Count > 0 && count <= 0);

            if (count > 0)
            {
                _moveProcessing = true;
                var moveResult = _me.MakeMove(moveData.From, count, moveData.To, false);
                DisposeAtDestroy(
                    moveResult.Subscribe(cardMoveResponse =>
                    {
                        if (cardMoveResponse != null)
                        {
                            Debug.Log("response from serverBrinde: cardMoveResponse " + cardMoveResponse + "   /n result " +
                                      cardMoveResponse.result + "  /n fromId " + cardMoveResponse.fromId + "  /n toId " +
                                      cardMoveResponse.toId + "  /n actionCardIds.Count " +
                                      cardMoveResponse.actionCardIds.Length);
                        }
                    })
                );

                //Re-selecting the card if the move failed to repeat the move in the callback without user interrupt
                DisposeAtDestroy(
                    moveResult.Where(r => r != null && r.result == CardsActionResultType.MoveFailed)
                        .Subscribe(_ => { RevokeSelected(); })
                );


                DisposeAtDestroy(
                    moveResult.Where(r => r != null)
                        .Subscribe(_ =>
                        {
                            _moveProcessing = false;
                            PushMoves();
                        })
                );
            }
        }

        /// <summary>
        /// When any of the four gap options changes, gaps are recomputed for every desk tableau
        /// mediator using the current orientation. Other option changes are ignored.
        /// </summary>
        private void OnGameOptionsChanged(object sender, string propertyname)
        {
            switch (propertyname)
            {
                case nameof(SROptions.OpenedCardsGapLandscape):
                case nameof(SROptions.ClosedCardsGapLandscape):
                case nameof(SROptions.ClosedCardsGapPortrait):
                case nameof(SROptions.OpenedCardsGapPortrait):
                    var deskTableaus = _me.Desk.Tableaus.Values.Where(t => t.type == TableauType.Desk);
                    foreach (var t in deskTableaus)
                    {
                        var deskTableau = _runtime.localTableauMediators[t.tableauId] as DeskTableauMediator;
                        UpdateGaps(deskTableau);
                    }

                    break;
            }
        }
    }
}
