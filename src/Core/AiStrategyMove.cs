/*
 * Picks card moves for the bot. Init sorts the tableaus by type; each GetMove call then either
 * continues a queued run of stock-to-waste flips or searches desk and waste cards for pushes onto
 * foundations and desks. GetAllPossibleMoves enumerates candidate runs and asks TryPushEnywhere,
 * which defers to sBridge.Rules.CanPushCardsTo, for accepting targets. When nothing is playable,
 * the strategy works out how many stock cards must be flipped to bring a playable one to the top
 * and stores that count, so later calls keep flipping without searching again. Otherwise every
 * candidate is scored with GetMoveProfit, and the highest or lowest score wins depending on a draw
 * against Rule.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.Common;
using Assets.Scripts.WebApi.Models;
using Controller;
using Core;
using Model;
using Newtonsoft.Json.Utilities;
using UniRx;
using UnityEngine;
using Random = System.Random;

namespace Core
{
    public class AiStrategyMove : AiStrategy
    {
        private RuntimeTableauInfo _gameStock;
        private RuntimeTableauInfo _gameWaste;
        private List<RuntimeTableauInfo> _gameDeskTabeaus;
        private List<RuntimeTableauInfo> _gameFoundations;
        private Dictionary<int, RuntimeTableauInfo> _gameTableaus;
        private Dictionary<int, RuntimeCardInfo> _gameCards;
        /// <summary>
        /// Further stock-to-waste flips still owed before GetMove searches the board again; it is
        /// set when a playable stock card lies below the top, and is counted down by one per call.
        /// </summary>
        private int amountOfStockToWasteMoves = 0;
        /// <summary>
        /// When true, tied moves and the chosen stock card are picked with _random instead of from
        /// a fixed position.
        /// </summary>
        private bool _isRandom;
        Random _random;
        
        public AiStrategyMove(AiRuleItem rule, IServerMultiplayerBridge user, bool isRandom = false) : base(rule, user)
        {
            _isRandom = isRandom;
            _random = new Random(); 
        }

        /// <summary>
        /// GetMove expects this to have run and to have found a Stock and a Waste tableau, because
        /// it reads _gameStock and _gameWaste directly.
        /// </summary>
        public override void Init(Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards, ReactiveCollection<CardsActionResult> gameHistory = null)
        {
            _gameDeskTabeaus = tableaus.Values.Where(t => t.type == TableauType.Desk).ToList();
            _gameFoundations = tableaus.Values.Where(t => t.type == TableauType.Foundation).ToList();
            _gameStock = tableaus.Values.FirstOrDefault(t => t.type == TableauType.Stock);
            _gameWaste = tableaus.Values.FirstOrDefault(t => t.type == TableauType.Waste);
            _gameTableaus = tableaus;
            _gameCards = cards;
        }

        /// <summary>
        /// Builds one MoveSuccess candidate per pair of source run and accepting target. Desk and
        /// waste sources try each run from the first open card upward as a whole. The stock tries
        /// each card alone, from the bottom up, which lets GetMove tell how deep a playable card
        /// lies.
        /// </summary>
        private List<AiMove> GetAllPossibleMoves(List<RuntimeTableauInfo> fromTableaus, List<int> targetTableausIds)
        {
            var possibleMoves = new List<AiMove>();
            // разбираем все колоды
            foreach (var fromTableau in fromTableaus)
            {
                // Keeps the tableau's order, with index 0 at the bottom; the last card is treated
                // as the top, as the stock flips in GetMove show.
                var cards = fromTableau.cards.Select(id => _gameCards[id]).ToList();
                var closedLowIndex = cards.IndexOf(c => c.IsOpened); // первый потенциально открытый номиал

                // Stock cards are examined from index 0 whether or not they are open.
                if (fromTableau.type == TableauType.Stock)
                {
                    closedLowIndex = 0;
                }
                // A negative index means no open card was found, so the tableau adds no
                // candidates.
                if (closedLowIndex >= 0)
                {
                    // разбираем все номиналы карт в колоде
                    for (var i = closedLowIndex; i < cards.Count; i++)
                    {
                        var card = cards[i];
                        // The stock bypasses the interaction rule; its cards are judged only by
                        // whether some target accepts them.
                        if (sBridge.Rules.CanInteractWithCard(card, _gameTableaus, _gameCards) || fromTableau.type == TableauType.Stock)  // если сверху можно положить еще что-то, то учитываем ее
                        {
                            var cardsToMove = new List<int>();
                            if (fromTableau.type == TableauType.Stock)
                            {
                                cardsToMove.Add(cards[i].Id);
                            }
                            else
                            {
                                // A desk or waste card carries every card above it: with 5 cards
                                // and i = 3, the ids at 3 and 4 move together.
                                cardsToMove = cards.Skip(i).Select(c => c.Id).ToList();
                            }
                            var found = TryPushEnywhere(fromTableau.tableauId, cardsToMove, targetTableausIds);
                            while (found.Count > 0)
                            {
                                var to = found[0];
                                found.RemoveAt(0);
                                var toTableau = _gameTableaus[to];

                                // Skips desk-to-desk moves where the moved card rests on an open
                                // card, since such a move uncovers no closed card.
                                if (i > 0 && fromTableau.type == TableauType.Desk && toTableau.type == TableauType.Desk && cards[i-1].IsOpened)
                                {
                                    continue;
                                }

                                // Skips moving a king that already sits at index 0 of a desk to
                                // another desk, which would only shift the run.
                                if (i == 0 && fromTableau.type == TableauType.Desk && toTableau.type == TableauType.Desk && card.Rank == CardRanks.King)
                                {
                                    continue;
                                }

                                // Targets are read in the order TryPushEnywhere returned them, so
                                // candidates keep foundation-before-desk order for each run.
                                possibleMoves.Add(new AiMove(AiMove.Result.MoveSuccess, fromTableau.tableauId, to, cardsToMove.ToArray()));
                            }
                        }
                    }
                }
            }
            return possibleMoves;
        }

        public override AiMove GetMove()
        {
            var possibleMoves = new List<AiMove>();
            // отработка хода из стока
            if (amountOfStockToWasteMoves > 0)
            {
                // An empty stock ends this call with SkipStrategy; the counter keeps its value.
                if (_gameStock.cards.Count == 0)
                {
                    return new AiMove(AiMove.Result.SkipStrategy);
                }

                amountOfStockToWasteMoves--;
                // Flips the top stock card, the last id, onto the waste without looking at the
                // desk.
                possibleMoves.Add(new AiMove(AiMove.Result.MoveSuccess, _gameStock.tableauId, _gameWaste.tableauId, new[] { _gameStock.cards.Last() }));
                return possibleMoves.First();
            }
            
            // список колод-откуда-можно-снять
            var fromTableaus = _gameDeskTabeaus.Union(new[] { _gameWaste }).ToList();
            // Foundations come first in the Union, so TryPushEnywhere reports foundation ids ahead
            // of desk ids.
            var targetTableausIds = _gameFoundations.Union(_gameDeskTabeaus).Select(tableau => tableau.tableauId).ToList();
            possibleMoves = GetAllPossibleMoves(fromTableaus, targetTableausIds);
            // если попытки были неудачными, то переворачиваем столько карт, сколько нам уже успели открыть, чтобы избежать циклов
            if (possibleMoves.Count == 0)
            {
                // смотрим, удастся ли нам передвинуть хоть что-нибудь
                var stockPossibleMoves = GetAllPossibleMoves(new List<RuntimeTableauInfo>() { _gameStock },  targetTableausIds);
                // если можно, то получаем ход, необходимый, чтобы открыть нужную карту
                if (stockPossibleMoves.Count > 0)
                {
                    // Candidates are generated from the bottom of the stock up, so the last one is
                    // the playable card nearest the top, which needs the fewest flips.
                    var stockMove = stockPossibleMoves.Last();
                    if (_isRandom)
                    {
                        stockMove = stockPossibleMoves.Skip(_random.Next(stockPossibleMoves.Count)).First();
                    }
                    int amountOfCards = 0;
                    try
                    {
                        // Gives the position of the chosen card in the stock; First throws when
                        // the id is absent, and the catch turns that into SkipStrategy.
                        amountOfCards = _gameStock.cards.Where(cardId => cardId == stockMove.actionCardIds[0])
                        .Select(cardId => _gameStock.cards.IndexOf(cardId)).First();
                    }
                    catch (Exception) //карта последняя может быть. не найдется ли eror
                    {
                        return new AiMove(AiMove.Result.SkipStrategy);
                    }
                    // With 10 stock cards and the target at index 6, this stores 3. This call
                    // flips index 9, and the next three calls flip 8, 7 and 6, leaving the target
                    // on top of the waste.
                    amountOfStockToWasteMoves = _gameStock.cards.Count - amountOfCards - 1;
                    possibleMoves.Add(new AiMove(AiMove.Result.MoveSuccess, _gameStock.tableauId, _gameWaste.tableauId, new[] { _gameStock.cards.Last() }));
                    return possibleMoves[0];
                    //либо переворачиваем стек
                } else if (_gameWaste.cards.Count == 0)
                {
                    return new AiMove(AiMove.Result.SkipStrategy);
                }
                // Otherwise this flips the top stock card or, once the stock is exhausted, sends
                // the whole waste back to the stock in one move.
                if (_gameStock.cards.Count > 0) {
                    possibleMoves.Add(new AiMove(AiMove.Result.MoveSuccess, _gameStock.tableauId, _gameWaste.tableauId, new[] { _gameStock.cards.Last() }));
                }
                else if (_gameWaste.cards.Count > 0)
                {
                    possibleMoves.Add(new AiMove(AiMove.Result.MoveSuccess, _gameWaste.tableauId, _gameStock.tableauId, _gameWaste.cards.ToArray()));
                }
                return possibleMoves.First();
            }
            

            // Each candidate becomes a dictionary key scored by the base GetMoveProfit against the
            // current board.
            var scoredMoves = possibleMoves.ToDictionary(m => m, m => GetMoveProfit(m, _gameTableaus, _gameCards));
            var bestMove = new AiMove(AiMove.Result.SkipStrategy); 
            // A draw below Rule.Value takes the highest score and anything else takes the lowest,
            // so a larger Rule.Value makes the best-scoring choice more frequent.
            if (randomizer.NextDouble() < Rule.Value)
            {
                var maxProfit = scoredMoves.Values.Max();
                if (_isRandom)
                {
                    var moves = scoredMoves.Where(p => p.Value == maxProfit);
                    // Picks uniformly among moves tied at the top score: three tied moves give
                    // Next(3) in 0..2, and Skip lands on one of them.
                    bestMove = moves.Skip(_random.Next(moves.Count())).First().Key;
                }
                else
                {
                    // Ties go to the first tied entry in the dictionary's enumeration order.
                    bestMove = scoredMoves.FirstOrDefault(p => p.Value == maxProfit).Key;
                }
            }
            else
            {
                var minProfit = 0;
                if (possibleMoves.Count > 0)
                {
                    var nonNegativeMoves = scoredMoves.ToList();
                    // The lowest profit across all candidates, negative scores included.
                    minProfit = nonNegativeMoves.Min(pair => pair.Value);
                    if (_isRandom)
                    {
                        var moves = nonNegativeMoves.Where(p => p.Value == minProfit).Select(p => p.Key);
                        bestMove = moves.Skip(_random.Next(moves.Count())).First();
                    }
                    else
                    {
                        bestMove = nonNegativeMoves.FirstOrDefault(p => p.Value == minProfit).Key;
                    }
                }
                else
                {
                    minProfit = scoredMoves.Values.Min();
                    if (_isRandom)
                    {
                        var moves = scoredMoves.Where(p => p.Value == minProfit).Select(p => p.Key);
                        bestMove = moves.Skip(_random.Next(moves.Count())).First();
                    }
                    else
                    {
                        bestMove = scoredMoves.FirstOrDefault(p => p.Value == minProfit).Key;
                    }
                }
                
            }
            return bestMove;
        }

        /// <summary>
        /// Overload whose targets are every foundation and desk tableau, foundations first.
        /// </summary>
        private List<int> TryPushEnywhere(int from, IEnumerable<int> cards)
        {
            var targetIds = _gameFoundations.Union(_gameDeskTabeaus).Select(t => t.tableauId).ToList();
            return TryPushEnywhere(from, cards, targetIds);
        }

        /// <summary>
        /// Returns, in targetTableus order, every target other than the source that CanPushCardsTo
        /// accepts for the whole card set. An empty list means the cards fit nowhere.
        /// </summary>
        private List<int> TryPushEnywhere(int from, IEnumerable<int> cards, List<int> targetTableus)
        {
            // An int[] argument is used as is; any other sequence is copied once, so the rules
            // check does not re-enumerate a query for each target.
            var cardsEnumerable = cards as int[] ?? cards.ToArray();
            var acceptableTableaus = new List<int>();
            foreach (var to in targetTableus)
            {
                if (from != to && sBridge.Rules.CanPushCardsTo(cardsEnumerable, to, _gameTableaus, _gameCards))
                {
                    acceptableTableaus.Add(to);
                }
            }

            return acceptableTableaus;
        }
    }
}
