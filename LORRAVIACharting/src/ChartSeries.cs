namespace LORRAVIA.Charting
{
    /// <summary>
    /// A series as the chart holds it: the items it plots.
    /// </summary>
    public interface IChartSeries
    {
        IEnumerable<object>? dataSource { get; }
    }

    /// <summary>
    /// One series of a chart: how it is drawn, the items it plots and the names of the item members
    /// that give each point's argument and value.
    /// </summary>
    public class ChartSeries : IChartSeries
    {
        public ChartSeries(SeriesType seriesType, XYSeriesOptionsViewModel seriesOptions)
        {
            SeriesType = seriesType;
            SeriesOptions = seriesOptions;
        }

        public SeriesType SeriesType { get; }
        public XYSeriesOptionsViewModel SeriesOptions { get; }

        /// <summary>
        /// Text shown beside the crosshair; {A} stands for the argument, {V} for the value.
        /// </summary>
        public string CrosshairLabelPattern { get; set; } = string.Empty;

        public string ArgumentDataMember { get; private set; } = string.Empty;
        public string ValueDataMember { get; private set; } = string.Empty;
        public IEnumerable<object>? dataSource { get; private set; }

        /// <summary>
        /// Replaces the plotted items; each item's argument and value are read from the members
        /// named.
        /// </summary>
        public void SetData(string argumentDataMember, string valueDataMember, List<object> data)
        {
            ArgumentDataMember = argumentDataMember;
            ValueDataMember = valueDataMember;
            dataSource = data;
        }
    }
}
