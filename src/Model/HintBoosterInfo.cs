/*
 * Immutable pair of card ids that names a hinted move from one card to another.
 */
namespace Model
{
	public struct HintBoosterInfo
	{
		public readonly int cardFrom;
		public readonly int cardTo;

		public HintBoosterInfo(int cardFrom, int cardTo)
		{
			this.cardFrom = cardFrom;
			this.cardTo = cardTo;
		}
	}
}
