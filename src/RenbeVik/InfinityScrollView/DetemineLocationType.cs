namespace RenbeVik.InfinityScrollView
{
    /// <summary>
    /// Method of determining the location of the item
    /// </summary>
    public enum DetemineLocationType
    {
        /// <summary>
        /// BaseOnObjectCreate is zero, so it is the default choice.
        /// </summary>
        BaseOnObjectCreate,
        OverrideLocation

    }
}
