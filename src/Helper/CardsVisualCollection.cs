/*
 * Holds the sprites for one card collection as an asset: a sprite array per suit indexed by rank,
 * card backs, and sprites for surprise-card prizes. GetSpriteFor picks the suit's array and
 * indexes it with the rank's integer value. GetSpriteForPrize maps each prize type to its own
 * field.
 */
using System;
using Model;
using UnityEngine;

namespace Helper
{
    /// <summary>
    /// Adds a menu entry for creating this asset from the editor's Assets menu.
    /// </summary>
    [CreateAssetMenu(fileName = "DefaultCardCollection", menuName = "Collections/CardsCollectionList", order = 1)]
    public class CardsVisualCollection : ScriptableObject
    {
        /// <summary>
        /// Each suit array gets one slot per CardRanks value. GetSpriteFor indexes with
        /// (int)cardRank, so rank values must fall within 0..length-1, or the lookup throws.
        /// </summary>
        public Sprite[] diamonds = new Sprite[Enum.GetValues(typeof(CardRanks)).Length];
        public Sprite[] hearts = new Sprite[Enum.GetValues(typeof(CardRanks)).Length];
        public Sprite[] spades = new Sprite[Enum.GetValues(typeof(CardRanks)).Length];
        public Sprite[] clubs = new Sprite[Enum.GetValues(typeof(CardRanks)).Length];

        public Sprite collecionCardsShirt;
        public Sprite SurprizeCardsShirt;
        public Sprite SurprizeCardsFront;

        public int collectionId;
        public Sprite CoinsPrize;
        public Sprite BombPrize;
        public Sprite MagnetPrize;
        public Sprite HintPrize;
        public Sprite UndoPrize;

        /// <summary>
        /// Prize types without a case get null.
        /// </summary>
        public Sprite GetSpriteForPrize(SurprizeCardTypes prize)
        {
            switch (prize)
            {
                case SurprizeCardTypes.Coins:
                    return CoinsPrize;

                case SurprizeCardTypes.Bomb:
                    return BombPrize;

                case SurprizeCardTypes.Magnet:
                    return MagnetPrize;

                case SurprizeCardTypes.Hint:
                    return HintPrize;

                case SurprizeCardTypes.Undo:
                    return UndoPrize;

                default:
                    return null;
            }
        }

        /// <summary>
        /// A suit outside the four cases throws ArgumentOutOfRangeException.
        /// </summary>
        public Sprite GetSpriteFor(CardSuits cardSuit, CardRanks cardRank)
        {
            Sprite[] cardsArray;
            switch (cardSuit)
            {
                case CardSuits.Diamonds:
                    cardsArray = diamonds;
                    break;
                case CardSuits.Hearts:
                    cardsArray = hearts;
                    break;
                case CardSuits.Spades:
                    cardsArray = spades;
                    break;
                case CardSuits.Clubs:
                    cardsArray = clubs;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return cardsArray[(int) cardRank];
        }
    }
}
