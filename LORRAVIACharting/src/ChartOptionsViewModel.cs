/*
 * Wraps a ChartOptions object so that edits from a bound view go straight into it: each property
 * reads the model and writes through SetProperty, which raises change notifications under the
 * property's name. The options of each series are gathered in a list that the clear and add calls
 * keep in step with the chart's series.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LORRAVIA.Charting
{
    /// <summary>
    /// Options of a chart without axes (pie); the values live in the model, and every change is
    /// announced so the chart and the properties pane follow it.
    /// </summary>
    public class ChartOptionsViewModel : ObservableObject, IChartOptions
    {
        private readonly ChartOptions model;
        private readonly ObservableCollection<XYSeriesOptionsViewModel> seriesOptions = new();

        public ChartOptionsViewModel(ChartOptions model)
        {
            this.model = model;
        }

        [DisplayName("Show Legend")]
        public bool ShowLegend
        {
            get => model.ShowLegend;
            // SetProperty compares the old and new values first. An equal value leaves the model
            // alone and raises no event; otherwise the lambda stores the value in the model and
            // PropertyChanged names ShowLegend.
            set => SetProperty(model.ShowLegend, value, model, (m, v) => m.ShowLegend = v);
        }

        [DisplayName("Title")]
        public string ChartTitle
        {
            get => model.ChartTitle;
            set => SetProperty(model.ChartTitle, value, model, (m, v) => m.ChartTitle = v);
        }

        [DisplayName("Footer")]
        public string ChartFooter
        {
            get => model.ChartFooter;
            set => SetProperty(model.ChartFooter, value, model, (m, v) => m.ChartFooter = v);
        }

        [DisplayName("Show Footer")]
        public bool ChartFooterVisible
        {
            get => model.ChartFooterVisible;
            set => SetProperty(model.ChartFooterVisible, value, model, (m, v) => m.ChartFooterVisible = v);
        }

        /// <summary>
        /// Clearing raises the collection's own change event but no property change on this object.
        /// </summary>
        public void clearSeriesOptions() => seriesOptions.Clear();

        public void addSeriesOptions(XYSeriesOptionsViewModel seriesOptions) => this.seriesOptions.Add(seriesOptions);
    }
}
