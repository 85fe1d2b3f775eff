/*
 * Connects the in-match gameplay window to the session and multiplayer models. It exposes the
 * window's tableau, users-panel and booster views as pass-through properties. It keeps the window
 * faded in during both GamePlay and GameResult and faded out in any other state. If the match is
 * already in GamePlay at start, it fills in the background, avatars and profile pictures and
 * mirrors the joker and magnet booster states onto the booster panel. Booster changes arrive
 * through update callbacks registered by property name on the user's booster-usage model.
 * OnDestroy removes those callbacks and the manually held game-state subscription.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.WebApi.Core;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.WebApi.Models;
using Model;
using UnityEngine;
using UnityEngine.Events;
using UniRx;
using View;

namespace Mediator
{
	public class GameplayWindowMediator : RuntimeMediator<GamePlayWindow>
    {
        private MultiplayerModel _multiplayer = null;
        private GameSessionModel _sessionModel;
        private PetAvatarModel _petAvatarModel;
        private UsersModel _usersModel;
        /// <summary>
        /// Held directly rather than through DisposeAtDestroy; OnDestroy disposes it.
        /// </summary>
        private IDisposable _gameStateListener;

        /// <summary>
        /// Used only inside the property-name expressions that name JokerUsageInfo and
        /// MagnetUsageInfo when callbacks are added and removed.
        /// </summary>
        private BoostersUsageModel _boostersUsageModel = new BoostersUsageModel();
        /// <summary>
        /// Shared lock flag supplied by SetBoosterLock; CompleteJokerAnimation clears it, so it
        /// must be set before that call.
        /// </summary>
        private ReactiveProperty<bool> _isBoostersLocked;
        private int prevTableu = -1;

        public GameplayWindowMediator(GamePlayWindow view, GameSessionModel model) : base(view)
        {
            _sessionModel = model;
        }

        public event UnityAction OnLobbyButtonClick
        {
            add { View.OnLobbyButtonClick += value; }
            remove { View.OnLobbyButtonClick -= value; }
        }

        /// <summary>
        /// These properties read and write the view's members directly, so the view and the
        /// mediator always see the same objects.
        /// </summary>
        public DeskTableauView[] DeckTableaus
        {
            get
            {
                return View.DeckTableaus;
            }
            set
            {
                View.DeckTableaus = value;
            }
        }

        public SelectionTableauView SelectionTableau
        {
            get
            {
                return View.SelectionTableau;
            }
            set
            {
                View.SelectionTableau = value;
            }
        }

        public FoundationTableauView[] Foundations
        {
            get
            {
                return View.Foundations;
            }
            set
            {
                View.Foundations = value;
            }
        }

        public WasteTableauView Waste
        {
            get
            {
                return View.Waste;
            }
            set
            {
                View.Waste = value;
            }
        }

        public StockTableauView Stock
        {
            get
            {
                return View.Stock;
            }
            set
            {
                View.Stock = value;
            }
        }

        public StarterTableauView Starter
        {
            get
            {
                return View.StarterTableau;
            }
            set
            {
                View.StarterTableau = value;
            }
        }

        public UsersPanelView UsersPanel
        {
            get
            {
                return View.UsersPanel;
            }
            set
            {
                View.UsersPanel = value;
            }
        }

        public BoosterButtonsPanel BoosterPanel
        {
            get
            {
                return View.BoosterPanel;
            }
            set
            {
                View.BoosterPanel = value;
            }
        }

        public void SetBoosterLock(ReactiveProperty<bool> isBoostersLocked)
        {
            _isBoostersLocked = isBoostersLocked;
        }

        /// <summary>
        /// Keeps the base binding and also captures the multiplayer model.
        /// </summary>
        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is MultiplayerModel)
                _multiplayer = model as MultiplayerModel;
        }

        public UnityEngine.Vector3 LobbyButtonPosition
        {
            get
            {
                return View.LobbyButtonPosition;
            }
        }

        public TableauHighlightHolder TableauHighlightHolder
        {
            get
            {
                return View.TableauHighlightHolder;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            
            // visibility
            _gameStateListener = _sessionModel.GameState.Skip(1).Subscribe(_ => GameStateUpdated(null));

            // Null avatars are skipped, leaving the previous picture in place.
            DisposeAtDestroy(_petAvatarModel.CurrentAvatar.Subscribe((PetAvatarInfo avatar) =>
            {
                if (avatar != null)
                {
                    View.UsersPanel.UpdatePlayerUserPic(avatar.AvatarToCmsMap);
                }
            }));

            // Match details are wired only when the match is already in play at start; a later
            // switch into GamePlay only shows the window through GameStateUpdated.
            if(_sessionModel.GameState.Value == EGameState.GamePlay)
            {
                this.View.SetBackgroundOverlayEditorOnly(this._multiplayer.LocationInfo.Value.Dto.Position);

                // The opponent's avatar item and picture refresh every time the opponent's user
                // record changes; null records are ignored.
                DisposeAtDestroy(_usersModel.GetUserById(_multiplayer.MyUser.OpponentId)
                                            .Where(u => u != null)
                                            .Subscribe(opponent =>
                                            {
                                                this.View.UsersPanel.UpdateOpponentUserPic(opponent.ActiveAvatarItemId);
                                                this.View.UsersPanel.UpdateOpponentFbPic(opponent.UserPicUrl());
                                            }));

                DisposeAtDestroy(_usersModel.GetUserById(_multiplayer.MyUser.UserId)
                                            .Where(u => u != null)
                                            .Subscribe(currUser =>
                                            {
                                                this.View.UsersPanel.UpdatePlayerFbPic(currUser.UserPicUrl());
                                            }));

                this.View.Show();

                // Each handler is registered under the name of the property it watches.
                _multiplayer.MyUser.BoostersUsage.AddUpdateCallback(ExtHelpers.GetPropertyName(() => _boostersUsageModel.JokerUsageInfo), JokerUpdated);
                _multiplayer.MyUser.BoostersUsage.AddUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.MagnetUsageInfo), MagnetUpdated);

                // Sets the panel from the current states right away, using the same mapping as
                // JokerUpdated and MagnetUpdated.
                BoosterPanel.UpdateJokerUseState(_multiplayer.MyUser.BoostersUsage.JokerUsageInfo.state == JokerBoosterUsageState.Prepare, _multiplayer.MyUser.BoostersUsage.JokerUsageInfo.state == JokerBoosterUsageState.LockedAsUsed);
                BoosterPanel.UpdateMagnetUseState(_multiplayer.MyUser.BoostersUsage.MagnetUsageInfo.state == MagnetBoosterUsageState.Active);
            }
        }

        public void CompleteJokerAnimation()
        {
            // SetValueAndForceNotify publishes false even when the flag already holds false, so
            // listeners always see the unlock before the joker is completed.
            _isBoostersLocked.SetValueAndForceNotify(false);
            _multiplayer.MyUser.CompleteJoker();
        }

        private void MagnetUpdated(ModelChangedEventArgs obj)
        {
            BoosterPanel.UpdateMagnetUseState(_multiplayer.MyUser.BoostersUsage.MagnetUsageInfo.state == MagnetBoosterUsageState.Active);
        }

        /// <summary>
        /// Prepare drives the panel's first flag and LockedAsUsed the second; any other state
        /// clears both.
        /// </summary>
        private void JokerUpdated(ModelChangedEventArgs obj)
        {
            var state = _multiplayer.MyUser.BoostersUsage.JokerUsageInfo.state;
            BoosterPanel.UpdateJokerUseState(state == JokerBoosterUsageState.Prepare, state == JokerBoosterUsageState.LockedAsUsed);
        }

        private void GameStateUpdated(ModelChangedEventArgs obj)
        {
            // GameResult counts as visible as well as GamePlay, so reaching the result screen does
            // not fade this window out.
            if(!View.isActiveAndEnabled)
            {
                if (_sessionModel.GameState.Value == EGameState.GamePlay || _sessionModel.GameState.Value == EGameState.GameResult)
                {
                    View.Show(PopupTransitions.FadeInTransition);
                }
            }

            if (View.isActiveAndEnabled && _sessionModel.GameState.Value != EGameState.GamePlay && _sessionModel.GameState.Value != EGameState.GameResult)
            {
                View.Hide(PopupTransitions.FadeOutTransition);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Disposed here because it was not registered with DisposeAtDestroy.
            if (_gameStateListener != null)
                _gameStateListener.Dispose();

            // The callbacks are removed with the same property names and handler methods that were
            // used to add them.
            if (_multiplayer != null && _multiplayer.MyUser != null)
            {
                _multiplayer.MyUser.BoostersUsage.RemoveUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.JokerUsageInfo), JokerUpdated);
                _multiplayer.MyUser.BoostersUsage.RemoveUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.MagnetUsageInfo), MagnetUpdated);
            }

            // The window is hidden without a transition only if the match is still in play when
            // the mediator is destroyed.
            if(_sessionModel.GameState.Value == EGameState.GamePlay && View != null)
            {
                View.Hide();
            }
        }
    }
}
