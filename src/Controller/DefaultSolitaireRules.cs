/*
 * Decides which solitaire moves are legal and what they score, using the user's desk, booster
 * usage and move history taken once in the constructor. Score properties forward values from the
 * score feature, or 0 when none is given. CanInteractWithCard decides whether a card can be picked
 * up, and CanPushCardsTo decides whether picked cards may land on a given tableau. Each has an
 * overload that uses the desk's own tableaus and cards. Checks depend on the target tableau type,
 * and a cheat mode loosens the foundation rules.
 */
using Assets.Scripts.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using UnityEngine;
using UniRx;

namespace Controller {
    public class DefaultSolitaireRules : IGameRulesProvider {
        private readonly IUserDeskModel desk;
        private readonly BoostersUsageModel boosters;
        /// <summary>
        /// The user's move history. CanPushCardsTo reads its last entry so a card can return to the
        /// tableau it was just lifted from.
        /// </summary>
        private ReactiveCollection<CardsActionResult> history;
        /// <summary>
        /// May be null, and every score property then returns 0.
        /// </summary>
        private ScoresFeature _scoreFeature;

        public DefaultSolitaireRules(IMultiplayerUserProvider user, ScoresFeature scoreFeature) {
            _scoreFeature = scoreFeature;
            desk = user.Desk;
            boosters = user.BoostersUsage;
            history = user.movesHistory;
        }
        public int ScoreForCardInFoundationAsSecond {
            get {
                if (_scoreFeature != null) {
                    return _scoreFeature.PutToFoundationSecond;
                }

                return 0;
            }
        }

        public int ScoreForCardInFoundationAsFisrt {
            get {
                if (_scoreFeature != null) {
                    return _scoreFeature.PutToFoundationFirst;
                }

                return 0;
            }
        }
        public int ScoreForOpenCard {
            get {
                if (_scoreFeature != null) {
                    return _scoreFeature.TurnOverOnTableau;
                }

                return 0;
            }
        }

        public int ScoreForMoveFromWaste {
            get {
                if (_scoreFeature != null) {
                    return _scoreFeature.MoveFromStokToTableau;
                }

                return 0;
            }
        }

        /// <summary>
        /// Weighted sum of two score values. With 10 per first foundation card and 5 per opened
        /// card it gives 52*10 + 45*5 = 745.
        /// </summary>
        public float MaxScoreCapacity() {
            return (52 * ScoreForCardInFoundationAsFisrt + 45 * ScoreForOpenCard);
        }

        /// <summary>
        /// A card can be lifted only when it is opened, no joker is being prepared, and it is not
        /// in a foundation. Past those checks the top card qualifies. A lower card qualifies only
        /// if each pair from the top down to it alternates colour and each upper card's rank value
        /// is one greater than the card beneath. For example, rank values 5, 6, 7 from bottom to
        /// top in alternating colours let the 5 be taken.
        /// </summary>
        public bool CanInteractWithCard(RuntimeCardInfo card, Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards)
        {
            if (!card.IsOpened)
                return false;
            if (boosters.JokerUsageInfo.state == JokerBoosterUsageState.Prepare)
                return false;
            List<int> tableauCards = tableaus[card.OwnerId].cards;
            if (tableaus[card.OwnerId].type == TableauType.Foundation)
                return false;
            // An empty owner pile rejects the card before the top card is indexed.
            if (tableauCards.Count == 0)
                return false;
            if (card.Id == tableauCards[tableauCards.Count - 1])
                return true;
            for (int i = tableauCards.Count - 2; i >= 0; i--) {
                var currentCard = cards[tableauCards[i + 1]];
                var lowerCard = cards[tableauCards[i]];

                if (currentCard.IsRed == lowerCard.IsRed)
                    return false;
                if ((int)currentCard.Rank - 1 != (int)lowerCard.Rank)
                    return false;
                if (lowerCard.Id == card.Id)
                    return true;

            }                       
            return false;
        }
        public bool CanInteractWithCard(RuntimeCardInfo card)
        {
            return CanInteractWithCard(card, desk.Tableaus, desk.Cards);
        }

