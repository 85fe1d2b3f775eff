namespace RenbeVik.InfinityScrollView
{
    /// <summary>
    /// Horizontal location layout
    /// </summary>
    public enum HorizontalType
    {
        /// <summary>
        /// LeftToRight is zero and is therefore the default layout.
        /// </summary>
        LeftToRight,
        RigthToLeft

    }
}
