/*
 * Spawns gameplay visual and sound effects in response to model streams: score and XP gains, card
 * reveals, booster purchases, hints, the joker bomb, and kings coming to rest on desk tableaus.
 * BindModel keeps the multiplayer, runtime links and resources models. OnStart registers a
 * callback so that whenever the MyUser property reports an update, SubscribeToRoomEvents wires the
 * streams for that user. Each effect is a mediator built from a resource view under this view's
 * root. Score, XP, purchase and hint effects are kept in a list, so that when a winner is
 * announced they can be hidden and a flag stops most further effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Mediator
{
    public class VfxWindowMediator: RuntimeMediator<View.VfxWindow>
    {
        private Model.MultiplayerModel _multiplayer;
        private Model.RuntimeLinksModel _runtime;
        private Model.ResourcesModel _resources;
        /// <summary>
        /// Effects KillAllAnimations can hide: score, XP, booster purchase and hint effects are
        /// added here, while open-card, king, bomb and no-moves effects are not.
        /// </summary>
        private List<MediatorBase> _activeVfxMediators = new List<MediatorBase>();
        /// <summary>
        /// Used only as a target for ReflectionHelper.GetPropertyName, to get the LastHint and
        /// JokerUsageInfo property names. The callbacks read the user's own BoostersUsage instead.
        /// </summary>
        private Model.BoostersUsageModel _boostersUsageModel = new Model.BoostersUsageModel();
        /// <summary>
        /// Last joker state handled, so JokerUpdated acts only when the state actually changes.
        /// </summary>
        private Model.JokerBoosterUsageState _jokerState = Model.JokerBoosterUsageState.None;
        private IObservable<CardViewMediator> _cardsMoveCompleteStream;
        private SimpleSoundHelperKS soundHelper;
        /// <summary>
        /// Set once a winner is announced. The handlers and most effect methods return early while
        /// it is true, so no new tracked effect starts after the game ends.
        /// </summary>
        private bool _gameEnded = false;
        
        public VfxWindowMediator(View.VfxWindow view) : base(view)
        {
        }

        #region ModelBinding
        /// <summary>
        /// Each call keeps the model only if it is one of the three types used here. Any other type
        /// is passed to the base and otherwise ignored, so all three must be bound before OnStart.
        /// </summary>
        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is Model.MultiplayerModel)
            {
                _multiplayer = model as Model.MultiplayerModel;
            }
            if (model is Model.RuntimeLinksModel)
            {
                _runtime = model as Model.RuntimeLinksModel;
            }
            if (model is Model.ResourcesModel)
            {
                _resources = model as Model.ResourcesModel;
            }
        }
        #endregion

        /// <summary>
        /// Tests each tracked effect against the three mediator types that expose HideEffect. It
        /// does not empty the list; the caller replaces it afterwards.
        /// </summary>
        private void KillAllAnimations()
        {
            foreach (var item in _activeVfxMediators)
            {
                if(item as AddScoreVfxMediator != null)
                {
                    ((AddScoreVfxMediator)item).HideEffect();
                }
                if(item as BoosterPurchaseVFXMediator != null)
                {
                    ((BoosterPurchaseVFXMediator)item).HideEffect();
                }
                if(item as HintVFXMediator != null)
                {
                    ((HintVFXMediator)item).HideEffect();
                }
            }
        }

        #region Overrides

        public override void OnStart()
        {
            base.OnStart();
            // Registers by property name; OnDestroy removes the same name and handler pair.
            _multiplayer.AddUpdateCallback((ReflectionHelper.GetPropertyName(() => _multiplayer.MyUser)), MultiplayerUserUpdated);
            View.Show();

            // Resolved from the installer's DI container; every sound call below goes through it.
            soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS> ();
	    }
		
        private void MultiplayerUserUpdated(Model.ModelChangedEventArgs obj)
        {
            SubscribeToRoomEvents();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _multiplayer.RemoveUpdateCallback((ReflectionHelper.GetPropertyName(() => _multiplayer.MyUser)), MultiplayerUserUpdated);
        }

        #endregion
        /// <summary>
        /// Merges every card's IsMoveAnimating stream and reacts each time a card stops moving. If
        /// that card is the card at index 0 of a desk tableau, is opened and is a King, a king
        /// effect and the landing sound play at the card's VFX point.
        /// </summary>
        private void SetUpKingAnimation()
        {
            var allCards = _runtime.cardsPool.Select(keyValPair => keyValPair.Value).ToList();
            // First() throws when cardsPool is empty. The loop then folds the remaining cards in
            // one at a time, so n cards give one stream built from n - 1 merges.
            _cardsMoveCompleteStream = allCards.First().IsMoveAnimating;
            for (int i = 1; i < allCards.Count; i++)
            {
                _cardsMoveCompleteStream = Observable.Merge (_cardsMoveCompleteStream, allCards [i].IsMoveAnimating);
            }

            DisposeAtDestroy(
                _cardsMoveCompleteStream.Where(cardMediator => !cardMediator.IsAnimating)
                .Subscribe(cardMediator =>
            {
                // Cards whose owning tableau is not a DeskTableauMediator are ignored by the cast.
                var desk = _runtime.localTableauMediators[cardMediator.TableauOwner] as DeskTableauMediator;
                if (desk == null)
                    return;
                if (desk.GetCardMediatorBuIndex(0).Id == cardMediator.Id &&
                    cardMediator.IsOpened &&
                    cardMediator.Rank == Model.CardRanks.King)
                {
                    var kingEffect = MediatorFactory.InitMediatorForView<KingEffectMediator, View.KingEffectView>(_resources.NewView<View.KingEffectView>(), View.GetRoot());
                    kingEffect.BindModel(_resources);

                    soundHelper.PlayKingLanding(1);
                    kingEffect.MakeEffect(cardMediator.GetVfxPoint());
                }
				return;
			}));
        }
        
        /// <summary>
        /// Resets _gameEnded and wires every gameplay stream for the current MyUser. It runs on
        /// each MyUser update. Subscriptions from earlier calls are passed to DisposeAtDestroy and
        /// end only at destroy. The booster callbacks are removed before being added again, so
        /// repeated calls register each of them once.
        /// </summary>
        private void SubscribeToRoomEvents()
        {
            var myUser = _multiplayer.MyUser;
            var opponent = myUser.OpponentFoundations;
            _gameEnded = false;

            // Only after matching finishes does it subscribe to WinnerObserver. Each winner value
            // hides the tracked effects, starts a fresh list and sets _gameEnded.
            _multiplayer.MultiplayerStateObservable.Subscribe(state =>
            {
                if (state == Model.EMultiplayerState.MatchingFinished)
                {
                    DisposeAtDestroy(
                        _multiplayer.WinnerObserver.Where(s => _multiplayer.WinnerObserver != null).Subscribe(s =>
                    {
                        Debug.Log("Force stop all animation.");
                        KillAllAnimations();
                        _activeVfxMediators = new List<MediatorBase>();
                        _gameEnded = true;
                    }));
                }
            });

            // First() limits this to the first desk tableau update, so the card pool is read only
            // after the desk has updated once.
            DisposeAtDestroy(
                _multiplayer.MyUser.Desk.TableauUpdateObserver.First().Subscribe(_ =>
                    {
                        SetUpKingAnimation();
                    }));
            // Local score gains are shown only for a tableau index inside localTableauMediators.
            // The effect starts at that tableau's VFX point.
            DisposeAtDestroy
            (
                myUser.ScoreUpdateStream.Where(d =>
                        d.lastTouchedTableauId >= 0 &&
                        d.lastTouchedTableauId < _runtime.localTableauMediators.Count)
                    .Subscribe(data =>
                {
                    if (data.lastTouchedTableauId != -1)
                    {
                        var towerMediator = _runtime.localTableauMediators[data.lastTouchedTableauId] as IVfxShower;
                        var point = towerMediator.GetVfxPoint();

                        MakeAddScoreEffectAtPos(data.addAmount, point);
                        var pointReadableString = point.ToString();
                        Utils.Log.D($"VFX: local add {data.addAmount}, activated at {pointReadableString}");
                    }

                })
            );
            // Opponent gains need a touched tableau and a nonzero amount. When the tableau is a
            // known opponent mediator, the effect starts at the opponent icon's position.
            // Otherwise it starts at the icon's TransformPoint of the origin, which for a
            // Transform is the same world position. If neither the runtime nor the icon is
            // available, only a warning is logged.
            DisposeAtDestroy
            (
                opponent.ScoreUpdatingStream.Where(d => d.lastTouchedTableauId != -1 && d.addAmount != 0)
                    .Subscribe(data =>
                {
    
                    if (_runtime.opponentMediators.ContainsKey(data.lastTouchedTableauId))
                    {
                        var point = _runtime.OpponentIcon.transform.position;
                        MakeAddScoreEffectAtPos(data.addAmount, point, true);
                    }
                    else if (_runtime != null && _runtime.OpponentIcon != null)
                    {
                        MakeAddScoreEffectAtPos(data.addAmount, _runtime.OpponentIcon.TransformPoint(0, 0, 0), true);
                    }
                    else
                    {
                        Debug.LogWarning("Something wrong! Would be good to refactor OpponentIcon");
                    }
                })
            );
            // XP gains are delayed 500 ms before the handler runs. They are shown only when the
            // touched tableau index is inside localTableauMediators.
            DisposeAtDestroy
            (
                myUser.XpUpdaterStream.Where(d => d.isNotEmpty).Delay(TimeSpan.FromMilliseconds(500)).Subscribe(data =>
                {
                    if (data.lastTouchedTableauId != -1 && _runtime.localTableauMediators.Count > data.lastTouchedTableauId )
                    {
                        var towerMediator = _runtime.localTableauMediators[data.lastTouchedTableauId] as IVfxShower;
                        var point = towerMediator.GetVfxPoint();
            
                        MakeAddXpEffectAtPos(data.addAmount, point);
						Utils.Log.D($"VFX: Add {data.addAmount} XP, activated at {data.lastTouchedTableauId}");
                    }

                })
            );
            // Card reveals arrive through a delegate on the runtime model rather than a stream.
            // Assigning it replaces any earlier handler.
            _runtime.OnCardOpenned = MakeOpenCardEffectAtPos;
			#region BoosterVfx
            // Reset so that the first joker update after wiring is handled even if its state
            // equals the last state seen before.
            _jokerState = Model.JokerBoosterUsageState.None;

            _multiplayer.MyUser.BoostersUsage.RemoveUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.LastHint), LastHintUpdated);
            _multiplayer.MyUser.BoostersUsage.RemoveUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.JokerUsageInfo), JokerUpdated);
            _multiplayer.MyUser.BoostersUsage.AddUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.LastHint), LastHintUpdated);
            _multiplayer.MyUser.BoostersUsage.AddUpdateCallback(ReflectionHelper.GetPropertyName(() => _boostersUsageModel.JokerUsageInfo), JokerUpdated);

            DisposeAtDestroy(
                _multiplayer.MyUser.BoosterBuy.Subscribe(AnyBoosterUsed)
            );
            #endregion
        }

        /// <summary>
        /// Maps the booster type to its panel button position and price, then starts the coin
        /// effect at that button. The price is cast to int, which truncates, so a price of 0.9
        /// becomes 0 and no effect runs. A type outside the four cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void AnyBoosterUsed(Model.BoosterType type)
        {
            if (_gameEnded) return;
            var target = Vector3.zero;
            var coins = 0;
            switch (type)
            {
                case Model.BoosterType.Hint:
                    target = _runtime.gameplayWindowMediator.BoosterPanel.hintButtonPosition;
                    coins = (int) _runtime.gameplayWindowMediator.BoosterPanel.hintButtonPrice;
                    break;
                case Model.BoosterType.Joker:
                    target = _runtime.gameplayWindowMediator.BoosterPanel.jokerButtonPosition;
                    coins = (int) _runtime.gameplayWindowMediator.BoosterPanel.jokerButtonPrice;
                    break;
                case Model.BoosterType.Magnet:
                    target = _runtime.gameplayWindowMediator.BoosterPanel.magnetButtonPosition;
                    coins = (int) _runtime.gameplayWindowMediator.BoosterPanel.magnetButtonPrice;
                    break;
                case Model.BoosterType.Undo:
                    target = _runtime.gameplayWindowMediator.BoosterPanel.undoButtonPosition;
                    coins = (int) _runtime.gameplayWindowMediator.BoosterPanel.undoButtonPrice;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(ReflectionHelper.GetPropertyName(() => type), type, null);
            }
            MakeBoosterPurchaseEffect(target, coins);
        }

        /// <summary>
        /// Prepare highlights desk tableaus and makes every tableau ignore raycasts. None and
        /// TableauSelected undo both. Finished removes the highlight but leaves raycasts off; the
        /// bomb effect's completion callback turns them back on.
        /// </summary>
        private void JokerUpdated(Model.ModelChangedEventArgs obj)
        {
            if (_gameEnded) return;
            var joker = _multiplayer.MyUser.BoostersUsage.JokerUsageInfo;
            if (_jokerState == joker.state) return;
            _jokerState = joker.state;
            var desk = _multiplayer.MyUser.Desk;
            // Both queries are deferred LINQ, so they are evaluated again in each loop and inside
            // the bomb callback. A tableauId missing from localTableauMediators throws at that
            // point.
            var tableausToDisable = desk.Tableaus.Values.Select(t => _runtime.localTableauMediators[t.tableauId] as ITableauBoosterEffectShower);
            var deskToSelect = desk.Tableaus.Values.Where(t => t.type == Model.TableauType.Desk).Select(t => _runtime.localTableauMediators[t.tableauId] as ITableauBoosterEffectShower);
            switch (joker.state)
            {
                case Model.JokerBoosterUsageState.Prepare:
                    foreach (var tableau in deskToSelect)
                    {
                        tableau.IsSelected = true;
                    }
                    foreach (var tableau in tableausToDisable)
                    {
                        tableau.SetIgnoreRaycast(true);
                    }
                    break;
                case Model.JokerBoosterUsageState.None:
                case Model.JokerBoosterUsageState.TableauSelected:
                    foreach (var tableau in deskToSelect)
                    {
                        tableau.IsSelected = false;
                    }
                    foreach (var tableau in tableausToDisable)
                    {
                        tableau.SetIgnoreRaycast(false);
                    }
                    break;
                case Model.JokerBoosterUsageState.Finished:
                    foreach (var tableau in deskToSelect)
                    {
                        tableau.IsSelected = false;
                    }
                    // The joker's tableauId indexes the desk's tableau dictionary, so an id not on
                    // the desk throws.
                    var selectedTableau = desk.Tableaus[joker.tableauId];
                    MakeBombBoosterEffect(selectedTableau, tableausToDisable);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Places two pointer effects, one at the lobby button and one at the joker button. Both
        /// are destroyed on the first frame when any key or mouse button is held. They are not
        /// tracked, so a game end does not hide them.
        /// </summary>
        private void ShowHintNoMoves()
        {
            var lobbyButtonMediator = MediatorFactory
                .InitMediatorForView<HintNoMovesMediator, View.HintNoMovesView>(_resources.NewView<View.HintNoMovesView>(), View.GetRoot());
            lobbyButtonMediator.BindModel(_resources);
                
            var jokerButtonMediator = MediatorFactory
                .InitMediatorForView<HintNoMovesMediator, View.HintNoMovesView>(_resources.NewView<View.HintNoMovesView>(), View.GetRoot());
            jokerButtonMediator.BindModel(_resources);
                
            var startPoint = _runtime.gameplayWindowMediator.BoosterPanel.JokerPostion;
            var lobbyButtonPosition = _runtime.gameplayWindowMediator.LobbyButtonPosition;
                 
            lobbyButtonMediator.MakeEffect(lobbyButtonPosition);
            jokerButtonMediator.MakeEffect(startPoint);
            
            Observable
                .EveryUpdate()
                .Where(_ => Input.anyKey)
                .First()
                .Subscribe(_ =>
                {
                    lobbyButtonMediator.OnDestroy();
                    jokerButtonMediator.OnDestroy();
                });
        }
        /// <summary>
        /// Finds the tableau owning the hint's source card and, when cardTo is not negative, the
        /// tableau owning the target card. The cast yields null for tableaus that lack
        /// ITableauBoosterEffectShower. If neither end resolves, the no-moves pointers show and
        /// MakeHintEffect still runs with two null arrays.
        /// </summary>
        private void LastHintUpdated(Model.ModelChangedEventArgs obj)
        {
            if (_gameEnded) return;
            CardViewMediator[] first = null;
            CardViewMediator[] second = null;
            var hint = _multiplayer.MyUser.BoostersUsage.LastHint;
            var startTabl = _runtime.localTableauMediators[_runtime.cardsPool[hint.cardFrom].TableauOwner] as ITableauBoosterEffectShower;
            // A negative cardTo is treated as "no target": cardTo of -1 leaves endTabl null
            // without touching cardsPool.
            var endTabl = hint.cardTo < 0 ? null : _runtime.localTableauMediators[_runtime.cardsPool[hint.cardTo].TableauOwner] as ITableauBoosterEffectShower;
            
            if (endTabl == null && startTabl == null)
            {
                ShowHintNoMoves();
            }
            else
            {   
                if(startTabl != null)
                    first = startTabl.GetCardToShowHintEffectFrom(hint.cardFrom);
                if(endTabl != null)
                    second = endTabl.GetCardToShowHintEffectFrom(hint.cardTo);
            }
            
            MakeHintEffect(first, second);
            Utils.Log.D($"Make hint effect from [{hint.cardFrom}] to [{hint.cardTo}] cards");
        }

        private void MakeBoosterPurchaseEffect(Vector3 startPos, int cost)
        {
            // A cost of zero or less produces no effect.
            if (cost <= 0 || _gameEnded) return;
            var effect = MediatorFactory
                .InitMediatorForView<BoosterPurchaseVFXMediator, BoosterPurchaseVFXView>(_resources.NewView<BoosterPurchaseVFXView>(), View.GetRoot());
            effect.BindModel(_resources);
            effect.MakeEffect(startPos, cost);
            _activeVfxMediators.Add(effect);
        }

        private void MakeHintEffect(CardViewMediator[] cards1, CardViewMediator[] cards2)
        {
            var effect = MediatorFactory
                .InitMediatorForView<HintVFXMediator, HintVFXView>(_resources.NewView<HintVFXView>(), View.GetRoot());
            // Needs both the runtime and the resources model; the hint effect is tracked so a
            // winner can hide it.
            effect.BindModel(_runtime);
            effect.BindModel(_resources);
            effect.MakeEffect(cards1, cards2);
            _activeVfxMediators.Add(effect);
        }

        /// <summary>
        /// Flies a bomb from the users panel spawn point to the chosen tableau's VFX point. It
        /// passes an explosion-sound callback and a completion callback. The completion callback
        /// re-enables raycasts on the tableaus JokerUpdated disabled and tells the gameplay window
        /// the joker animation is done.
        /// </summary>
        private void MakeBombBoosterEffect(Model.RuntimeTableauInfo selectedTableau, IEnumerable<ITableauBoosterEffectShower> tableausToDisable)
        {
            if (_gameEnded) return;
            var startPoint = _runtime.usersPanelMediator.BombBoosterSpawn();
            soundHelper.PlayJokerBombFall(1);
            
            var towerMediator = _runtime.localTableauMediators[selectedTableau.tableauId] as IVfxShower;
            var explosionPoint = towerMediator.GetVfxPoint();
            var effect = MediatorFactory
                .InitMediatorForView<BombBoosterMediator, View.BombBoosterView>(_resources.NewView<View.BombBoosterView>(), View.GetRoot());
            effect.BindModel(_resources);
            effect.MakeEffect(startPoint, explosionPoint, () => { soundHelper.PlayJokerBombExplode(1); }, () =>
            {
                foreach (var tableau in tableausToDisable)
                {
                    tableau.SetIgnoreRaycast(false);
                }
                _runtime.gameplayWindowMediator.CompleteJokerAnimation();
            });
        }

        #region Add score effect method

        /// <summary>
        /// Rounds the amount to a whole number with a plus sign; for example 12.6 becomes "+13".
        /// Local gains play a sound and fly to the player's progress handle. Opponent gains fly
        /// silently to the opponent's handle.
        /// </summary>
        private void MakeAddScoreEffectAtPos(float number, Vector3 pos, bool forOpponent = false)
        {
            if (_gameEnded) return;
            string numberStr = String.Format("+{0}", Mathf.RoundToInt(number));
            var resource = _resources.NewView<View.AddScoreVfxView>();
            var effect = MediatorFactory
                .InitMediatorForView<AddScoreVfxMediator, View.AddScoreVfxView>(resource, View.GetRoot());
            effect.BindModel(_resources);
            if (!forOpponent)
            {
                soundHelper.PlayCollectScore(1);
            }
            var endPoint = forOpponent
                ? _runtime.UsersPanelMediator.OponentProgressSlideHandle.position
                : _runtime.UsersPanelMediator.MyProgressSlideHandle.position;
            effect.MakeEffect(numberStr, pos, endPoint, forOpponent ? global::View.ScoreOverlayType.oponentScore : global::View.ScoreOverlayType.score);
            _activeVfxMediators.Add(effect);
        }
        
        /// <summary>
        /// Uses the same label format as score. The flight to MyIcon starts only when the icon
        /// exists, but the XP sound plays and the effect is tracked either way.
        /// </summary>
        private void MakeAddXpEffectAtPos(float number, Vector3 pos)
        {
            if (_gameEnded) return;
            string numberStr = String.Format("+{0}", Mathf.RoundToInt(number));
            var effect = MediatorFactory
                .InitMediatorForView<AddScoreVfxMediator, View.AddScoreVfxView>(_resources.NewView<View.AddScoreVfxView>(), View.GetRoot());
            effect.BindModel(_resources);
            if (_runtime.UsersPanelMediator.MyIcon != null)
            {
                effect.MakeEffect(numberStr, pos, _runtime.UsersPanelMediator.MyIcon.position,
                    global::View.ScoreOverlayType.xp);
            }
            soundHelper.PlayCollectXp(1);
            _activeVfxMediators.Add(effect);
        }
        
        /// <summary>
        /// Plays the reveal sound and starts an effect at the card position. The effect is not
        /// tracked, so KillAllAnimations leaves it running.
        /// </summary>
        private void MakeOpenCardEffectAtPos(Vector3 pos)
        {
            if (_gameEnded) return;
            soundHelper.PlayRevealCard(1);
            var effect = MediatorFactory
                .InitMediatorForView<OpenCardVfxMediator, View.OpenCardVFXView>(_resources.NewView<View.OpenCardVFXView>(), View.GetRoot());
            effect.BindModel(_resources);
            effect.MakeEffect(pos);
        }
        #endregion
    }
}