        public bool CanPushCardsTo(IEnumerable<int> cardIds, int tableauId)
        {
            return CanPushCardsTo(cardIds, tableauId, desk.Tableaus, desk.Cards);
        }
        public bool CanPushCardsTo(IEnumerable<int> cardIds, int tableauId, Dictionary<int, RuntimeTableauInfo> tableaus,
            Dictionary<int, RuntimeCardInfo> cards)
        {
            // A target id of -1 accepts any cards before any other check.
            if (tableauId == -1)
                return true;
            var array = cardIds.ToArray();
            if (array.Count() == 0)
                return false;
            RuntimeTableauInfo tableau = tableaus[tableauId];
            TableauType operationType = tableau.type;
            // Selection tableaus accept anything, including several cards.
            if (operationType == TableauType.Selection) {
                return true;
            }
            // Stock and waste only take cards from each other or from a selection, never from
            // themselves. The source type comes from the first card's owner.
            if (operationType == TableauType.Stock || operationType == TableauType.Waste) {
                TableauType previousType = tableaus[cards[array.First()].OwnerId].type;
                if (previousType != TableauType.Stock && previousType != TableauType.Waste && previousType != TableauType.Selection)
                    return false;
                return previousType != operationType;
            }
            
            List<int> tableauCards = tableau.cards;
            if (operationType == TableauType.Foundation)
            {
                // Foundations take exactly one card at a time.
                if (array.Length!=1)
                    return false;
                var cardData = cards[array.First()];                                
                if (tableauCards.Count == 0)
                {
                    // In cheat mode an empty foundation accepts any card whose suit is not already
                    // the bottom card of another non-empty foundation on the desk.
                    if (SROptions.Current.CheatMode)
                    {
                        bool isGood = true;
                        foreach (var tableauPair in desk.Tableaus)
                        {
                            if (tableauPair.Value.type == TableauType.Foundation && tableauPair.Value.cards.Count > 0)
                            {
                                if (cards[tableauPair.Value.cards[0]].Suit == cardData.Suit)
                                    isGood = false;
                            }
                        }
                        return isGood;
                    }
                             
                    return cardData.Rank == CardRanks.Ace;
                }
                
                var tableauCard = cards[tableauCards.Last()];
                // In cheat mode only the suit must match the top card. Otherwise the rank value
                // must also be one below the top card's.
                if (SROptions.Current.CheatMode)
                {
                    return cardData.Suit == tableauCard.Suit;
                }
                return (cardData.Suit == tableauCard.Suit && (int) cardData.Rank == (int) tableauCard.Rank - 1);
            }

            if (operationType == TableauType.Desk) {
                var cardData = cards[array.First()];
                // If the last history entry successfully moved this same first card from this
                // tableau into a selection tableau, the card may be put back regardless of the
                // usual rules.
                var cardResult = history.Any() ? history.Last() : null;
                if (cardResult != null && cardResult.result == CardsActionResultType.MoveSuccess &&
                    cardResult.actionCardIds.First() == cardIds.First() && cardResult.fromId == tableauId &&
                    tableaus[cardResult.toId].type == TableauType.Selection)
                    return true;
                // An empty desk pile takes only a King. Otherwise the top card must be opened, of
                // the other colour, and have a rank value one below the moved card's.
                if (tableauCards.Count == 0) {
                    return cardData.Rank == CardRanks.King;
                }
                var tableauCard = cards[tableauCards.Last()];
                
                return tableauCard.IsOpened && (cardData.IsRed != tableauCard.IsRed) &&
                       ((int) cardData.Rank - 1 == (int) tableauCard.Rank);
            }

            // Any other tableau type accepts the cards.
            return true;
        }
    }
}
