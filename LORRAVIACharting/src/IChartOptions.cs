using System.ComponentModel;

namespace LORRAVIA.Charting
{
    /// <summary>
    /// The options of one chart as the chart properties pane edits them: title, footer, legend and
    /// the options of each series shown.
    /// </summary>
    public interface IChartOptions : INotifyPropertyChanged
    {
        bool ShowLegend { get; set; }
        string ChartTitle { get; set; }
        string ChartFooter { get; set; }
        bool ChartFooterVisible { get; set; }

        /// <summary>
        /// Drops the options of every series; called with the series themselves being cleared.
        /// </summary>
        void clearSeriesOptions();

        /// <summary>
        /// Adds the options of the series added at the same position.
        /// </summary>
        void addSeriesOptions(XYSeriesOptionsViewModel seriesOptions);
    }
}
