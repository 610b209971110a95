/*
 * Keeps the chart properties pane bound to the options of whichever document view is active. It
 * listens for ActiveDocumentViewChangedMessage through the weak-reference messenger. When the
 * view's content is a DipsChartViewModel it stores that chart and its options; otherwise it clears
 * both.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.Charting;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public partial class ChartPropertiesPaneViewModel : ObservableObject

    {
        [ObservableProperty]
        IChartOptions chartOptions;
        public ChartPropertiesPaneViewModel()
        {
            // Weak registration means the messenger does not keep this pane alive by itself.
            WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this, (r, m) => OnActiveDocumentViewChangedMessage(m));
        }

        void OnActiveDocumentViewChangedMessage(ActiveDocumentViewChangedMessage m)
        {
            // A null view or non-chart content leaves both the active chart and ChartOptions null.
            var chart = m.Value?.ContentViewModel as DipsChartViewModel;

            if (chart != null)
            {
                activeChartViewModel = chart;
                ChartOptions = chart.chartOptions;
            }
            else
            {
                activeChartViewModel = null;
                ChartOptions = null;
            }
        }

        DipsChartViewModel activeChartViewModel { get; set; }
       

        
        /// <summary>
        /// ChangeChartData may replace the chart's options object, so ChartOptions is read again
        /// afterwards. With no active chart the call is skipped and ChartOptions becomes null.
        /// </summary>
        [RelayCommand]
        void changeChartData()
        {
            activeChartViewModel?.ChangeChartData();

            // Update chart options subscription to point to the new options instance
            ChartOptions = activeChartViewModel?.chartOptions;
        }
    }
}
