/*
 * Joker booster stages from None through Prepare and TableauSelected to Finished, or LockedAsUsed.
 */
namespace Model
{
    public enum JokerBoosterUsageState
    {
        None,
        Prepare,
        TableauSelected,
        Finished,
        LockedAsUsed
    }
}
