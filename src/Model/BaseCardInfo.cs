/*
 * Holds a card's suit and rank, whether it is face up, and an optional bonus type and amount.
 */
using System;

namespace Model
{
    public class BaseCardInfo
    {
        public readonly CardSuits Suit;
        public readonly CardRanks Rank;
        private bool _isOpened;
        public SurprizeCardTypes BonusType;
        public int BonusAmmount;

        public BaseCardInfo(CardSuits suit, CardRanks rank, int bonusAmmount = 0, SurprizeCardTypes bonusType = SurprizeCardTypes.None, bool isOpened = false)
        {
            Suit = suit;
            Rank = rank;
            _isOpened = isOpened;
            BonusType = bonusType;
            BonusAmmount = bonusAmmount;
        }

        public bool IsOpened
        {
            get { return _isOpened; }
            set { _isOpened = value; }
        }

        /// <summary>
        /// The bonus type is appended straight after the rank, with no separator, and only when it
        /// is not None; the amount is never printed.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Suit: {0}, Rank: {1}", Suit, Rank) +
            (BonusType == Model.SurprizeCardTypes.None ? String.Empty : String.Format("BonusType: {0}", BonusType));
        }

        

        /// <summary>
        /// Resets the bonus to the constructor defaults, None and 0.
        /// </summary>
        public void RemoveBonus()
        {
            BonusType = SurprizeCardTypes.None;
            BonusAmmount = 0;
        }
    }
    
}
