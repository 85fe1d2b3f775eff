/*
 * Joker booster state, optionally tied to a tableau id. The one-argument constructor stores -1 as
 * the tableau id.
 */
namespace Model
{
	public struct JokerBoosterUsageInfo
	{
		public JokerBoosterUsageState state;
		public int tableauId;

		public JokerBoosterUsageInfo(JokerBoosterUsageState state)
		{
			this = new JokerBoosterUsageInfo();
			this.state = state;
			this.tableauId = -1;
		}

		public JokerBoosterUsageInfo(JokerBoosterUsageState state, int tableauId)
		{
			this.state = state;
			this.tableauId = tableauId;
		}
	}
}
