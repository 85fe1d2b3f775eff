namespace RenbeVik.InfinityScrollView
{
    /// <summary>
    /// Vertical location layout
    /// </summary>
    public enum VerticalType
    {
        /// <summary>
        /// TopToBottom is zero, so unset fields lay out from the top down.
        /// </summary>
        TopToBottom,
        BottomToTop

    }
}
