namespace LORRAVIA.Charting
{
    /// <summary>
    /// How a series' points are drawn.
    /// </summary>
    public enum SeriesType
    {
        Point,
        Line,
        ScatterLine,
        SideBySideBar,
        Pie
    }
}
