namespace Model
{
	// For server purpose
	public enum SurprizeCardTypes
	{
		Coins,
		Bomb,
		Magnet,
		Hint,
		Undo,
		/// <summary>
		/// None comes last, not first, so zero maps to Coins.
		/// </summary>
		None
	}
}
