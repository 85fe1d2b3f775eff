namespace RenbeVik.InfinityScrollView
{
    /// <summary>
    /// Define directions
    /// </summary>
    public enum InfinityType
    {
        /// <summary>
        /// Vertical is zero, the value of an unset direction.
        /// </summary>
        Vertical,
        Horizontal

    }
}
