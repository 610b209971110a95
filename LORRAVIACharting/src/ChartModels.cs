using System.Drawing;

namespace LORRAVIA.Charting
{
    /// <summary>
    /// The stored settings of a chart; the option view models read and write through it.
    /// </summary>
    public class ChartOptions
    {
        public bool ShowLegend { get; set; } = true;
        public string ChartTitle { get; set; } = string.Empty;
        public string ChartFooter { get; set; } = string.Empty;
        public bool ChartFooterVisible { get; set; }
    }

    /// <summary>
    /// Settings of a chart drawn on an X and a Y axis.
    /// </summary>
    public class XYChartOptions : ChartOptions
    {
        public bool HighlightPoints { get; set; }
        /// <summary>
        /// Gap left at both ends of the argument axis, in percent of one category's width.
        /// </summary>
        public double SideMargins { get; set; }
        public AxisOptions XAxis { get; set; } = new AxisOptions();
        public AxisOptions YAxis { get; set; } = new AxisOptions();
    }

    /// <summary>
    /// Settings of a radar or polar chart.
    /// </summary>
    public class CircularChartOptions : ChartOptions
    {
    }

    /// <summary>
    /// One axis: its title, its range (null for a range fitted to the data) and its grid lines.
    /// </summary>
    public class AxisOptions
    {
        public string Title { get; set; } = string.Empty;
        public double? Min { get; set; }
        public double? Max { get; set; }
        public bool GridLinesVisible { get; set; }
    }

    /// <summary>
    /// How one series is drawn.
    /// </summary>
    public class XYSeriesOptions
    {
        public string SeriesName { get; set; } = string.Empty;
        public Color Color { get; set; } = Color.Blue;
        public bool ShowMarkers { get; set; }
        public MarkerType MarkerType { get; set; } = MarkerType.Simple;
    }
}
