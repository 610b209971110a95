/*
 * Builds a histogram chart of one numeric column from the processed dip data and can overlay a
 * best-fit distribution curve on it. All display choices live in a shared settable state object.
 * Each ValueChanged event on that object reruns RecomputeData and then broadcasts the weighted,
 * relative-frequency and input-distribution flags through the weak-reference messenger. Property
 * setters and the dialog methods take the current settings, modify them and push them back through
 * SetState, so redrawing is driven by the change event rather than by the setters themselves.
 * RecomputeData clears the old series, loads the column values, bins them, sets the axes and
 * footer, and calls CreateInputDistributionSeries for the overlay.
 */
using DipsAPI;
using DipsComputeFlow.Chart;
using DipsComputeFlow.Data;
using DipsData.StatisticalAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Linq;
using System;
using LORRAVIA.CommonCode;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;
using DipsProject.ViewModels;
using CSharpFunctionalExtensions;
using HistogramPlotSettings = DipsAPI.HistogramPlotSettings;

namespace DipsProject;

public class DipsHistogramChartUCViewModel : DipsChartViewModel, IAppliesWeighting, IInputDistribution
{
    /// <summary>
    /// The two series option view models are created once here and reused by every recompute, so
    /// colour and name changes made through them persist across redraws.
    /// </summary>
    public DipsHistogramChartUCViewModel(IProvideProcessedDipsData dataProvider, SettableState<HistogramPlotSettings> settings) : base(dataProvider, DipsChartViewModel.eChartType.XY)
    {
        this.settings = settings;
        // Dispose removes this handler, and it is the only place that does. Without it, the state
        // object would keep this view model reachable and keep triggering recomputes.
        this.settings.ValueChanged += OnSettingsChanged;

        seriesOptionsVM = new BarSeriesOptionsViewModel(new XYSeriesOptions())
        {
            Color = System.Drawing.Color.Blue,
            SeriesName = $"Series 1"
        };

        chartOptions.ShowLegend = false;

        inputDistOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions())
        {
            Color = System.Drawing.Color.Green,
            SeriesName = "Input Distribution"
        };
    }

    private void OnSettingsChanged(HistogramPlotSettings x)
    {
        // The chart is rebuilt before the messages go out, so listeners react after the new series
        // are in place.
        RecomputeData();

        WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(x.IsWeighted, this));
        WeakReferenceMessenger.Default.Send(new ShowRelativeFrequencyChangedMessage(x.ShowRelativeFrequency, this));
        WeakReferenceMessenger.Default.Send(new ShowInputDistributionChangedMessage(x.ShowBestFitDistribution, this));
    }

    public override void Dispose()
    {
        this.settings.ValueChanged -= OnSettingsChanged;
        base.Dispose();
    }

    public bool ApplyWeighting
    {
        get => settings.Value.IsWeighted;
        // Setting the value does not redraw directly. The new value reaches RecomputeData only
        // through the settings' ValueChanged event, and Rename gives the change its display label.
        set
        {
            var temp = settings.Value;
            temp.IsWeighted = value;
            settings.SetState(temp).Rename("Weighted").Do();
        }
    }

    private readonly SettableState<HistogramPlotSettings> settings;
    /// <summary>
    /// Decimal places used when rounding every statistic written into the footer.
    /// </summary>
    public const int numDecimals = 2;

    private BarSeriesOptionsViewModel seriesOptionsVM { get; }
    private XYSeriesOptionsViewModel inputDistOptionsVM { get; }

    /// <summary>
    /// Obtains a dialog launcher by sending a request message and reading its response. The dialog
    /// edits a view model seeded with the current settings.
    /// </summary>
    public override void ChangeChartData()
    {
        var launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        var vm = new ViewModels.HistogramPlotDialogVM(settings.Value, dataProvider);
        launcher.ShowDialog(vm, true, false);
        // A cancelled dialog leaves the settings untouched. On accept, the dialog's model replaces
        // the whole settings value.
        if (vm.DialogResult)
        {
            settings.SetState(vm.HistogramPlotVM.GetModel()).Do();
        }
    }

    /// <summary>
    /// Fits candidate distributions to the input pairs and picks the best one by the
    /// Kolmogorov-Smirnov D statistic. It then evaluates that distribution's density at each
    /// histogram bar's x value. When no candidate is fitted or no best fit is returned, the method
    /// returns an empty list and leaves the out parameter null.
    /// </summary>
    public static List<object> CreateInputDistributionSeries((double, double)[] inputList, HistogramPlot result, bool showRelativeFrequency, CustomHistogramOptions? customOptions, List<object> chartData, out IStatisticalDistribution? statisticalDistribution)
    {
        List<IStatisticalDistribution?> distributions = new List<IStatisticalDistribution?>();

        // The filter is honoured only when custom options exist, filtering is switched on and a
        // filter object is present. Otherwise all seven distributions are tried. If filtering is
        // on but every flag is off, nothing is fitted and the result is empty.
        if (customOptions is not null && customOptions.ApplyDistributionFilter && customOptions.DistributionFilter is not null)
        {
            if (customOptions.DistributionFilter.NormalDistribution)
            {
                distributions.Add(NormalDistribution.Fit(inputList));
            }
            if (customOptions.DistributionFilter.BetaDistribution)
            {
                distributions.Add(BetaDistribution.Fit(inputList));
            }
            if (customOptions.DistributionFilter.GammaDistribution)
            {
                distributions.Add(GammaDistribution.Fit(inputList));
            }
            if (customOptions.DistributionFilter.TriangularDistribution)
            {
                distributions.Add(TriangularDistribution.Fit(inputList));
            }
            if (customOptions.DistributionFilter.ExponentialDistribution)
            {
                distributions.Add(ExponentialDistribution.Fit(inputList));
            }
            if (customOptions.DistributionFilter.LognormalDistribution)
            {
                distributions.Add(LognormalDistribution.Fit(inputList));
            }
            if (customOptions.DistributionFilter.UniformDistribution)
            {
                distributions.Add(UniformDistribution.Fit(inputList));
            }
        }
        else
        {
            distributions.Add(NormalDistribution.Fit(inputList));
            distributions.Add(BetaDistribution.Fit(inputList));
            distributions.Add(TriangularDistribution.Fit(inputList));
            distributions.Add(GammaDistribution.Fit(inputList));
            distributions.Add(ExponentialDistribution.Fit(inputList));
            distributions.Add(LognormalDistribution.Fit(inputList));
            distributions.Add(UniformDistribution.Fit(inputList));
        }

        // Fits can be null, so they are dropped before comparison. For example, if only Normal and
        // Gamma are enabled and the Gamma fit yields null, Normal is chosen by default.
        var returnedDistributions = distributions.Where(x => x is not null).ToList();

        statisticalDistribution = null;
        if (returnedDistributions.Any())
        {
            double d;
            // The D value itself is not used further.
            statisticalDistribution = result.GetBestFitDistributionFromKolmogorovSmirnovD(returnedDistributions, out d);
            if (statisticalDistribution is not null)
            {
                var returnedData = new List<object>(chartData.Count);
                // The density function takes the same relative-frequency flag as the bars, so the
                // curve is expressed in the same vertical units as the histogram.
                var fFunc = result.GetProbabilityDensityFunctionYFromX(statisticalDistribution, showRelativeFrequency);
                foreach (var item in chartData)
                {
                    var data = item as ChartDoubleData;
                    if (data is not null)
                    {
                        // The curve is sampled only at bar positions, giving one point per bar.
                        // Items that are not ChartDoubleData are skipped.
                        returnedData.Add(new ChartDoubleData(data.Argument, fFunc(data.Argument)));
                    }
                }
                return returnedData;
            }
        }

        return new List<object>();
    }

    /// <summary>
    /// Clearing the series and options first keeps repeated calls from stacking duplicate series on
    /// the chart.
    /// </summary>
    public override void RecomputeData()
    {
        chartViewModel.seriesDataSource.Clear();
        chartOptions.clearSeriesOptions();

        chartOptions.ChartFooterVisible = true;
        chartOptions.ChartFooter = string.Empty;
        // With no column selected, only the no-data footer note is shown.
        if (!settings.Value.SelectedColumn.HasValue)
        {
            AddFooterNoteIfNoData();
            return;
        }

        // The conversion can yield null. In that case the title ends after "of" and the x-axis
        // name is empty.
        var columnVM = NumericColumnVM.TryConvertToNumericColumnVM(dataProvider.GetColumnFromDescriptor(settings.Value.SelectedColumn.Value));
        chartOptions.ChartTitle = $"Histogram Chart of {columnVM?.Header}";
        var stringArgAxisName = columnVM?.Header ?? string.Empty;
        var stringValAxisName = ShowRelativeFrequency ? "Relative Frequency" : "Frequency";
        if (dataProvider is IRaiseFilterChanged dataProviderT && dataProviderT.AppliedFilter is not null)
        {
            chartOptions.ChartFooter = $"Current filter applied to data: {dataProviderT.AppliedFilter.Value().FilterString}";
        }
        var series = new ChartSeries(SeriesType.SideBySideBar, seriesOptionsVM)
        {
            CrosshairLabelPattern = GetCrosshairLabelPattern(stringArgAxisName, stringValAxisName)
        };

        // Each entry pairs an optional value with a second number. Entries with no value are
        // removed further down before binning.
        List<(Maybe<double> passed, double y)> doubleInputList = new();

        RunWithMarqueeProgress("Processing histogram data...",
            () =>
            {
                // The data load runs under a marquee progress indicator, and the list is filled
                // through the out parameter.
                ChartDoubleData.CreateList(ApplyWeighting, dataProvider, columnVM, out doubleInputList); // only need the maybe-version (don't need to create list twice)
            });

        if (doubleInputList.Any())
        {
            // This local variable shadows the field, which is why the field is reached through
            // this.settings. Without a custom range, the bounds default to double.MinValue and
            // double.MaxValue and the range flag to false.
            var settings = new DipsComputeFlow.Chart.HistogramPlotSettings(this.settings.Value.CustomOptions?.CustomRange?.Min ?? double.MinValue, this.settings.Value.CustomOptions?.CustomRange?.Max ?? double.MaxValue, this.settings.Value.NumBins, this.settings.Value.CustomOptions?.CustomRange?.ApplyCustomRange ?? false);
            var inputList = doubleInputList.Where(x => x.passed.HasValue).Select(x => (x.passed.Value, x.y)).ToList();
            if (inputList?.Count > 0)
            {
                var result = ComputeStatisticalAnalysis.ComputeHistogramResults(inputList, settings);
                List<object> chartData = new List<object>(result.GetHistogramXYData(ShowRelativeFrequency).Select(x => new ChartDoubleData(x.X, x.Y)));
                // histogram
                series.SetData(nameof(ChartDoubleData.Argument), nameof(ChartDoubleData.Value), chartData);
                // Bar width spreads the histogram span evenly over the bins. For example, min 10,
                // max 50 and 8 bins give a width of 5.
                seriesOptionsVM.barWidth = (result.Histogram.Max - result.Histogram.Min) / result.Histogram.GetBinCount();

                // Axis titles and x limits are set only when the options are XY chart options.
                if (this.chartOptions is XYChartOptionsViewModel xyOptions)
                {
                    xyOptions.XTitle = stringArgAxisName;
                    xyOptions.YTitle = stringValAxisName;
                    xyOptions.MinX = result.Histogram.Min;
                    xyOptions.MaxX = result.Histogram.Max;
                }

                chartViewModel.seriesDataSource.Add(series);

                chartOptions.addSeriesOptions(this.seriesOptionsVM);


                // A line break is added only when filter text is already in the footer, so the
                // stats line never starts with a blank line.
                if (!string.IsNullOrEmpty(chartOptions.ChartFooter))
                {
                    chartOptions.ChartFooter += "\n";
                }
                // Statistics are computed over the pairs that passed, not over the binned data.
                chartOptions.ChartFooter += string.Format("INPUT DATA: mean={0} std. dev.={1} min={2} max={3}",
                    Math.Round(StatisticsUtility.Mean(inputList.ToArray()), numDecimals), Math.Round(StatisticsUtility.StandardDeviation(inputList.ToArray()), numDecimals),
                    Math.Round(StatisticsUtility.Min(inputList.ToArray()), numDecimals), Math.Round(StatisticsUtility.Max(inputList.ToArray()), numDecimals));
                chartOptions.ChartFooterVisible = true;

                // bell curve (if there's data to generate a bell curve)
                if (ShowInputDistribution && chartData.Count > 1 && inputList.Any())
                {
                    // The overlay is attempted only with at least two bars, and it uses the same
                    // crosshair pattern as the bars.
                    var series2 = new ChartSeries(SeriesType.Line, inputDistOptionsVM)
                    {
                        CrosshairLabelPattern = GetCrosshairLabelPattern(stringArgAxisName, stringValAxisName)
                    };
                    var dat2 = CreateInputDistributionSeries(inputList.ToArray(), result, this.settings.Value.ShowRelativeFrequency, this.settings.Value.CustomOptions, chartData, out var statDist);
                    series2.SetData(nameof(ChartDoubleData.Argument), nameof(ChartDoubleData.Value), dat2);
                    chartViewModel.seriesDataSource.Add(series2);
                    chartOptions.addSeriesOptions(this.inputDistOptionsVM);
                    // When no fit is found, an empty line series is still added, but no FIT line
                    // is written.
                    if (statDist is not null)
                    {
                        if (!string.IsNullOrEmpty(chartOptions.ChartFooter))
                        {
                            chartOptions.ChartFooter += "\n";
                        }
                        chartOptions.ChartFooter += string.Format("FIT: Distribution={0} Mean={1} Std. Dev.={2} Min.={3} Max.={4}",
                            statDist.Name, Math.Round(statDist.Mean, numDecimals), Math.Round(statDist.StandardDeviation, numDecimals), Math.Round(statDist.Minimum, numDecimals), Math.Round(statDist.Maximum, numDecimals));
                    }
                    chartOptions.ChartFooterVisible = true;
                }
            }
        }

        // Reached on every path that got past the column check, including when no values passed.
        AddFooterNoteIfNoData();
    }

    public bool ShowRelativeFrequency
    {
        get => settings.Value.ShowRelativeFrequency;
        set
        {
            var temp = settings.Value;
            temp.ShowRelativeFrequency = value;
            settings.SetState(temp).Rename("Show Relative Frequency").Do();
        }
    }
    public bool ShowInputDistribution
    {
        get => settings.Value.ShowBestFitDistribution;
        set
        {
            var temp = settings.Value;
            temp.ShowBestFitDistribution = value;
            settings.SetState(temp).Rename("Show Best Fit Distribution").Do();
        }
    }

    /// <summary>
    /// Does nothing when there is no distribution filter to edit. Otherwise it computes the
    /// selected column's range over unfiltered poles to seed the dialog.
    /// </summary>
    public void ShowFilterDistributionsDialog()
    {
        if (settings.Value.CustomOptions?.DistributionFilter is null)
        {
            return;
        }

        var launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        double minVal = 0;
        double maxVal = 0;
        if (settings.Value.SelectedColumn.HasValue)
        {
            var column = dataProvider.GetColumnFromDescriptor(settings.Value.SelectedColumn.Value);
            var unfilteredProcessedPoles = dataProvider.GetUnfilteredProcessedPoles()?.Select(x => x.PlanarInfo);
            if (unfilteredProcessedPoles is not null)
            {
                // Starts as a single zero, so a column that is neither double nor nullable double
                // yields a minimum and maximum of 0.
                var data = new double[1];
                if (column is IColumnVM<double> dCol)
                {
                    data = [.. unfilteredProcessedPoles.Select(x => dCol.GetDataFromPole(x))];
                }
                else if (column is IColumnVM<double?> dNCol)
                {
                    // Missing values count as 0. For example, values 2, 5 and null give a minimum
                    // of 0 and a maximum of 5.
                    data = [.. unfilteredProcessedPoles.Select(x => dNCol.GetDataFromPole(x) ?? 0)];
                }
                minVal = data.Any() ? data.Min() : 0;
                maxVal = data.Any() ? data.Max() : 0;
            }
        }
        var vm = new ViewModels.FilterDistributionsDialogVM(
            settings.Value.CustomOptions, minVal, maxVal);
        launcher.ShowDialog(vm, true, false);
        // Only the custom options are replaced on accept, and the rest of the settings stay as
        // they are.
        if (vm.DialogResult)
        {
            var temp = settings.Value;
            temp.CustomOptions = vm.GetModel();
            settings.SetState(temp).Rename("Filter Distributions").Do();
        }
    }

    /// <summary>
    /// Read-only view of the current settings value.
    /// </summary>
    public HistogramPlotSettings Settings => settings.Value;
}
