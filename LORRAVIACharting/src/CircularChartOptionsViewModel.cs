namespace LORRAVIA.Charting
{
    /// <summary>
    /// Options of a radar or polar chart.
    /// </summary>
    public class CircularChartOptionsViewModel : ChartOptionsViewModel
    {
        public CircularChartOptionsViewModel(CircularChartOptions model) : base(model)
        {
        }
    }
}
