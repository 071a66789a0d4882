namespace AlneVel
{
    /// <summary>
    /// How the bars of one group are laid out.
    /// </summary>
    public enum BarType
    {
        /// <summary>
        /// One bar per series, side by side.
        /// </summary>
        Vertical,
        /// <summary>
        /// All bars at one position, tallest first, so the shorter ones show in front.
        /// </summary>
        VerticalStack
    }
}
