/*
 * Read-only wrapper around a single magnet booster usage state.
 */
namespace Model
{
	public struct MagnetBoosterUsageInfo
	{
		public readonly MagnetBoosterUsageState state;

		public MagnetBoosterUsageInfo(MagnetBoosterUsageState state)
		{
			this.state = state;
		}
	}
}
