/*
 * Plays for a bot that has no regular move. GetMove finds the first desk tableau holding a closed
 * card. When the random draw falls below Rule.Value and jokers remain, it spends one joker on that
 * tableau's topmost closed card; otherwise it reports Stuck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class AiStrategyStuck : AiStrategy
    {
        /// <summary>
        /// Jokers left for this strategy instance; each UseJoker move decrements it and nothing
        /// here refills it.
        /// </summary>
        private int _jokersAmountPerGame;
        private RuntimeTableauInfo _gameStock;
        private RuntimeTableauInfo _gameWaste;
        private List<RuntimeTableauInfo> _gameDeskTabeaus;
        private List<RuntimeTableauInfo> _gameFoundations;
        private Dictionary<int, RuntimeTableauInfo> _gameTableaus;
        private Dictionary<int, RuntimeCardInfo> _gameCards;
        private ReactiveCollection<CardsActionResult> _gameHistory;

        public AiStrategyStuck(AiRuleItem rule, IServerMultiplayerBridge user , int jokersAmountPerGame) : base(rule, user)
        {
            _jokersAmountPerGame = jokersAmountPerGame;
        }

        public override void Init(Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards, ReactiveCollection<CardsActionResult> gameHistory = null)
        {
            _gameWaste = tableaus.Values.FirstOrDefault(t => t.type == TableauType.Waste);
            _gameTableaus = tableaus;
            _gameCards = cards;
            _gameHistory = gameHistory;
        }

        public override AiMove GetMove()
        {
            int lastClosedCardId = -1;
            // The predicate writes lastClosedCardId as a side effect. FirstOrDefault stops at the
            // first match, so the id left behind belongs to the chosen tableau: with closed cards
            // a and b under an open c, it holds b.
            var targetTableau = _gameTableaus
                .Where(tableau => tableau.Value.type == TableauType.Desk)
                .FirstOrDefault(tableau =>
                {
                    if (tableau.Value.cards.Count > 0)
                    {
                        var hasClosedCard = tableau.Value.cards.Any(c => !_gameCards[c].IsOpened);
                        
                        if (hasClosedCard)
                        {
                            lastClosedCardId = tableau.Value.cards.Last(c => !_gameCards[c].IsOpened);
                        }
                        
                        return hasClosedCard;
                    }

                    return false;
                });


            AiMove move = null;

            // When no desk has a closed card, FirstOrDefault yields a default pair with a null
            // Value, so the bot reports Stuck without drawing a joker.
            if (randomizer.NextDouble() < Rule.Value && targetTableau.Value != null)
            {
                if (_jokersAmountPerGame > 0)
                {
                    // A source of -1 marks a move with no source tableau; the target is the chosen
                    // desk and the card is its topmost closed one.
                    move = new AiMove(AiMove.Result.UseJoker, -1, targetTableau.Key, new[] { lastClosedCardId });
                    _jokersAmountPerGame--;
                }
                else    // если джокеры закончились, то бот завершит игру с проигрышем, потому что не сможет дальше продвигаться
                {
                    move = new AiMove(AiMove.Result.Stuck);
                }
            }
            else
            {
                move = new AiMove(AiMove.Result.Stuck);
            }

            return move;
        }
    }
}
