/*
 * Draws a cumulative probability line for one numeric column of the filtered poles. Settings live
 * in a SettableState: each ValueChanged raised by it, whether from the weighting toggle or the
 * settings dialog, triggers RecomputeData and broadcasts the weighting flag. RecomputeData clears
 * the chart, resolves the column, gathers one value and quantity per pole under the progress
 * helper, builds a histogram from the pairs that have a value and plots its cumulative form as a
 * single series.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Chart;
using DipsProject.ViewModels;
using DipsStereonet;
using Microsoft.Win32;
using LORRAVIA;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;
using HistogramPlotSettings = DipsComputeFlow.Chart.HistogramPlotSettings;
using LORRAVIA.CommonCode;
using ChartOptions = LORRAVIA.Charting.ChartOptions;
using DipsData.BearingData;
using DipsData.StatisticalAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject
{
    public class DipsCumulativeChartUCViewModel : DipsChartViewModel, IAppliesWeighting
    {
        private readonly SettableState<CumulativePlotSettings> settings;

        #region Constructor
        public DipsCumulativeChartUCViewModel(IProvideProcessedDipsData dataProvider, SettableState<CumulativePlotSettings> settings)
                  : base(dataProvider, eChartType.XY)
        {
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            // One options object is kept for the life of the view model and re-registered on each
            // recompute after clearSeriesOptions empties the list.
            seriesOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions())
            {
                Color = System.Drawing.Color.Blue,
                SeriesName = $"Series 1"
            };
            // There is at most one series, so the legend is hidden.
            chartOptions.ShowLegend = false;
        }

        /// <summary>
        /// Recomputes and then sends IsWeightedChangedMessage with the current flag and this
        /// instance, on every settings change, whether or not IsWeighted itself changed.
        /// </summary>
        private void OnSettingsChanged(CumulativePlotSettings x)
        {
            RecomputeData();
            WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(x.IsWeighted, this));
        }

        public override void Dispose()
        {
            this.settings.ValueChanged -= OnSettingsChanged;
            base.Dispose();
        }
        #endregion

        #region Fields

        private XYSeriesOptionsViewModel seriesOptionsVM { get; }

        public bool ApplyWeighting {
            get => this.settings.Value.IsWeighted;
            set
            {
                // Reads the current settings value, sets the flag on it, then submits it through
                // SetState under the name "Weighted" rather than only setting the field.
                var state = this.settings.Value;
                state.IsWeighted = value;
                this.settings.SetState(state).Rename("Weighted").Do();
            }
        }
        #endregion

        public override void ChangeChartData()
        {
            IDialogLauncher? dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
            // The dialog works on a view model built from the current settings; they are replaced
            // with its model only when the dialog result is true, so cancelling leaves them as
            // they were.
            CumulativePlotDialogVM dialogVM = new CumulativePlotDialogVM(settings.Value, dataProvider);
            dialogLauncher!.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                this.settings.SetState(dialogVM.CumulativePlotVM.GetModel()).Do();
            }
        }

        #region Computation
        public override void RecomputeData()
        {
            // Series and their options are cleared and the footer reset first, so an early return
            // still leaves an empty chart showing only the no-data note.
            chartViewModel.seriesDataSource.Clear();
            chartOptions.clearSeriesOptions();

            chartOptions.ChartFooterVisible = true;
            chartOptions.ChartFooter = string.Empty;
            if (!settings.Value.SelectedColumn.HasValue)
            {
                AddFooterNoteIfNoData();
                return;
            }

            IColumnVM column = dataProvider.GetColumnFromDescriptor(settings.Value.SelectedColumn.Value);
            // Conversion may yield null; the titles then fall back to empty text, CreateList
            // returns an empty list, and the chart ends with the no-data note.
            IColumnVM<double?>? numericColumn = NumericColumnVM.TryConvertToNumericColumnVM(column);

            chartOptions.ChartTitle = $"Cumulative Chart of {numericColumn?.Header}";
            string xAxisName = numericColumn?.Header ?? String.Empty;
            string yAxisName = "Cumulative Probability";
            if ((chartOptions is XYChartOptionsViewModel xyOptions))
            {
                xyOptions.XTitle = xAxisName;
                xyOptions.YTitle = yAxisName;
            }

            // A filter footer replaces the empty one; the no-data note, if any, is appended after
            // it.
            if (dataProvider is IRaiseFilterChanged filterRaiser && filterRaiser.AppliedFilter is not null)
            {
                chartOptions.ChartFooter = $"Current filter applied to data: {filterRaiser.AppliedFilter.Value().FilterString}";
            }

            ChartSeries series = new ChartSeries(SeriesType.Line, seriesOptionsVM) { CrosshairLabelPattern = GetCrosshairLabelPattern(xAxisName, yAxisName) };
            List<(Maybe<double>, double)> doubleInputList = new List<(Maybe<double>, double)>();
            // The lambda's out argument writes the captured local, so the list checked below is
            // the one CreateList built, which is empty when the provider or column is null.
            RunWithMarqueeProgress("Processing cumulative data...", () => ChartDoubleData.CreateList(ApplyWeighting, dataProvider, numericColumn, out doubleInputList));

            if (doubleInputList.Any())
            {
                HistogramPlotSettings doubleSettings = new HistogramPlotSettings(0, 1, settings.Value.NumBins);

                // Get the histogram
                HistogramPlot histo = ComputeStatisticalAnalysis.ComputeHistogramResults(doubleInputList.Where(x => x.Item1.HasValue).Select(x => (x.Item1.Value, x.Item2)).ToList(),
                                                                                         doubleSettings);
                // Each cumulative point is wrapped in ChartDoubleData so the series can bind to
                // its Argument and Value properties by name.
                var dataSource = new List<object>(histo.GetCumulativeXYData(histo.GetHistogramXYData(false)).Select(x => new ChartDoubleData(x.Item1, x.Item2)));

                series.SetData("Argument", "Value", dataSource);
                chartViewModel.seriesDataSource.Add(series);
                chartOptions.addSeriesOptions(seriesOptionsVM);
            }
            // Runs whether or not a series was added; it inspects the series' data, not the input
            // list.
            AddFooterNoteIfNoData();
        }
        #endregion

        #region Persistence

        public CumulativePlotSettings Settings => settings.Value;

        #endregion
    }
}
