/*
 * A view model for a scatter chart that plots two numeric columns of the filtered processed poles
 * against each other, and can also draw a regression line. Its state lives in a shared
 * SettableState of ScatterPlotSettings. Property setters and the data dialog write into that
 * state, and its ValueChanged event runs OnSettingsChanged, which rebuilds the chart through
 * RecomputeData and then broadcasts the new flags. RecomputeData collects (x, y, quantity) tuples
 * with CreateWeightedXYDataList, then runs the scatter statistics. From those results it fills the
 * point series, the axis ranges and a footer with the active filter and the regression figures.
 */
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Chart;
using DipsData.BearingData;
using DipsData.StatisticalAnalysis;
using DipsProject.ViewModels;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;

namespace DipsProject
{
    public class DipsScatterChartUCViewModel : DipsChartViewModel, IAppliesWeighting
    {
        /// <summary>
        /// Sets how many decimal places the correlation, alpha and beta have in the footer, so a
        /// correlation of 0.8765 shows as 0.88.
        /// </summary>
        public const int numDecimals = 2;

        /// <summary>
        /// Shared settings state: the constructor subscribes to it, Dispose unsubscribes, and every
        /// setter writes back through SetState so changes reach OnSettingsChanged.
        /// </summary>
        readonly SettableState<ScatterPlotSettings> settings;

        /// <summary>
        /// Always assigns dataList, even when it returns early. A missing provider, X column or Y
        /// column yields an empty list. A pole whose X or Y value has no value is skipped. Each
        /// quantity comes from GetQuantity with the weighted flag.
        /// </summary>
        public static void CreateWeightedXYDataList(bool weighted, IProvideProcessedDipsData dataProvider, IColumnVM<double?> columnX, 
            IColumnVM<double?> columnY, out List<(Maybe<double> xVal, Maybe<double> yVal, double qty)> dataList)
        {
            dataList = new List<(Maybe<double> xVal, Maybe<double> yVal, double qty)>();

            // The null-conditional turns a null provider into a null list, which the check below
            // treats as no data.
            var processedPoles = dataProvider?.GetFilteredProcessedPoles().ToList();

            if (processedPoles == null || columnX == null || columnY == null)
                return;

            // The pole count is an upper bound, because poles lacking either value are dropped in
            // the loop.
            dataList.Capacity = processedPoles.Count;

            foreach (var processedPole in processedPoles)
            {
                var planar = processedPole.PlanarInfo;
                double quantity = ((Planar)planar).GetQuantity(weighted);

                var xData = columnX.GetDataFromPole(planar);
                var yData = columnY.GetDataFromPole(planar);

                if (xData.HasValue && yData.HasValue)
                {
                    dataList.Add((xData.Value, yData.Value, quantity));
                }
            }
        }

        /// <summary>
        /// Sets up the point series options (blue, "Series 1") and the regression line options
        /// (green), hides the legend, and turns on point highlighting when the options are XY
        /// options.
        /// </summary>
        public DipsScatterChartUCViewModel(IProvideProcessedDipsData dataProvider, SettableState<ScatterPlotSettings> settings) : base(dataProvider, eChartType.XY)
        {
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            seriesOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions())
            {
                Color = System.Drawing.Color.Blue,
                SeriesName = $"Series 1"
            };
            chartOptions.ShowLegend = false;
            if (chartOptions is XYChartOptionsViewModel xyChartOptions)
            {
                xyChartOptions.HighlightPoints = true;
            }

            regressionOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions())
            {
                SeriesName = $"Regression Line",
                Color = System.Drawing.Color.Green
            };
        }

        /// <summary>
        /// Rebuilds the chart first, then sends the weighted and regression-line flags with this
        /// view model as the sender.
        /// </summary>
        private void OnSettingsChanged(ScatterPlotSettings x)
        {
            RecomputeData();
            WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(x.IsWeighted, this));
            WeakReferenceMessenger.Default.Send(new ShowRegressionLineChangedMessage(x.ShowRegressionLine, this));
        }

        /// <summary>
        /// Detaches from the settings event, so the shared state no longer calls back into a
        /// disposed view model.
        /// </summary>
        public override void Dispose()
        {
            settings.ValueChanged -= OnSettingsChanged;
            base.Dispose();
        }

        XYSeriesOptionsViewModel seriesOptionsVM { get; }
        XYSeriesOptionsViewModel regressionOptionsVM { get; }

        public bool ApplyWeighting
        {
            get
            {
                return settings.Value.IsWeighted;
            }
            set
            {
                // Takes the current settings, changes only the weighting flag and commits them as
                // a step named "Weighted". The commit raises ValueChanged, which recomputes the
                // chart.
                var newSettings = settings.Value;
                newSettings.IsWeighted = value;

                settings.SetState(newSettings).Rename("Weighted").Do();
            }
        }

        public bool ShowRegressionLine
        {
            get
            {
                return settings.Value.ShowRegressionLine;
            }
            set
            {
                // Works like ApplyWeighting, but commits the regression-line flag as a step named
                // "Show Regression Line".
                var newSettings = settings.Value;
                newSettings.ShowRegressionLine = value;

                settings.SetState(newSettings).Rename("Show Regression Line").Do();
            }
        }

        public override void ChangeChartData()
        {
            // Gets the dialog launcher by sending a request message and reading its response, so
            // this class holds no reference to a launcher.
            var launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var vm = new ScatterPlotDialogVM(settings.Value, dataProvider);
            launcher.ShowDialog(vm, true, false);

            // Settings change only when the dialog result is true. Committing them raises
            // ValueChanged, which recomputes the chart.
            if (vm.DialogResult)
            {
                settings.SetState(vm.GetModel()).Do();
            }
        }

        public override void RecomputeData()
        {
            // Clears earlier series, options and footer text so each recompute starts from an
            // empty chart.
            chartViewModel.seriesDataSource.Clear();
            chartOptions.clearSeriesOptions();
            chartOptions.ChartFooterVisible = true;
            chartOptions.ChartFooter = string.Empty;
            // If either axis column is unselected, only the no-data note is added and nothing is
            // plotted.
            if (!settings.Value.SelectedColumnX.HasValue || !settings.Value.SelectedColumnY.HasValue)
            {
                AddFooterNoteIfNoData();
                return;
            }

            // The conversion can yield null, which the null-conditionals below allow for. A null
            // column leaves the titles blank, and CreateWeightedXYDataList then returns an empty
            // list.
            var columnVMX = NumericColumnVM.TryConvertToNumericColumnVM(dataProvider.GetColumnFromDescriptor(settings.Value.SelectedColumnX.Value));
            var columnVMY = NumericColumnVM.TryConvertToNumericColumnVM(dataProvider.GetColumnFromDescriptor(settings.Value.SelectedColumnY.Value));

            chartOptions.ChartTitle = $"Scatter Chart of {columnVMX?.HeaderNoUnit} vs. {columnVMY?.HeaderNoUnit}";

            string columnXText = columnVMX?.Header ?? string.Empty;
            string columnYText = columnVMY?.Header ?? string.Empty;

            var series = new ChartSeries(SeriesType.Point, seriesOptionsVM)
            {
                CrosshairLabelPattern = GetCrosshairLabelPattern(columnXText, columnYText)
            };

            // Puts the active filter text at the start of the footer, before any regression
            // figures.
            if (dataProvider is IRaiseFilterChanged filterChanged && filterChanged.AppliedFilter != null)
            {
                chartOptions.ChartFooter = $"Current filter applied to data: {filterChanged.AppliedFilter.Value().FilterString}";
            }

            List<(Maybe<double> xVal, Maybe<double> yVal, double qty)> doublesInputList = [];

            // The out variable is assigned inside the lambda, which runs while the marquee
            // progress is shown.
            RunWithMarqueeProgress("Processing scatter data...", () =>
            {
                CreateWeightedXYDataList(ApplyWeighting, dataProvider, columnVMX, columnVMY, out doublesInputList);
            });

            if (doublesInputList.Any())
            {


                // Filter the doublesInputList for non-null arguments and values, then extract the tuples into a new list
                List<(double, double, double)>? doubleInputResults = doublesInputList
                    .Where(x => x.xVal.HasValue && x.yVal.HasValue)
                    .Select(x => (x.xVal.Value, x.yVal.Value, x.qty))
                    .ToList();

                // If we have valid double inputs, compute scatter plot statistics
                if (doubleInputResults?.Count > 0)
                {
                    // Run the statistical analysis via ComputeScatterResults
                    ScatterPlot results = DipsComputeFlow.Chart.ComputeStatisticalAnalysis.ComputeScatterResults(doubleInputResults);

                    // Use the precomputed scatter data from the results
                    IList<(double x, double y)> scatterData = results.GetScatterXYData();
                    // Each point is wrapped as ChartDoubleData and bound through its "Argument"
                    // and "Value" members.
                    var scatterPoints = new List<Object>(scatterData.Select(x => new ChartDoubleData(x.x, x.y)));
                    series.SetData("Argument", "Value", scatterPoints);

                    // The axis limits are the data extremes. For example, points (1,2) and (3,5)
                    // give X from 1 to 3 and Y from 2 to 5.
                    double minX = scatterData.Min(x => x.x);
                    double maxX = scatterData.Max(x => x.x);
                    double minY = scatterData.Min(x => x.y);
                    double maxY = scatterData.Max(x => x.y);

                    chartViewModel.seriesDataSource.Add(series);
                    chartOptions.addSeriesOptions(seriesOptionsVM);

                    if (chartOptions is XYChartOptionsViewModel xyChartOptions)
                    {
                        xyChartOptions.XTitle = columnXText;
                        xyChartOptions.YTitle = columnYText;
                        xyChartOptions.MinX = minX;
                        xyChartOptions.MaxX = maxX;
                        xyChartOptions.MinY = minY;
                        xyChartOptions.MaxY = maxY;
                    }

                    // Passed as false to GetLinearRegression. The alpha, beta and correlation
                    // defaults are replaced only when the regression runs.
                    const bool applyManualYIntercept = false;
                    (double alpha, double beta) verticalResults = (0, 0);
                    double correlation = 0;

                    // New regression-based approach
                    if (ShowRegressionLine && scatterPoints.Count > 1)
                    {
                        var lineseries = new ChartSeries(SeriesType.Line, regressionOptionsVM)
                        {
                            CrosshairLabelPattern = GetCrosshairLabelPattern(columnXText, columnYText)
                        };


                        results.GetLinearRegression(applyManualYIntercept, out verticalResults, out correlation);

                        // The line is drawn only between its two end points at minX and maxX,
                        // using y = beta·x + alpha. For example, alpha 1, beta 2, minX 0 and maxX
                        // 3 give (0,1) and (3,7).
                        var regressionLine = new List<object>
                                {
                                    new ChartDoubleData(minX, verticalResults.beta * minX + verticalResults.alpha),
                                    new ChartDoubleData(maxX, verticalResults.beta * maxX + verticalResults.alpha)
                                };

                        lineseries.SetData("Argument", "Value", regressionLine);
                        chartViewModel.seriesDataSource.Add(lineseries);
                        chartOptions.addSeriesOptions(regressionOptionsVM);

                        // Puts the regression figures on a new line when filter text is already in
                        // the footer.
                        if (!String.IsNullOrEmpty(chartOptions.ChartFooter))
                        {
                            chartOptions.ChartFooter += "\n";
                        }
                        chartOptions.ChartFooter += $"Correlation Coefficient: {Math.Round(correlation, numDecimals)} alpha = {Math.Round(verticalResults.alpha, numDecimals)} beta = {Math.Round(verticalResults.beta, numDecimals)}";
                        chartOptions.ChartFooterVisible = true;
                    }
                }

            }
            // Runs on every path that reaches this point, whether or not any series were added.
            AddFooterNoteIfNoData();
        }

        /// <summary>
        /// Read-only view of the current settings value.
        /// </summary>
        public ScatterPlotSettings Settings
        {
            get { return settings.Value; }
        }
    }
}
