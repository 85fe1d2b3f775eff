/*
 * Acts as the local player's side of a multiplayer solitaire match: it turns booster requests
 * (hint, joker, undo, magnet) into shop purchases, reporting calls and moves, and passes every
 * move to the multiplayer bridge rather than editing tableaus directly. The constructor subscribes
 * to the desk's card updates and to additions to movesHistory, so the closed-card list, the step
 * counter and the magnet react to whatever lands in that history. Hints and magnet pulls come from
 * scanning desk and waste tableaus with TryPushEnywhere, which asks the rules object which target
 * accepts a run of cards. Joker use spans several calls: UseBooster enters or leaves the Prepare
 * state, StartJokerBombAnimation charges coins, and CompleteJoker counts the use and resumes the
 * magnet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Models.Common;
using Assets.Scripts.WebApi;
using UniRx;
using UnityEngine;
using Core;

using BoosterType = Model.BoosterType;

namespace Controller
{
	public class MultiplayerUserProvider : Model.IMultiplayerUserProvider
	{
		/// <summary>
		/// Incremented only in CompleteJoker and compared against _maxJokerAmountPerGame to lock
		/// the joker for the rest of the game.
		/// </summary>
		private int _usedJokerAmountPerGame = 0;

		private SimpleSoundHelperKS soundHelper;
		private Assets.Scripts.WebApi.SkReportingService skReportingService;
		private Assets.Scripts.Models.Common.ItemsModel _itemsModel = null;
		private readonly IGameRulesProvider _rules;

		/// <summary>
		/// Same dictionary instance as Desk.Cards, assigned in the constructor, so it always
		/// reflects the desk's current card states.
		/// </summary>
		private readonly Dictionary<int, Model.RuntimeCardInfo> _cardsPool;

		/// <summary>
		/// Face-down cards still on the board; built once in the constructor and shrunk by
		/// CardUpdated. The joker can only be prepared while this list is non-empty.
		/// </summary>
		private readonly List<Model.RuntimeCardInfo> _closedCards;

		private bool _wasMoveAtThisStock;
		private readonly List<int> _foundationIds;
		private readonly List<int> _deskIds;

		/// <summary>
		/// These ids come from FirstOrDefault on the tableau dictionary, so a missing tableau type
		/// yields key 0 rather than an error.
		/// </summary>
		private readonly int _wasteId;
		private readonly int _stockId;
		private readonly int _selectionId;

		/// <summary>
		/// Button availability flags: each is forced false while a purchase or joker is pending and
		/// forced true again from the purchase callback or on joker cancel.
		/// </summary>
		private ReactiveProperty<bool> _hintEnabled = new ReactiveProperty<bool>();

		private ReactiveProperty<bool> _undoEnabled = new ReactiveProperty<bool>();
		private ReactiveProperty<bool> _magnetEnabled = new ReactiveProperty<bool>();

		/// <summary>
		/// _isMagnetEnabled gates every magnet pull; _isMagnetBought records that the magnet was
		/// paid for, so later activations skip the purchase.
		/// </summary>
		private bool _isMagnetEnabled = false;
		private bool _isMagnetBought = false;

		/// <summary>
		/// Defaults to one joker per game unless the game settings feature supplies a limit.
		/// </summary>
		private int _maxJokerAmountPerGame = 1;

		/// <summary>
		/// Set while a joker or surprise-card animation plays; DoMagnetEffect does nothing while
		/// either is true.
		/// </summary>
		private bool _isJokerAnimation = false;
		private bool _isSurpriceCardAnimation = false;

		private ReactiveCollection<CardsActionResult> _movesHistory = new ReactiveCollection<CardsActionResult>();

		private Subject<BoosterType> boosterBuy = new Subject<BoosterType>();

		private Subject<Unit> outOfCoinsStream = new Subject<Unit>();

		private readonly Core.IShopContext shopContext;
		private readonly Core.IServerMultiplayerBridge multiplayerBridge;

		private ScoresFeature _scoreFeature = null;
		private GameSettingsFeature _gameSettingsFeature = null;

		public MultiplayerUserProvider(string myUserId, Core.IShopContext shopContext, Core.IServerMultiplayerBridge multiplayerBridge, Model.IUserDeskModel myDesk, ScoresFeature scoreFeature, GameSettingsFeature gameSettingsFeature)
		{
			_scoreFeature = scoreFeature;
			_gameSettingsFeature = gameSettingsFeature;
			if (_gameSettingsFeature != null)
			{
				_maxJokerAmountPerGame = _gameSettingsFeature.MaxJokerAmountPerGame;
			}
			if (SKLoaderInstaller.DiContainer != null)
			{
				soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();

				UserId = myUserId;

				this.shopContext = shopContext;
				this.multiplayerBridge = multiplayerBridge;

				_isJokerAnimation = false;
                skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            }
            // Maps every card id in every tableau through the desk's card dictionary and keeps
            // only the unopened ones.
            _closedCards = myDesk.Tableaus.Values
				.SelectMany(t => t.cards.Select(c => myDesk.Cards[c]).Where(c => !c.IsOpened)).ToList();

			Desk = myDesk;
			XpUpdaterStream = Desk.XpUpdatingStream;
			ScoreUpdateStream = Desk.ScoreUpdatingStream;
			// Keeps _closedCards in sync as cards are turned face up.
			Desk.CardUpdateObserver.Subscribe(CardUpdated);

			_cardsPool = Desk.Cards;

			// Every entry added to the history while the magnet is on runs another magnet check.
			movesHistory.ObserveAdd().Where(_ => _isMagnetEnabled).Subscribe(_ => DoMagnetEffect());
			// Counts player steps: only successful moves in a trackable match, not moves into the
			// Selection tableau, and not a move back into the tableau the previous move came from.
			// Example: cards lifted from tableau 3 into Selection, then dropped back on 3, add
			// nothing, because the second move's target equals the first move's source.
			movesHistory.ObserveAdd().Subscribe(cardResultToEventId =>
			{
				var lastMove = cardResultToEventId.Value;
				if (lastMove.toId == _selectionId ||
				    lastMove.result != CardsActionResultType.MoveSuccess ||
				    !multiplayerBridge.IsTrackable)
				{
					return;
				}

				if (movesHistory.Count > 1)
				{
					var previousMove = movesHistory[movesHistory.Count - 2];
					if (previousMove.fromId == lastMove.toId)
					{
						return;
					}
				}

				StepsCount++;
			});

			BoostersUsage = new Model.BoostersUsageModel();
			
			// The rules object receives this provider, so rule checks can read this provider's
			// state.
			_rules = new DefaultSolitaireRules(this, _scoreFeature);

			_wasteId = Desk.Tableaus.FirstOrDefault(t => t.Value.type == Model.TableauType.Waste).Key;
			_stockId = Desk.Tableaus.FirstOrDefault(t => t.Value.type == Model.TableauType.Stock).Key;
			_deskIds = Desk.Tableaus.Where(t => t.Value.type == Model.TableauType.Desk).Select(t => t.Key).ToList();
			_foundationIds = Desk.Tableaus.Where(t => t.Value.type == Model.TableauType.Foundation).Select(t => t.Key).ToList();
			_selectionId = Desk.Tableaus.FirstOrDefault(t => t.Value.type == Model.TableauType.Selection).Key;

			Desk.TableauUpdateObserver.Subscribe(command =>
			{
				var available = multiplayerBridge.CanUseUndoOnNextMove();
			});
		}

		public string UserId { get; private set; }

		public string OpponentId { get; set; }

		public Model.IUserDeskModel Desk { get; private set; }

		public Model.BoostersUsageModel BoostersUsage { get; private set; }

		public Model.IOpponentDeskModel OpponentFoundations { get; set; }

		public IObservable<AddBonusData> XpUpdaterStream { get; set; }

		public IObservable<AddBonusData> ScoreUpdateStream { get; set; }

		public IObservable<Unit> OutOfCoinsStream { get { return outOfCoinsStream; } }

		public IReadOnlyReactiveProperty<bool> HintEnabled { get { return _hintEnabled; } }

		public IReadOnlyReactiveProperty<bool> UndoEnabled { get { return _undoEnabled; } }
		public IReadOnlyReactiveProperty<bool> MagnetEnabled { get { return _magnetEnabled; } }

		public int StepsCount { get; set; }

		public int JokersCount { get; set; }

		/// <summary>
		/// True once every non-foundation tableau, including stock, waste and selection, holds no
		/// cards.
		/// </summary>
		public bool BoardComleted
		{
			get
			{
				return Desk.Tableaus.All(t => t.Value.type == Model.TableauType.Foundation || t.Value.cards.Count == 0);
			}
		}

		/// <summary>
		/// Assignments are ignored; the property always returns the same collection, so the
		/// constructor's subscriptions stay attached.
		/// </summary>
		public ReactiveCollection<CardsActionResult> movesHistory
		{
			get { return _movesHistory; }
			set { }
		}

		public IObservable<BoosterType> BoosterBuy { get { return boosterBuy; } }
		public IShopContext ShopContext { get { return shopContext; } }

		/// <summary>
		/// Matches by suit and rank rather than by id and removes only the first match.
		/// </summary>
		private void CardUpdated(Model.CardUpdateCommand cardUpdateCommand)
		{
			Model.RuntimeCardInfo card = cardUpdateCommand.runtimeCardInfo;
			if (card.IsOpened)
			{
				int index = _closedCards.FindIndex(c => c.Suit == card.Suit && c.Rank == card.Rank);
				if (index >= 0)
				{
					_closedCards.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Handles one booster request. Hint charges immediately and shows a move; Joker toggles
		/// the Prepare state without charging; Undo charges only after the bridge confirms the
		/// revert; Magnet toggles on and off, charging only the first time. A failed affordability
		/// check or purchase raises OutOfCoinsStream.
		/// </summary>
		public void UseBooster(BoosterType boosterType)
		{
			bool isBoostAvailable = false;
			switch (boosterType)
			{
				case BoosterType.Hint:
					// The hint button stays off until the purchase callback turns it back on.
					_hintEnabled.SetValueAndForceNotify(false);
					isBoostAvailable = shopContext.BuyBooster(BoosterType.Hint, onPurchaseComplete =>
					{
						_hintEnabled.SetValueAndForceNotify(true);
					});
					if (isBoostAvailable)
					{
						if (multiplayerBridge.IsTrackable)
						{
							var skuId = shopContext.GetBoosterSkuId(Model.BoosterType.Hint);
							skReportingService.Gameplay_UserBooster(multiplayerBridge.CurrentMatchId, skuId, Desk.ScoreObserver.Value, OpponentFoundations.ScoreObserver.Value);
						}
						UseHint();
						boosterBuy.OnNext(BoosterType.Hint);
					}
					else
					{
						OnNotEnoughtCoins();
					}
					break;
				case BoosterType.Joker:
					// A second Joker request while in Prepare cancels it (else branch), restoring
					// the three buttons.
					if (BoostersUsage.JokerUsageInfo.state != Model.JokerBoosterUsageState.Prepare)
					{
						// With no face-down cards left, the joker has nothing to reveal and the
						// request is ignored.
						if (_closedCards.Any())
						{
							if (_usedJokerAmountPerGame < _maxJokerAmountPerGame)
							{
								// Only checks affordability; the coins are taken later in
								// StartJokerBombAnimation.
								isBoostAvailable = shopContext.CanUseBooster(BoosterType.Joker);
								if (isBoostAvailable)
								{
									_magnetEnabled.SetValueAndForceNotify(false);
									_undoEnabled.SetValueAndForceNotify(false);
									_hintEnabled.SetValueAndForceNotify(false);
						
									BoostersUsage.JokerUsageInfo = new Model.JokerBoosterUsageInfo(Model.JokerBoosterUsageState.Prepare);
									JokersCount++;
								}
								else
								{
									OnNotEnoughtCoins();
								}
							}
							else
							{
								// Reaching the per-game limit marks the joker as used up instead
								// of preparing it.
								BoostersUsage.JokerUsageInfo = new Model.JokerBoosterUsageInfo(Model.JokerBoosterUsageState.LockedAsUsed);
							}
						}
					}
					else
					{
						_magnetEnabled.SetValueAndForceNotify(true);
						_undoEnabled.SetValueAndForceNotify(true);
						_hintEnabled.SetValueAndForceNotify(true);

						BoostersUsage.JokerUsageInfo = new Model.JokerBoosterUsageInfo(Model.JokerBoosterUsageState.None);
					}
					break;
				case BoosterType.Undo:
					// With an empty history nothing happens, which also keeps RevertLastMove from
					// returning null here.
					if (movesHistory.Any())
					{
						isBoostAvailable = shopContext.CanUseBooster(BoosterType.Undo);
						if (isBoostAvailable)
						{
							if (multiplayerBridge.IsTrackable)
							{
								var skuId = shopContext.GetBoosterSkuId(Model.BoosterType.Undo);
								skReportingService.Gameplay_UserBooster(multiplayerBridge.CurrentMatchId, skuId, Desk.ScoreObserver.Value, OpponentFoundations.ScoreObserver.Value);
							}
							// Takes only the first result from the bridge; the undo is charged
							// only when that result is BoosterApplySuccess.
							RevertLastMove().First().Subscribe(result => 
							{
								if (result.result == CardsActionResultType.BoosterApplySuccess)
								{
									_undoEnabled.SetValueAndForceNotify(false);
									shopContext.BuyBooster(BoosterType.Undo, r => 
									{
										_undoEnabled.SetValueAndForceNotify(true);
									});

									boosterBuy.OnNext(BoosterType.Undo);
								}
							});
						}
						else
						{
							OnNotEnoughtCoins();
						}
					}
					break;
				case BoosterType.Magnet:
					// Calling while Active switches the magnet off; otherwise it is switched on,
					// buying it first if needed.
					if (BoostersUsage.MagnetUsageInfo.state != Model.MagnetBoosterUsageState.Active)
					{
						if (_isMagnetBought)
						{
							BoostersUsage.MagnetUsageInfo = new Model.MagnetBoosterUsageInfo(Model.MagnetBoosterUsageState.Active);

							_isMagnetEnabled = true;

							// Pulls immediately instead of waiting for the next history entry.
							DoMagnetEffect();
						}
						else
						{
							isBoostAvailable = shopContext.BuyBooster(BoosterType.Magnet, r => { });

							// Remembered so the recursive call below, and later toggles, take the
							// already-bought branch without paying again.
							_isMagnetBought = isBoostAvailable;
							if (isBoostAvailable)
							{
								if (multiplayerBridge.IsTrackable)
								{
									var skuId = shopContext.GetBoosterSkuId(Model.BoosterType.Magnet);
									skReportingService.Gameplay_UserBooster(multiplayerBridge.CurrentMatchId, skuId, Desk.ScoreObserver.Value, OpponentFoundations.ScoreObserver.Value);
								}
								// Re-enters UseBooster, which now finds the magnet bought and
								// activates it.
								UseBooster(BoosterType.Magnet);
								boosterBuy.OnNext(BoosterType.Magnet);
							}
							else
							{
								OnNotEnoughtCoins();
							}
						}
					}
					else
					{
						BoostersUsage.MagnetUsageInfo = new Model.MagnetBoosterUsageInfo(Model.MagnetBoosterUsageState.Inactive);

						_isMagnetEnabled = false;
					}
					break;
				default:
					Utils.Log.E("Booster {0} not implemented at user {1}", boosterType, GetType().Name);
					break;
			}
		}

		/// <summary>
		/// Signals listeners that the player could not afford a booster.
		/// </summary>
		private void OnNotEnoughtCoins()
		{
			outOfCoinsStream.OnNext(Unit.Default);
		}

		/// <summary>
		/// A hint candidate: FromCard is the first card of the run to move; ToCard is the id of the
		/// target's top card, -1 for an empty non-foundation target, or -2 for an empty foundation,
		/// as built in GetHints.
		/// </summary>
		private class HintMoveInfo
		{
			public int FromCard;
			public int ToCard;
		}

		/// <summary>
		/// Classifies a hint as useful when it starts a foundation, uncovers the card beneath it,
		/// or plays the waste's top card onto a desk card or an empty desk slot. The target tableau
		/// is looked up only when ToCard is a real card id.
		/// </summary>
		private bool HintedMoveWillGiveScore(HintMoveInfo movesInfo)
		{
			var cardFrom = movesInfo.FromCard;
			var cardTo = movesInfo.ToCard;

			var tableFrom = Desk.Tableaus.Select(t => t.Value).ToList().Where(info => info.cards.Contains(cardFrom)).ToList()[0];
			Model.RuntimeTableauInfo tableTo = null;

			if (cardTo > -1)
			{
				tableTo = Desk.Tableaus.Select(t => t.Value).ToList().Where(info => info.cards.Contains(cardTo)).ToList()[0];
			}

			if (cardTo == -2)
			{
                Debug.Log("==================> Available move to foundation");
				return true;
			}

			// An index above 0 outside the waste means at least one card remains beneath the moved
			// run.
			int cardIndex = tableFrom.cards.FindIndex(i => i == cardFrom);
			if (cardIndex > 0 && tableFrom.type != Model.TableauType.Waste)
			{
                Debug.Log("==================> Available move to card reveal");
				return true;
			}

			if (tableFrom.type == Model.TableauType.Waste && tableTo != null && tableTo.type == Model.TableauType.Desk && cardIndex == tableFrom.cards.Count - 1)
			{
                Debug.Log("==================> Available move from waste to table");
				return true;
			}

			if (tableFrom.type == Model.TableauType.Waste && cardTo == -1)
			{
                Debug.Log("==================> Available move  from waste  to king slot");
				return true;
			}

			return false;
		}

		private void UseHint()
		{
			// Collects every legal move, then picks one at random, preferring the useful ones.
			// UnityEngine.Random.Range with ints excludes the upper bound, so the index stays
			// within the list.
			var availableMoves = GetHints();

			HintMoveInfo hintedMove = null;

			Debug.Log("Available moves count = " + availableMoves.Count);
			if (availableMoves.Count > 0)
			{
				var usefulMoves = new List<HintMoveInfo>();
				foreach (MultiplayerUserProvider.HintMoveInfo move in availableMoves)
				{
					bool givingRevealMove = HintedMoveWillGiveScore(move);
					if (givingRevealMove)
					{
						usefulMoves.Add(move);
					}
				}

				hintedMove = usefulMoves.Count > 0 ? usefulMoves[UnityEngine.Random.Range(0, usefulMoves.Count)] : availableMoves[UnityEngine.Random.Range(0, availableMoves.Count)];
			}

			if (hintedMove != null)
			{
				BoostersUsage.LastHint = new Model.HintBoosterInfo(hintedMove.FromCard, hintedMove.ToCard);
			}
			else
			{
				Debug.Log("Hint can`t find anything ineteresting to show.");

				var stockCards = Desk.Tableaus[_stockId].cards;
				if (stockCards.Any())
				{
					BoostersUsage.LastHint = new Model.HintBoosterInfo(stockCards.First(), -1);
				}
				else
				{
					var wasteCards = Desk.Tableaus[_wasteId].cards;
					if (wasteCards.Any())
					{
						BoostersUsage.LastHint = new Model.HintBoosterInfo(wasteCards.First(), -1);
					}
					else
					{
						Utils.Log.D("Haven't hint :(");
					}
				}
			}
		}

		/// <summary>
		/// Runs one step of the end-game collection into the foundation at index foundationId of
		/// _foundationIds (an index, not a tableau id). A non-empty stock is first dumped to the
		/// waste; then waste cards go one per call to the foundation; after that, opened desk cards
		/// are moved. Returns false only when stock, waste and every desk tableau are empty.
		/// </summary>
		public bool CollectTutorialCards(int foundationId)
		{
			bool waitForCardsFromStock = false;
			bool waitForOpenCard = true;

			// Holds true when the stock was already empty; when the stock had cards they are all
			// moved to the waste and the rest of this call is skipped.
			var stockNotEmpty = MoveTutorialCardsFromStockToWaste();
			if (stockNotEmpty && Desk.Tableaus[_wasteId].cards.Count > 0)
			{
				MakeMove(_wasteId, 1, _foundationIds[foundationId], true);
				waitForCardsFromStock = true;
			}

			if (!waitForCardsFromStock && stockNotEmpty)
			{
				int count, fromTableau, toTableau;
				waitForOpenCard = GetMoveForEndGameTutorial(out fromTableau, out count, out toTableau, foundationId);
				if (count != 0)
				{
					soundHelper.PlayMagnetAttractCard();
					MakeMove(fromTableau, count, toTableau, true);
				}
			}

			return waitForOpenCard || waitForCardsFromStock;
		}

		/// <summary>
		/// Returns false after forcing the whole stock onto the waste, and true when the stock had
		/// nothing to move.
		/// </summary>
		private bool MoveTutorialCardsFromStockToWaste()
		{
			var stockCards = Desk.Tableaus[_stockId].cards;
			if (stockCards.Count > 0)
			{
				MakeMove(_stockId, Desk.Tableaus[_stockId].cards.Count, _wasteId, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Makes one magnet pull onto a foundation, unless an animation is running or the last
		/// history entry is a failure or a move into Selection or Starter.
		/// </summary>
		private void DoMagnetEffect()
		{
			if (_isMagnetEnabled&& !_isJokerAnimation && !_isSurpriceCardAnimation)
			{
				if (movesHistory.Any())
				{
					var lastMove = movesHistory.Last();
					if (lastMove.result != CardsActionResultType.MoveSuccess &&
					    lastMove.result != CardsActionResultType.OpenSuccess &&
					    lastMove.result != CardsActionResultType.BoosterApplySuccess)
					{
						return;
					}

					if (lastMove.result == CardsActionResultType.MoveSuccess)
					{
						var tableau = Desk.Tableaus[lastMove.toId];
						if (tableau.type == Model.TableauType.Selection || tableau.type == Model.TableauType.Starter)
						{
							return;
						}
					}
				}
				int count, fromTableau, toTableau;
				bool haveMove = GetMoveForMagnet(out fromTableau, out count, out toTableau);
				if (haveMove)
				{
					soundHelper.PlayMagnetAttractCard();
					MakeMove(fromTableau, count, toTableau);
				}
			}
		}

		/// <summary>
		/// Asks the bridge to apply the Undo booster; -1 stands for no target tableau. Returns null
		/// when there is no history, so callers must check first.
		/// </summary>
		private IObservable<CardsActionResult> RevertLastMove()
		{
			if (!movesHistory.Any())
			{
                return null;
			}

			return multiplayerBridge.MakeBooster(BoosterType.Undo, -1);
		}

		/// <summary>
		/// For each desk tableau and the waste, tries every run of opened cards, from the lowest
		/// opened card up to the top one alone. Example: opened cards A, B, C give runs [A,B,C],
		/// [B,C] and [C]. Each run whose first card the rules let the player touch is checked
		/// against foundations and desk tableaus, and only the first accepting target is recorded.
		/// </summary>
		private List<HintMoveInfo> GetHints()
		{
			var hintInfos = new List<HintMoveInfo>();
			// Union also drops a duplicate id if the waste id matches a desk id.
			var internalIds = _deskIds.Union(new[] { _wasteId });
			foreach (var cardsOwnerId in internalIds)
			{
				var cardsForMove = Desk.Tableaus[cardsOwnerId].cards.Select(id => _cardsPool[id]).
					Where(c => c.IsOpened).ToList();
				while (cardsForMove.Any())
				{
					var firstCard = cardsForMove.First();
					if (_rules.CanInteractWithCard(firstCard))
					{
						var otherMoveTableau = TryPushEnywhere(cardsOwnerId, cardsForMove.Select(i => i.Id));
						if (otherMoveTableau != -1)
						{
							var fromCard = firstCard.Id;
							var prevCar = Desk.Tableaus[otherMoveTableau].cards.Any()
								? Desk.Tableaus[otherMoveTableau].cards.Last()
								: -1;
							if (prevCar == -1)
							{
								if (Desk.Tableaus[otherMoveTableau].type == Model.TableauType.Foundation)
								{
									prevCar = -2;
								}
							}
							hintInfos.Add(new HintMoveInfo { ToCard = prevCar, FromCard = fromCard });
						}
					}
					cardsForMove.RemoveAt(0);
				}
			}
			return hintInfos;
		}

		/// <summary>
		/// Picks the first desk tableau, in _deskIds order, that has opened cards and moves all of
		/// them to the chosen foundation; the loop returns on its first pass. If none has opened
		/// cards, returns true while any desk tableau still holds cards, with count 0 so nothing is
		/// moved.
		/// </summary>
		private bool GetMoveForEndGameTutorial(out int fromTableau, out int count, out int toTableau, int foundationId)
		{
			int cardCount = 0;
			foreach (var cardOwnerId in _deskIds)
			{
				var cardsForMove = Desk.Tableaus[cardOwnerId].cards.Select(id => _cardsPool[id]).
					Where(c => c.IsOpened).ToList();

				if (cardCount == 0)
				{
					cardCount = Desk.Tableaus[cardOwnerId].cards.Count();    
				}
				
				while (cardsForMove.Any())
				{
					var firstCard = cardsForMove.First();
					int otherMoveTableau = _foundationIds[foundationId];
					fromTableau = cardOwnerId;
					toTableau = otherMoveTableau;
					count = cardsForMove.Count;
					
					return true;
				}
			}
			fromTableau = -1;
			toTableau = -1;
			count = 0;
			return cardCount != 0;
		}

		/// <summary>
		/// Looks for a run to pull onto a foundation: desk tableaus are scanned like GetHints, then
		/// the waste's top card alone. Outputs are -1, 0, -1 and false when nothing fits.
		/// </summary>
		private bool GetMoveForMagnet(out int fromTableau, out int count, out int toTableau)
		{
			foreach (var cardOwnerId in _deskIds)
			{
				var cardsForMove = Desk.Tableaus[cardOwnerId].cards.Select(id => _cardsPool[id]).
					Where(c => c.IsOpened).ToList();
				while (cardsForMove.Any())
				{
					var firstCard = cardsForMove.First();
					if (_rules.CanInteractWithCard(firstCard))
					{
						var otherMoveTableau = TryPushEnywhere(cardOwnerId, cardsForMove.Select(i => i.Id), _foundationIds);
						if (otherMoveTableau != -1)
						{
							fromTableau = cardOwnerId;
							toTableau = otherMoveTableau;
							count = cardsForMove.Count;
							return true;
						}
					}
					cardsForMove.RemoveAt(0);
				}
			}

			var wasteCards = Desk.Tableaus[_wasteId].cards.ToList();
			if (wasteCards.Any())
			{
				var firstCard = Desk.Cards[wasteCards.Last()];
				if (_rules.CanInteractWithCard(firstCard))
				{
					var otherMoveTableau = TryPushEnywhere(_wasteId, new[] {firstCard.Id}, _foundationIds);
					if (otherMoveTableau != -1)
					{
						fromTableau = _wasteId;
						toTableau = otherMoveTableau;
						count = 1;
						return true;
					}
				}
				wasteCards.RemoveAt(0);
			}

			fromTableau = -1;
			count = 0;
			toTableau = -1;
			return false;
		}

		/// <summary>
		/// Targets foundations before desk tableaus, since Union keeps first-seen order, so a
		/// foundation wins when both accept the run.
		/// </summary>
		private int TryPushEnywhere(int from, IEnumerable<int> cards)
		{
			return TryPushEnywhere(from, cards, _foundationIds.Union(_deskIds).ToList());
		}

		/// <summary>
		/// Returns the first target tableau, other than the source, that the rules accept for the
		/// run, or -1. moveToRank is the rank of the card just beneath the run, or of the run's
		/// first card when it sits at the bottom. Empty desk targets are skipped when that rank is
		/// King, and a target whose top card has that same rank is skipped. Example: a run resting
		/// on a 7 is not offered onto another 7.
		/// </summary>
		private int TryPushEnywhere(int from, IEnumerable<int> cardsToPush, List<int> targetTableus)
		{
			var cardIds = cardsToPush as int[] ?? cardsToPush.ToArray();
			var index = Desk.Tableaus.Select(t => t.Value).ToList().Where(info => info.tableauId == from).ToList()[0];
			var firstIndex = index.cards.FindIndex(i => i == cardIds.First());
			var moveToIndex = firstIndex == 0 ? 0 : Mathf.Clamp(firstIndex - 1, 0, Desk.Cards.Count);
			var moveToRank = Desk.Cards[index.cards[moveToIndex]].Rank;
			var fromSuit = moveToRank;
			foreach (var id in targetTableus)
			{
				bool isStackMove = false;
				if (from == id)
				{
					continue;
				}

				var t = Desk.Tableaus.Select(pair => pair.Value).ToList().Where(info => info.tableauId == id).ToArray()[0];
				if (t.type == Model.TableauType.Desk &&
					moveToRank == Model.CardRanks.King &&
					t.cards.Count == 0)
				{
					continue;
				}

				if (t.cards.Any())
				{
					var toStackSuit = Desk.Cards[t.cards[t.cards.Count - 1]].Rank;
					var fromStackSuit = moveToRank;
					isStackMove = toStackSuit == fromStackSuit;
				}
				if ((_rules.CanPushCardsTo(cardIds, id)) && !isStackMove)
				{
					return id;
				}
			}
			return -1;
		}

		/// <summary>
		/// Sends the move to the bridge one frame later. The subject is wrapped in a read-only
		/// reactive property, which in UniRx gives a subscriber that attaches after the result
		/// arrives the latest value.
		/// </summary>
		public IObservable<CardsActionResult> MakeMove(int fromTableau, int cardsCount, int toTableau, bool forceMove = false)
		{
			var result = new Subject<CardsActionResult>();

			Observable.TimerFrame(1).
				Subscribe(_ =>
			{
				multiplayerBridge.TryMakeMove(result, fromTableau, cardsCount, toTableau,
				                              forceMove,
				                              Model.ETableauUpdate.Default,
				                              Model.ECardUpdate.Default);
			});

			return result.ToReadOnlyReactiveProperty();
		}

		/// <summary>
		/// Sends the move in the same frame; the result subject is created here and not returned,
		/// so the caller gets no outcome.
		/// </summary>
		public void MakeMoveInstant(int fromTableau, int cardsCount, int toTableau, bool forceMove = false)
		{
			var result = new Subject<CardsActionResult>();

			multiplayerBridge.TryMakeMove(result, fromTableau, cardsCount, toTableau,
			                              forceMove,
			                              Model.ETableauUpdate.Default,
			                              Model.ECardUpdate.Default);
		}

		private void MakeMeStuck()
		{
			multiplayerBridge.TryMakeMeStuck();
		}

		/// <summary>
		/// Forwards the end of the local game, with its reason, to the bridge.
		/// </summary>
		public void EndMyGame(WinType reason)
		{
			multiplayerBridge.TryEndMyGame(reason);
		}

		/// <summary>
		/// Sends the Joker booster for the chosen tableau and subscribes with an empty handler,
		/// ignoring the result.
		/// </summary>
		public void MakeJoker(int tableauId)
		{
			multiplayerBridge.MakeBooster(BoosterType.Joker, tableauId).Subscribe(r => {});
		}

		/// <summary>
		/// The joker is charged here, not in UseBooster. The animation flag blocks magnet pulls
		/// until CompleteJoker.
		/// </summary>
		public void StartJokerBombAnimation()
		{
			shopContext.BuyBooster(BoosterType.Joker, r => {});
			boosterBuy.OnNext(BoosterType.Joker);
			if (multiplayerBridge.IsTrackable)
			{
				var skuId = shopContext.GetBoosterSkuId(Model.BoosterType.Joker);
				skReportingService.Gameplay_UserBooster(multiplayerBridge.CurrentMatchId, skuId, Desk.ScoreObserver.Value, OpponentFoundations.ScoreObserver.Value);
			}
			_isJokerAnimation = true;
		}

		/// <summary>
		/// Counts a finished joker and locks further use at the limit; with the default limit of 1,
		/// the first completion locks it. A magnet that is on resumes pulling right away.
		/// </summary>
		public void CompleteJoker()
		{
			_isJokerAnimation = false;
			_usedJokerAmountPerGame++;

			if (_usedJokerAmountPerGame >= _maxJokerAmountPerGame)
			{
				BoostersUsage.JokerUsageInfo = new Model.JokerBoosterUsageInfo(Model.JokerBoosterUsageState.LockedAsUsed);
			}

			if (_isMagnetEnabled)
			{
				DoMagnetEffect();
			}
		}

		/// <summary>
		/// Blocks magnet pulls until CompleteSurpriseAnimation is called.
		/// </summary>
		public void StartSurpriseAnimation()
		{
			_isSurpriceCardAnimation = true;
		}

		public void CompleteSurpriseAnimation()
		{
			_isSurpriceCardAnimation = false;

			if (_isMagnetEnabled)
			{
				DoMagnetEffect();
			}
		}

		/// <summary>
		/// Reports whether the top card of the given tableau is a surprise card; false for an
		/// unknown or empty tableau.
		/// </summary>
		public bool NextCardIsSurprise(int currentCardId, int cardOwnerTableau)
		{
			Model.RuntimeTableauInfo runtimeTableauInfo;
			var hasTableau = Desk.Tableaus.TryGetValue(cardOwnerTableau, out runtimeTableauInfo);
			if (!hasTableau)
			{
				return false;
			}
			if (runtimeTableauInfo.cards.Count == 0)
			{
				return false;
			}
			return Desk.Cards[runtimeTableauInfo.cards.Last()].IsSurprize;
		}
	}
}
