/*
 * Magnet booster is either Inactive, the zero default, or Active.
 */
namespace Model
{
    public enum MagnetBoosterUsageState
    {
	    Inactive,
		Active
    }

}
