using System.Collections.ObjectModel;
using System.IO;

namespace LORRAVIA.Charting
{
    /// <summary>
    /// A chart: its options and its series. The view showing the chart hands back, through the two
    /// delegates, how to draw it to an image and how to zoom to all of its data.
    /// </summary>
    public class ChartViewModel
    {
        public ChartViewModel(IChartOptions chartOptions)
        {
            this.chartOptions = chartOptions;
        }

        public IChartOptions chartOptions { get; }

        public ObservableCollection<IChartSeries> seriesDataSource { get; } = new();

        /// <summary>
        /// Set by the view: draws the chart and returns the image, or null when it cannot.
        /// </summary>
        public Func<MemoryStream?>? ChartToImageMemoryStream { get; set; }

        /// <summary>
        /// Set by the view: fits the axes to all of the data.
        /// </summary>
        public Action? ZoomAll { get; set; }
    }
}
