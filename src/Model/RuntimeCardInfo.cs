/*
 * Extends a card with in-game identity: an id, an owner and effect flags. It adds colour and
 * surprise checks, a copy method, and rich-text output for debug display.
 */
namespace Model
{
	public class RuntimeCardInfo : BaseCardInfo
	{											
		/// <summary>
		/// Sentinel id for "no card".
		/// </summary>
		public const int InvalidCardId = -1;
		public readonly int Id;
		public bool OpenCardVfxPlayed;
		/// <summary>
		/// Records the open state given at construction; unlike IsOpened, nothing here changes it
		/// later.
		/// </summary>
		public bool isOpenedFromStart = false;

		public RuntimeCardInfo (int id, CardSuits suit, CardRanks rank, int bonusAmmount, SurprizeCardTypes bonusType, bool isOpened = false) : base (suit, rank, bonusAmmount, bonusType, isOpened)
		{
			Id = id;
			isOpenedFromStart = isOpened;
		}

		public bool IsRed
		{
			get { return Suit == CardSuits.Hearts || Suit == CardSuits.Diamonds; }
		}

		public int OwnerId {
			get;
			set;
		}

        /// <summary>
        /// The constructor call leaves isOpened at false and so sets isOpenedFromStart to false, so
        /// the initializer re-applies the real flags and the owner.
        /// </summary>
        public RuntimeCardInfo Clone()
        {
            return new RuntimeCardInfo(Id, Suit, Rank, BonusAmmount, BonusType)
            {
                IsOpened = IsOpened,
                OpenCardVfxPlayed = OpenCardVfxPlayed,
                isOpenedFromStart = isOpenedFromStart,
                OwnerId = OwnerId,
            };
        }

        public bool IsSurprize
		{
			get { return Suit == CardSuits.Surprise; }
		}

		public override string ToString ()
		{
			return string.Format ("id {0}, {1}, {2}, {3}", this.Id, Suit, BonusType, IsOpened ? "front" : "back");
		}

		/// <summary>
		/// Builds Unity rich text: "o"/"c" for open or closed, then the suit symbol and rank in red
		/// or black at size 25. E.g. an open Queen of Hearts gives "
		/// &lt;size=25&gt;o&lt;color=red&gt;♥&lt;/color&gt;&lt;color=red&gt;Q&lt;/color&gt;&lt;/size&gt;
		/// ". A surprise card has no symbol and is shown in black.
		/// </summary>
		public string ToStringColorFull ()
		{

			string opened = string.Format ("{0}", IsOpened ? "o" : "c");

			string suiteTypeString = string.Empty;

			switch (Suit)
			{
				case CardSuits.Hearts:
					suiteTypeString = "♥";
					break;
				case CardSuits.Diamonds:
					suiteTypeString = "♦";
					break;
				case CardSuits.Spades:
					suiteTypeString = "♠";
					break;
				case CardSuits.Clubs:
					suiteTypeString = "♣";
					break;
			}

			string rankString = "";

			switch (Rank)
			{
				case CardRanks.Ace:
					rankString = "A";
					break;
				case CardRanks.Two:
					rankString = "2";
					break;
				case CardRanks.Three:
					rankString = "3";
					break;
				case CardRanks.Four:
					rankString = "4";
					break;
				case CardRanks.Five:
					rankString = "5";
					break;
				case CardRanks.Six:
					rankString = "6";
					break;
				case CardRanks.Seven:
					rankString = "7";
					break;
				case CardRanks.Eight:
					rankString = "8";
					break;
				case CardRanks.Nine:
					rankString = "9";
					break;
				case CardRanks.Ten:
					rankString = "10";
					break;
				case CardRanks.Jack:
					rankString = "J";
					break;
				case CardRanks.Queen:
					rankString = "Q";
					break;
				case CardRanks.King:
					rankString = "K";
					break;
			}

			if (this.Suit == CardSuits.Diamonds || this.Suit == CardSuits.Hearts) {
				return " <size=25>" + opened + "<color=red>" + suiteTypeString + "</color><color=red>" + rankString + "</color></size> ";
			} else {
				return " <size=25>" + opened + "<color=black>" + suiteTypeString + "</color><color=black>" + rankString + "</color></size> ";
			}
		}
	}
}
