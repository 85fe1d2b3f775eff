/*
 * Builds a starting card deal and can then seed it with reward "surprise" cards.
 * LoadRandomStartDesk first tries one of a hundred prebuilt JSON layouts from Unity resources and
 * falls back to InitStartDesk, which deals a freshly shuffled deck into seven tableaus and a
 * stock. InsertSurprizeCardsIntoDesk takes a deal and a location's settings, gets reward cards
 * from GenerateSurpriseCards, and inserts them into the tableau lists in place. It uses
 * RemoveCardsThatAreBetweenTwoSurpriceCards so that no two surprise cards end up side by side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WebApi.Models;
using Model;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace Core
{
    public class LayoutGenerator
    {
        /// <summary>
        /// The seven tableaus start with 1 through 7 cards, which is 28 in all, so 52 minus 28
        /// leaves the 24 stock cards.
        /// </summary>
        public const int LayoutTotalCardsAmount = 52;
        public const int StockTotalCardsAmount = 24;
        public const int DeskTableauAmount = 7;
        public const int InitSuitsAmount = 4;

        public LayoutGenerator()
        {
        }

        /// <summary>
        /// Returns the deal together with a tag: the layout number as text when a file loads, or
        /// "random" when the deal was generated.
        /// </summary>
        public Tuple<StartDeskInfo, string> LoadRandomStartDesk()
        {
            try
            {
                // Unity's integer Range excludes its upper bound, so the layout number is 1 to
                // 100.
                int randomFileNumber = UnityEngine.Random.Range(1, 101);
                TextAsset json = Resources.Load<TextAsset>(string.Format(@"{0}/{1}", "EasyLayouts", string.Format("layout_{0}", randomFileNumber)));
                // A missing resource gives null rather than an exception, so it needs its own
                // fallback alongside the catch below.
                if (json != null)
                {
                    StartDeskInfo deskInfo = JsonConvert.DeserializeObject<StartDeskInfo>(json.text);
                    Debug.Log("loaded easy layout: layout_" + randomFileNumber);
                    return new Tuple<StartDeskInfo, string>(deskInfo, randomFileNumber.ToString());
                }
                Debug.LogError("no easy layouts found, so generate random layout");
                return new Tuple<StartDeskInfo, string>(InitStartDesk(), "random");
            }
            catch (Exception e)
            {
                // Parse or load failures also end in a generated deal, so callers always get a
                // usable deal.
                Debug.LogError("can't load easy layout file, message: " + e.Message + "  so, generate random layout");
                return new Tuple<StartDeskInfo, string>(InitStartDesk(), "random");
            }
        }

        public StartDeskInfo InitStartDesk()
        {
            var startDesk = new StartDeskInfo();

            var aTO_CARDS = new List<BaseCardInfo>();

            System.Random rand = new System.Random();
            var allScuits = new List<CardSuits> {
                    CardSuits.Clubs,
                    CardSuits.Diamonds,
                    CardSuits.Hearts,
                    CardSuits.Spades
                };

            // часть 1. соберем все карты в одну кучу
            foreach (var suit in allScuits)
            {
                // Adds every rank from King up to the value just below the number of members in
                // the CardRanks enum.
                for (CardRanks rank = CardRanks.King; (int)rank < Enum.GetValues(typeof(CardRanks)).Length; rank++)
                {
                    aTO_CARDS.Add(new BaseCardInfo(suit, rank));
                }
            }

            // часть 2. разложим  карты  по 7 столам

            startDesk.CardsAtTableaus = new List<BaseCardInfo>[DeskTableauAmount];
            // Tableau i receives i + 1 cards, each drawn at a random index and removed from the
            // pool, so no card is dealt twice.
            for (int i = 0; i < DeskTableauAmount; i++)
            {
                startDesk.CardsAtTableaus[i] = new List<BaseCardInfo>();
                for (int j = 0; j < i + 1; j++)
                {
                    int randomIndex = rand.Next(0, aTO_CARDS.Count);
                    BaseCardInfo randomCardInfo = aTO_CARDS[randomIndex];
                    startDesk.CardsAtTableaus[i].Add(randomCardInfo);
                    aTO_CARDS.RemoveAt(randomIndex);
                }
            }

            // часть 3. разложим  карты  в сток
            startDesk.CardsAtWaste = new BaseCardInfo[0];
            // The stock is sized to whatever the tableaus left behind, and the waste always starts
            // empty.
            startDesk.CardsAtStock = new BaseCardInfo[aTO_CARDS.Count];
            int stockCounter = 0;
            // Drawing random leftovers one by one also shuffles the stock order.
            while (aTO_CARDS.Count > 0)
            {
                int randomIndex = rand.Next(0, aTO_CARDS.Count);
                BaseCardInfo randomCardInfo = aTO_CARDS[randomIndex];
                startDesk.CardsAtStock[stockCounter++] = randomCardInfo;
                aTO_CARDS.RemoveAt(randomIndex);
            }

            return startDesk;
        }

        /// <summary>
        /// The result is all or nothing: either the full rolled amount of cards or an empty list.
        /// </summary>
        protected List<BaseCardInfo> GenerateSurpriseCards(Assets.Scripts.WebApi.Models.Location location)
        {
            var rnd = new System.Random();
            var cards = new List<BaseCardInfo>();

            // The upper bound is exclusive, so a range of [2, 5] yields 2, 3 or 4 cards.
            int amount = rnd.Next(location.SurpriseCardAmount[0], location.SurpriseCardAmount[1]);
            int probability = location.SurpriseCardProbability;
            float rewardCoinsProbability = location.SurpriseCardRewardCoinsProbability;
            float rewardBoostersProbability = location.SurpriseCardRewardBoostersProbability;

            var rewardBoostersPool = new List<SurprizeCardTypes>();
            if (location.SurpriseCardRewardBoosters[0]) rewardBoostersPool.Add(SurprizeCardTypes.Hint);
            if (location.SurpriseCardRewardBoosters[1]) rewardBoostersPool.Add(SurprizeCardTypes.Bomb);
            if (location.SurpriseCardRewardBoosters[2]) rewardBoostersPool.Add(SurprizeCardTypes.Magnet);
            if (location.SurpriseCardRewardBoosters[3]) rewardBoostersPool.Add(SurprizeCardTypes.Undo);

            // The probability is read as a percentage: 0 never produces cards, and 100 or more
            // always does.
            if (rnd.Next(0, 100) < probability)
            {
                for (int i = 0; i < amount; i++)
                {
                    BaseCardInfo card;

                    // Index 0 gives a coin card; any other index gives a booster card.
                    int rewardType = RandomHelper.GetRandomIndex(new float[] {
                        rewardCoinsProbability,
                        rewardBoostersProbability,
                    });

                    if (rewardType == 0)
                    {
                        int surpriseCardRewardCoins = rnd.Next(location.SurpriseCardRewardCoins[0], location.SurpriseCardRewardCoins[1]);
                        // Rounds the coin reward down to a multiple of ten, so 137 becomes 130.
                        surpriseCardRewardCoins -= surpriseCardRewardCoins % 10;
                        card = new BaseCardInfo(CardSuits.Surprise, CardRanks.King, surpriseCardRewardCoins, SurprizeCardTypes.Coins);
                    }
                    else
                    {
                        // Booster cards carry a value of 1 and a type picked from the enabled
                        // flags, so this branch needs at least one booster flag set.
                        card = new BaseCardInfo(CardSuits.Surprise, CardRanks.King, 1, rewardBoostersPool[rnd.Next(0, rewardBoostersPool.Count)]);
                    }

                    cards.Add(card);
                }
            }

            return cards;
        }

        /// <summary>
        /// Changes the tableau lists of deskInfo in place; surprise cards that find no valid slot
        /// are dropped.
        /// </summary>
        public void InsertSurprizeCardsIntoDesk(StartDeskInfo deskInfo, Assets.Scripts.WebApi.Models.Location location)
        {
            var rnd = new System.Random();

            var possibleTableaus = new List<int>();
            for (int i = 0; i < DeskTableauAmount; i++)
                possibleTableaus.Add(i);

            var surpriseCards = GenerateSurpriseCards(location);
            // Turns the 1-based config into 0-based indexes, with values below 1 becoming 0; [2,
            // 4] becomes positions 1 to 3.
            int minPosition = location.SurpriseCardLocationOnTableau[0] < 1 ? 0 : location.SurpriseCardLocationOnTableau[0] - 1;
            int maxPosition = location.SurpriseCardLocationOnTableau[1] < 1 ? 0 : location.SurpriseCardLocationOnTableau[1] - 1;

            // A tableau stays a candidate after receiving a card, so one tableau can get several;
            // it is removed only once it has no valid slot left.
            while (surpriseCards.Count > 0 && possibleTableaus.Count > 0)
            {
                var possibleTableausIndex = rnd.Next(0, possibleTableaus.Count);
                var randomTableauIndex = possibleTableaus[possibleTableausIndex];

                var tableauCards = deskInfo.CardsAtTableaus[randomTableauIndex];
                var cardsToBeReplacedBySurprise = tableauCards.Where(card => {
                    int position = tableauCards.IndexOf(card);
                    var isAfterMinRestrictuion = position >= minPosition;
                    // The upper limit is also capped at the tableau's own index, which is its last
                    // position in a fresh deal: tableau 2 allows positions 0 to 2.
                    var isBeforeMaxRestriction = position <= Mathf.Min(maxPosition, randomTableauIndex);
                    var isNotSurprise = card.Suit != CardSuits.Surprise ;

                    var passed = isAfterMinRestrictuion && isBeforeMaxRestriction && isNotSurprise;
                    return passed;
                })
                .ToList();
                // Filters the candidates again in place, dropping any card that has a surprise
                // card next to it.
                RemoveCardsThatAreBetweenTwoSurpriceCards(cardsToBeReplacedBySurprise, tableauCards);

                // A tableau with nothing left to replace is removed from the candidates, so the
                // loop ends when tableaus run out.
                if (cardsToBeReplacedBySurprise.Count == 0)
                {
                    possibleTableaus.RemoveAt(possibleTableausIndex);
                    continue;
                }

                var randomCardInTableauIndex = rnd.Next(0, cardsToBeReplacedBySurprise.Count);
                var randomCardToBeReplacedBySurprise = cardsToBeReplacedBySurprise[randomCardInTableauIndex];
                var randomCardToBeReplacedBySurpriseIndex = tableauCards.IndexOf(randomCardToBeReplacedBySurprise);

                var randomSurpriseCardIndex = rnd.Next(0, surpriseCards.Count);
                // Inserting at the chosen card's index pushes that card one step deeper. Because
                // the chosen card had no surprise neighbour, the new card lands between two
                // ordinary cards.
                tableauCards.Insert(randomCardToBeReplacedBySurpriseIndex, surpriseCards[randomSurpriseCardIndex]);
                surpriseCards.RemoveAt(randomSurpriseCardIndex);
            }
        }

        /// <summary>
        /// Rebuilds the candidate list in tableau order, keeping only cards whose neighbours are
        /// not surprise cards.
        /// </summary>
        private void RemoveCardsThatAreBetweenTwoSurpriceCards(List<BaseCardInfo> cardsToBeReplacedBySurprise, List<BaseCardInfo> tableauCards)
        {
            var filtered = new List<BaseCardInfo>();
            for (int i = 0; i < tableauCards.Count; i++)
            {
                // The first card has only a next neighbour, and the last card has only a previous
                // one. A one-card tableau passes all three checks and is kept.
                if (i == 0 && i + 1 < tableauCards.Count && tableauCards[i + 1].Suit == CardSuits.Surprise)
                    continue;

                if (i == tableauCards.Count - 1 && i - 1 >= 0 && tableauCards[i - 1].Suit == CardSuits.Surprise)
                    continue;

                if (i > 0 && i < tableauCards.Count - 1 &&
                    (tableauCards[i - 1].Suit == CardSuits.Surprise || tableauCards[i + 1].Suit == CardSuits.Surprise)
                )
                    continue;

                var card = tableauCards[i];
                int indexOfReplaceableCard = cardsToBeReplacedBySurprise.IndexOf(card);
                if (indexOfReplaceableCard != -1)
                    filtered.Add(tableauCards[i]);
            }

            // Clears and refills the caller's list instead of returning a new one, so the caller's
            // reference sees the filtered result.
            cardsToBeReplacedBySurprise.Clear();
            cardsToBeReplacedBySurprise.AddRange(filtered);
        }
    }

}
