/*
 * Drives a bot opponent in a solitaire-style match. When connected to a bridge, it clones the
 * bot's desk and lets the configured strategies play the whole game out on the clone, producing a
 * queue of moves. It then replays that queue against the live desk one move at a time, each after
 * a random delay and only after the previous move has updated the desk. The delay shrinks by a
 * percentage taken from the gap between the user's and the bot's scores, and an easy bot speeds up
 * when the user goes idle. Time spent with the app unfocused is caught up with instant moves, and
 * everything stops on the first winner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Assets.Platform.Common;
using Assets.Platform.WebApi;
using UniRx;
using UnityEngine;
using Assets.Scripts.WebApi;
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;

namespace Core
{
	public class AiServerEmulator
	{
		private AiStrategy strategyMove;
		private AiStrategy strategyUseJoker;
		private AiStrategy strategyTutorialIdle;

		private readonly System.Random randomizer = new System.Random();

		private readonly AiRule aiRules;
		/// <summary>
		/// Moves precomputed by CalculateAllMoves; StartMove and the background catch-up consume it
		/// from the front.
		/// </summary>
		private Queue<AiMove> moves = new Queue<AiMove>();
		private FeaturesService _featuresService;
	
		/// <summary>
		/// Percentage by which GetAiWaitTime shortens each delay, where 0 means no change; it is
		/// set from the score gap, or forced to 0 in easy-bot boost mode.
		/// </summary>
		private ReactiveProperty<float> _botMoveRatioPercentage = new ReactiveProperty<float>(0f);


		private IServerMultiplayerBridge sBridge;
		/// <summary>
		/// Pending timer for the next move; a non-null value means a move is already scheduled, and
		/// StartMove uses that as its re-entry guard.
		/// </summary>
		private IDisposable startMoveDelay;
		private IDisposable backgroundEmulation;
		private IDisposable userIdleTimeout;
		private IDisposable scoresStream;

		/// <summary>
		/// Real time at which the app lost focus; -1 means focus has not been lost yet.
		/// </summary>
		private float loseFocusTime;

		private bool _isEasyBot;
		private bool _isEasyBotSpeedBoostMode;
		private bool _isBotUseMagnet;
		private int moveCounter;

		public AiServerEmulator(AiRule matchRules)
		{
			aiRules = matchRules;
			loseFocusTime = -1;
			_featuresService = PlatformInstaller.DiContainer.Resolve<FeaturesService>();

			//sort delta speed
			Array.Sort(aiRules.SpeedScoreDelta,
				(first, second) =>
				{
					if ((float) first.DeltaScore < (float) second.DeltaScore)
						return -1;
				
					if ((float) first.DeltaScore > (float) second.DeltaScore)
						return 1;

					return 0;
				});
		}

		/// <summary>
		/// Set by desk updates and cleared when a move is taken, so a timer alone cannot issue the
		/// next move; it starts true so the first StartMove can act.
		/// </summary>
		private bool tableauUpdated = true;

		private void OnDeskUpdated()
		{
			tableauUpdated = true;
			StartMove();
		}

		public void CreateAiAndConnectToBridge(IServerMultiplayerBridge serverMultiplayerBridge,
			float startDelay = 5f, bool isBackgroundEmulation = true)
		{
			// Any non-zero value enables the magnet shortcut in StartMove.
			if (aiRules.Settings.FirstOrDefault(r => r.Key == "ai_use_magnet") != null)
			{
				_isBotUseMagnet = aiRules.Settings.FirstOrDefault(r => r.Key == "ai_use_magnet").Value != 0;
			}

			sBridge = serverMultiplayerBridge;
			// Every desk change on the bridge marks the tableau as updated and tries the next
			// move.
			sBridge.OnDeskUpdated = OnDeskUpdated;
			_isEasyBot = sBridge.DebugBotInfo.BotStrength == 0;

			// Only the first winner value is handled: the move timer, focus tracking, score stream
			// and ratio property are all torn down.
			sBridge.WinnerObserver.First().Subscribe(a =>
			{
				StopMove();
				backgroundEmulation.SafeDispose();
				scoresStream.SafeDispose();
				_botMoveRatioPercentage.SafeDispose();
			});

			scoresStream.SafeDispose();
			var botScoreObserver = sBridge.LocalUser.Desk.ScoreObserver;
			var userScoreObserver = sBridge.LocalUser.OpponentFoundations?.ScoreObserver;
			IObservable<UsersScores> scoresObservable = null;
			if (userScoreObserver != null)
			{
				// Score pairs are produced only once both observers have a value; with no opponent
				// foundations, the ratio stays at 0.
				scoresObservable = botScoreObserver.CombineLatest(userScoreObserver,
					(bot, user) => new UsersScores { localUserScore = user, opponentScore = bot });

				scoresStream = scoresObservable.Subscribe(scores =>
				{
					if (_isEasyBotSpeedBoostMode)
					{
						Utils.Log.D("[BOT] easy bot speed boost speed ratio 0");
						_botMoveRatioPercentage.Value = 0;
					}
					else
					{
						_botMoveRatioPercentage.Value = CalculateSpeedRatio(scores.localUserScore, scores.opponentScore, aiRules.SpeedScoreDelta);
					}
				});
			}

			// Strategies plan on clones so that the precomputation does not touch the live desk.
			Dictionary<int, RuntimeTableauInfo> tableaus =
				sBridge.LocalUser.Desk.CloneTableaus();

			Dictionary<int, RuntimeCardInfo> cards =
				sBridge.LocalUser.Desk.CloneCards();

			ReactiveCollection<CardsActionResult> gameHistory = new ReactiveCollection<CardsActionResult>();

			InitStrategies(tableaus, cards, gameHistory);
			// A tutorial bot precomputes nothing and never starts its move loop here.
			if (strategyTutorialIdle != null) return; // tutorial mod
			moves = CalculateAllMoves(tableaus, cards, strategyMove, 
				strategyUseJoker, gameHistory);
			// After startDelay the loop restarts; StopMove first clears any timer so that
			// StartMove's guard does not block it.
			var delaystream = Observable.Timer(TimeSpan.FromSeconds(startDelay));
			delaystream.Subscribe(l =>
			{
				StopMove();
				StartMove();
			});

			if (_isEasyBot)
			{
				var timeout = _featuresService.GetFeature<GameSettingsFeature>().Bot0WaitTimeout;
				// An easy bot enters speed-boost mode if the user's score does not change within
				// startDelay plus the configured timeout.
				userIdleTimeout = Observable.Timer(TimeSpan.FromSeconds(startDelay + timeout)).Subscribe(OnUserIdle);

				// Skip(1) ignores the score emitted on subscribe, so only real score changes count
				// as user activity and restart the idle timer.
				userScoreObserver?.Skip(1).Subscribe(playerScore =>
				{
					Utils.Log.D("[BOT] easy bot STOP move faster after user idle");
					userIdleTimeout.SafeDispose();
					userIdleTimeout = Observable.Timer(TimeSpan.FromSeconds(timeout)).Subscribe(OnUserIdle);
					// Leaving boost mode restarts the move loop so the short pending delay is
					// dropped, and restores the score-based ratio, or 0 if no scores can be read.
					if (_isEasyBotSpeedBoostMode)
					{
						StopMove();
						StartMove();
						_isEasyBotSpeedBoostMode = false;
						float? playerScoreNEW = scoresObservable?.ToReactiveProperty().Value.localUserScore;
						float? botScore = scoresObservable?.ToReactiveProperty().Value.opponentScore;
						if (playerScoreNEW.HasValue && botScore.HasValue)
						{
							_botMoveRatioPercentage.Value = CalculateSpeedRatio(playerScoreNEW.Value, botScore.Value, aiRules.SpeedScoreDelta);
						}
						else
						{
							_botMoveRatioPercentage.Value = 0;
						}
					}

				});
			}

			if (isBackgroundEmulation)
			{
				backgroundEmulation = Observable.EveryApplicationFocus().Subscribe(focus =>
				{
					if (!focus)
					{
						loseFocusTime = Time.realtimeSinceStartup;
					}
					else if (Math.Abs(loseFocusTime - (-1)) > float.Epsilon)
					{
						// Runs only after a recorded focus loss, since loseFocusTime starts at -1;
						// the seconds spent away are replayed as instant moves.
						EmulateBotBackgroundProgress(Time.realtimeSinceStartup - loseFocusTime);
					}
				});
			}
		}

		/// <summary>
		/// Builds one strategy per recognised settings key; all of them share the same cloned state
		/// and history, so each sees the others' changes, and unknown keys are ignored.
		/// ai_bombsCount defaults to 0, and ai_random counts as on when it is non-zero.
		/// </summary>
		private void InitStrategies(
			Dictionary<int, RuntimeTableauInfo> tableaus,
			Dictionary<int, RuntimeCardInfo> cards,
			ReactiveCollection<CardsActionResult> history)
		{
			foreach (var rule in aiRules.Settings)
			{
				switch (rule.Key)
				{
				case "ai_endGame":
					var jokersCount = aiRules.Settings.FirstOrDefault(item => item.Key == "ai_bombsCount");
				
					strategyUseJoker = new AiStrategyStuck(rule, sBridge, jokersCount != null ? (int) jokersCount.Value : 0);
					strategyUseJoker.Init(tableaus, cards, history);
					break;
				case "ai_makeMove":
					var randomMove = aiRules.Settings.FirstOrDefault(item => item.Key == "ai_random");
					strategyMove = new AiStrategyMove(rule, sBridge, randomMove != null && !((int) randomMove.Value == 0));
					strategyMove.Init(tableaus, cards, history);
					break;
				case "ai_tutorial":
					strategyTutorialIdle = new AiStrategyTutorial(rule, sBridge);
					strategyTutorialIdle.Init(tableaus, cards, history);
					break;
				}
			}
		}


		/// <summary>
		/// Logging only; a tableau id not found in the dictionary is logged as missing instead of
		/// being looked up.
		/// </summary>
		private void PrintMoveDebugInfo(Dictionary<int, RuntimeTableauInfo> tableaus,
			Dictionary<int, RuntimeCardInfo> cards,
			AiMove move)
		{
			Utils.Log.D("[BOT] <color=green>move success</color>");

			//debug
			var fromTableau = tableaus.ContainsKey(move.fromId) ? tableaus[move.fromId] : null;
			var toTableau = tableaus.ContainsKey(move.toId) ? tableaus[move.toId] : null;
			var actionCards = move.actionCardIds;

			Utils.Log.D("from tableau: {0}",
				fromTableau != null
					? sBridge.LocalUser.Desk.TableauDebugInfo(fromTableau, cards)
					: "no tableau from"
			);
			Utils.Log.D("to tableau: {0}",
				toTableau != null
					? sBridge.LocalUser.Desk.TableauDebugInfo(toTableau, cards)
					: "no tableau to"
			);
			if (actionCards != null)
				Utils.Log.D("cards to move: [{0}]  ",
					string.Join(string.Empty, actionCards.Select(card => cards[card].ToStringColorFull()).ToArray())
				);
		}


		/// <summary>
		/// Plays the game to the end on the cloned state. Each move is asked from strategyMove,
		/// falling back to strategyUseJoker when the answer is SkipStrategy, and is then applied to
		/// the clones with PushCardsFromTo so the next request sees the new layout. The loop ends
		/// when every foundation holds 13 cards, when the fallback reports Stuck (still queued, so
		/// the replay ends the game), or after 400 iterations.
		/// </summary>
		private Queue<AiMove> CalculateAllMoves(Dictionary<int, RuntimeTableauInfo> tableaus,
			Dictionary<int, RuntimeCardInfo> cards,
			AiStrategy strategyMove,
			AiStrategy strategyUseJoker,
			ReactiveCollection<CardsActionResult> history)
		{
			Utils.Log.D("-----------------BOT GENERATES ALL MOVES-----------------------");
			List<RuntimeTableauInfo> foundationTableaus =
				tableaus.Values.Where(t => t.type == TableauType.Foundation).ToList();

			RuntimeTableauInfo wasteTableau = tableaus.Values.FirstOrDefault(t => t.type == TableauType.Waste);
		
			Queue<AiMove> calculatedMoves = new Queue<AiMove>();

			int safeLoopCounter = 400;
			while (safeLoopCounter > 0)
			{
				safeLoopCounter--;
				// With no foundation tableaus, All returns true and no moves are generated.
				if (foundationTableaus.All(foundation => foundation.cards.Count == 13)) break;
			
				AiMove move = strategyMove.GetMove();

				if (move.result == AiMove.Result.SkipStrategy)
				{
					move = strategyUseJoker.GetMove();
					calculatedMoves.Enqueue(move);
					if (move.result == AiMove.Result.Stuck) break;
				}
				else
					calculatedMoves.Enqueue(move);

				// A joker sends the cards from the tableau named by toId to the waste; fromId is
				// not used.
				if (move.result == AiMove.Result.UseJoker)
					history.Add(sBridge.PushCardsFromTo(tableaus[move.toId],
						tableaus[wasteTableau.tableauId],
						move.actionCardIds, cards, false));

				else
					history.Add(sBridge.PushCardsFromTo(tableaus[move.fromId],
						tableaus[move.toId],
						move.actionCardIds, cards, false));


				// Recycling the waste into the stock reverses the stock's card order on the clone.
				if (tableaus.ContainsKey(move.fromId) && tableaus.ContainsKey(move.toId) &&
					tableaus[move.fromId].type == TableauType.Waste && tableaus[move.toId].type == TableauType.Stock
				) //Reverse fix
					tableaus[move.toId].cards.Reverse();

				// The card that lands on top of the waste is marked open on the clone.
				if (tableaus.ContainsKey(move.toId) && tableaus[move.toId].type == TableauType.Waste)
				{
					var lastCardIdInTableau = tableaus[move.toId].cards.Last();
					cards[lastCardIdInTableau].IsOpened = true;
				}

				// Moving cards off a desk column reveals its new top card, so later strategy calls
				// can use it.
				if (tableaus.ContainsKey(move.fromId) && tableaus[move.fromId].type == TableauType.Desk &&
					tableaus[move.fromId].cards.Count > 0)
				{
					var lastCardIdInTableau = tableaus[move.fromId].cards.Last();
					cards[lastCardIdInTableau].IsOpened = true;
				}
			}
		
			Utils.Log.D("[BOT] calculated moves count: " + calculatedMoves.Count + 
			                            "  the last move type: " + (calculatedMoves.Count > 0 ? calculatedMoves.ElementAt(calculatedMoves.Count - 1).ToString() : "no moves") );
			return calculatedMoves;
		}

		/// <summary>
		/// Maps the user-minus-bot score gap onto the sorted thresholds. A gap below the first
		/// threshold returns its SpeedIncrease, a gap strictly between two thresholds returns the
		/// lower one's, and a gap above the last returns the last one's. Example with thresholds
		/// -100→5, 0→20, 100→40: a gap of 50 gives 20, -150 gives 5 and 150 gives 40. A gap exactly
		/// equal to a threshold, or an empty array, yields 0.
		/// </summary>
		private float CalculateSpeedRatio(float userScore, float opponentScore, SpeedScoreDelta[] scoreDeltas)
		{
			float delta = userScore - opponentScore;
			for (int i = 0; i < scoreDeltas.Length; i++)
			{
				SpeedScoreDelta curDeltaElem = scoreDeltas[i];
				if (i == 0 && delta < curDeltaElem.DeltaScore)
				{
					return curDeltaElem.SpeedIncrease;
				}
			
				if (i < scoreDeltas.Length - 1 && delta > curDeltaElem.DeltaScore)
				{
					SpeedScoreDelta nextDeltaElem = scoreDeltas[i + 1];
					if (delta < nextDeltaElem.DeltaScore)
					{
						return curDeltaElem.SpeedIncrease;
					}
				}
			
				if (i == scoreDeltas.Length - 1 && delta > curDeltaElem.DeltaScore)
				{
					return curDeltaElem.SpeedIncrease;
				}

			}
			return 0.0F;
		}

		private void OnUserIdle(long t)
		{
			Utils.Log.D("[BOT] easy bot START move faster after user idle");
			// Boost mode drops the score-based speed-up and switches GetAiWaitTime to the Bot0
			// delays; the restart discards the pending timer so the next wait uses them.
			_isEasyBotSpeedBoostMode = true;
			_botMoveRatioPercentage.Value = 0f;
		
			StopMove();
			StartMove();
		}
	
		private void EmulateBotBackgroundProgress(float backgroundInterval)
		{
			//do nothing for easy bot
			if (_isEasyBot && !_isEasyBotSpeedBoostMode) return;

			// Detached so that instant moves do not trigger StartMove while catching up; it is
			// reattached after the loop.
			sBridge.OnDeskUpdated = null;
			StopMove();
			// Uses only the whole-seconds part of one random wait. For example, 30 s away with a
			// 3.7 s wait gives 3, so at most 10 instant moves; a wait under one second gives 0 and
			// skips catching up.
			int waitSec = GetAiWaitTime().Seconds;
			int movesBackgroundCount = 0;
			if (waitSec != 0)
			{
				float floatMovingCount = backgroundInterval / waitSec;
				movesBackgroundCount = Mathf.FloorToInt(floatMovingCount);
				for (int i = 0; i < movesBackgroundCount; ++i)
				{
					if (moves.Count == 0) break;

					AiMove move = moves.Peek();
					// Jokers go through MoveResolver, while any result other than a joker or a
					// success ends the catch-up and stays queued for the normal loop.
					if (move.result == AiMove.Result.UseJoker)
					{
						MoveResolver(moves.Dequeue());
						continue;
					}
					if (move.result != AiMove.Result.MoveSuccess) break;

					moves.Dequeue();
					sBridge.LocalUser.MakeMoveInstant(move.fromId, move.actionCardIds.Length, move.toId);
				}
			}

			StartMove();
			sBridge.OnDeskUpdated = OnDeskUpdated;
		}

		/// <summary>
		/// Nulling the handle is what lets StartMove schedule again.
		/// </summary>
		private void StopMove()
		{
			startMoveDelay.SafeDispose();
			startMoveDelay = null;
		}

		private void StartMove()
		{
			if (startMoveDelay != null) 
				return;
			// No more moves are made once a winner is set.
			if (!string.IsNullOrEmpty(sBridge.WinnerObserver.Value))
				return;

			
			if (tableauUpdated) //move only after tableaus changed
			{
				tableauUpdated = false;
				AiMove aiMove = null;
				if (moves.Count > 0)
				{
					aiMove = moves.Dequeue();
					moveCounter++;
					Utils.Log.D("<size=16>move index     " + moveCounter + "</size>"); 
				}
				else
				{
					// An exhausted queue is treated as Stuck, which ends the bot's game.
					Utils.Log.E("[BOT] moves is finished, but we have no STUCK move in the end and trying to gen a new move");
					aiMove = new AiMove(AiMove.Result.Stuck);
				}

				MoveResolver(aiMove);
			
				// Stuck ends the loop, because no further timer is scheduled.
				if (aiMove.result != AiMove.Result.Stuck)
				{
					var stepDelay = GetAiWaitTime();

					// Magnet: when the next queued move goes from a desk column to a foundation,
					// it is scheduled with no delay.
					if (_isBotUseMagnet && moves.Count > 0)
					{
						List<RuntimeTableauInfo> foundationTableausBot = sBridge.LocalUser.Desk.Tableaus.Values.Where(t => t.type == TableauType.Foundation).ToList();
						List<RuntimeTableauInfo> deskTableausBot = sBridge.LocalUser.Desk.Tableaus.Values.Where(t => t.type == TableauType.Desk).ToList();
						AiMove nextMove = moves.Peek();
						bool isNextMoveFoundationFlying = foundationTableausBot.Any(foundation => foundation.tableauId == nextMove.toId);
						bool isNextMoveFromDesk = deskTableausBot.Any(desk => desk.tableauId == nextMove.fromId);
						if (isNextMoveFoundationFlying && isNextMoveFromDesk)
						{
							stepDelay = TimeSpan.FromSeconds(0);
						}
					
					}
				
					// When the timer fires, the next move runs only if the desk has been updated
					// since; otherwise the desk update's own StartMove call takes it.
					startMoveDelay = Observable.Timer(stepDelay).Subscribe(t =>
					{
						StopMove();
						StartMove();
					});
				}
			}
		}
		/// <summary>
		/// Applies one move to the live desk. MoveFailed and Stuck both mark the bot stuck and end
		/// its game, Tutorial_Idle and SkipStrategy only log, and an unknown result throws.
		/// </summary>
		private void MoveResolver(AiMove aiMove)
		{
			switch (aiMove.result)
			{
				case AiMove.Result.MoveSuccess:
					PrintMoveDebugInfo(sBridge.LocalUser.Desk.Tableaus,
						sBridge.LocalUser.Desk.Cards, aiMove);
					sBridge.LocalUser.MakeMove(aiMove.fromId, aiMove.actionCardIds.Length, aiMove.toId)
						.Subscribe(_ =>
						{
							sBridge.LocalUser.Desk.PrintDeskDebugInfo();
						});
					break;
				case AiMove.Result.MoveFailed:
					Utils.Log.D("[BOT]  [{0}] FAILED move, res: Stuck!", sBridge.LocalUser.UserId);
					sBridge.TryMakeMeStuck();
					sBridge.TryEndMyGame(WinType.Stuck);
					break;
				case AiMove.Result.Stuck:
					Utils.Log.D("[BOT]  [{0}] finished move, res: Stuck!", sBridge.LocalUser.UserId);
					sBridge.TryMakeMeStuck();
					sBridge.TryEndMyGame(WinType.Stuck);
					break;
				case AiMove.Result.SkipStrategy:
					Utils.Log.E("[BOT] ERROR IN STRATEGIES: SkipStrategy founded in main loop, try to add default strategion in end of list");
					break;
				case AiMove.Result.UseJoker:
					Utils.Log.D("[BOT]  ----------------AI USE JOKER------------------ [{0}] wanna use joker!",
						sBridge.LocalUser.UserId);
					sBridge.LocalUser.MakeJoker(aiMove.toId);
					break;
				case AiMove.Result.Tutorial_Idle:
					Utils.Log.D("[BOT]  [{0}] tutorial idl do nothing", sBridge.LocalUser.UserId);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		
		/// <summary>
		/// Picks a uniform random delay between min and max, then shortens it by
		/// _botMoveRatioPercentage percent, clamped at 0. Example: min 2, max 4 and random 0.5 give
		/// 3 s, and a ratio of 20 removes 0.6 s for 2.4 s. If either bound is missing, the nullable
		/// sum is null and 1 s is used.
		/// </summary>
		private TimeSpan GetAiWaitTime()
		{
			// Debug option that removes the delay entirely.
			if (SROptions.Current.FastBot)
				return TimeSpan.FromSeconds(0);
			
			double? minTime = null;
			double? maxTime = null;
			if (_isEasyBotSpeedBoostMode)
			{
				var features = _featuresService.GetFeature<GameSettingsFeature>();
				if (features != null)
				{
					minTime = features.Bot0MinStepDelay;
					maxTime = features.Bot0MaxStepDelay;
					Utils.Log.D("[BOT] easy bot speed min: "+ minTime + "  max:  "+ maxTime);
				}
			}
			else
			{
				AiRuleItem min_item = aiRules.Settings.FirstOrDefault(r => r.Key == "ai_stepDelay_min");
				if (min_item != null) minTime = min_item.Value;
				AiRuleItem max_item = aiRules.Settings.FirstOrDefault(r => r.Key == "ai_stepDelay_max");
				if (max_item != null) maxTime = max_item.Value;
			}

			var dif = maxTime - minTime;
			var speedTime = randomizer.NextDouble()*dif;		
			var sum = speedTime + minTime;
			if (sum.HasValue)
			{
				double d = sum.Value;
				double? Miliseconds = (d /100)*_botMoveRatioPercentage.Value;
				d-= Miliseconds.Value;
			
				if (d < 0) d = 0;
				return TimeSpan.FromSeconds(d);
			}
		
			return TimeSpan.FromSeconds(1f);
		}
	
	}
}
