namespace AlneVel
{
    /// <summary>
    /// Dash pattern of a line. Each value indexes MultiBarChartControl._strokes, so the order
    /// matters.
    /// </summary>
    public enum LinePattern
    {
        Solid,
        Dash,
        Dot,
        DashDot
    }
}
