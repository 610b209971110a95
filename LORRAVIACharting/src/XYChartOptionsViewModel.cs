using System.ComponentModel;

namespace LORRAVIA.Charting
{
    /// <summary>
    /// Options of a chart with an X and a Y axis. Titles and ranges are kept in the axes' options,
    /// so XTitle, MinX and the like are the same values the axis view models hold.
    /// </summary>
    public class XYChartOptionsViewModel : ChartOptionsViewModel
    {
        private readonly XYChartOptions model;

        public XYChartOptionsViewModel(XYChartOptions model) : base(model)
        {
            this.model = model;
            XAxisVM = new AxisViewModel(model.XAxis);
            YAxisVM = new AxisViewModel(model.YAxis);
        }

        public AxisViewModel XAxisVM { get; }
        public AxisViewModel YAxisVM { get; }

        [DisplayName("Highlight Points")]
        public bool HighlightPoints
        {
            get => model.HighlightPoints;
            set => SetProperty(model.HighlightPoints, value, model, (m, v) => m.HighlightPoints = v);
        }

        [DisplayName("Side Margins")]
        public double SideMargins
        {
            get => model.SideMargins;
            set => SetProperty(model.SideMargins, value, model, (m, v) => m.SideMargins = v);
        }

        [DisplayName("X Axis Title")]
        public string XTitle
        {
            get => model.XAxis.Title;
            set => SetProperty(model.XAxis.Title, value, model.XAxis, (a, v) => a.Title = v);
        }

        [DisplayName("Y Axis Title")]
        public string YTitle
        {
            get => model.YAxis.Title;
            set => SetProperty(model.YAxis.Title, value, model.YAxis, (a, v) => a.Title = v);
        }

        [DisplayName("X Minimum")]
        public double? MinX
        {
            get => model.XAxis.Min;
            set => SetProperty(model.XAxis.Min, value, model.XAxis, (a, v) => a.Min = v);
        }

        [DisplayName("X Maximum")]
        public double? MaxX
        {
            get => model.XAxis.Max;
            set => SetProperty(model.XAxis.Max, value, model.XAxis, (a, v) => a.Max = v);
        }

        [DisplayName("Y Minimum")]
        public double? MinY
        {
            get => model.YAxis.Min;
            set => SetProperty(model.YAxis.Min, value, model.YAxis, (a, v) => a.Min = v);
        }

        [DisplayName("Y Maximum")]
        public double? MaxY
        {
            get => model.YAxis.Max;
            set => SetProperty(model.YAxis.Max, value, model.YAxis, (a, v) => a.Max = v);
        }
    }

    /// <summary>
    /// One axis of an XY chart, over the axis options it edits.
    /// </summary>
    public class AxisViewModel
    {
        public AxisViewModel(AxisOptions axisOptions)
        {
            this.axisOptions = axisOptions;
        }

        public AxisOptions axisOptions { get; }
    }
}
