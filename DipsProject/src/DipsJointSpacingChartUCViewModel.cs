/*
 * Draws a joint spacing histogram for one chosen set along the chosen traverses and keeps it
 * current. A settings change, new unweighted set statistics or a new minimum bias angle each call
 * RecomputeData. RecomputeData clears the chart, reads distances from the filtered poles and
 * computes apparent or true spacings per traverse. It then caches per-traverse statistics, bins
 * every spacing into one bar series and can add a best-fit line. ChangeChartData and
 * ShowInputDistribution both write to the same settings state, whose ValueChanged handler
 * recomputes and broadcasts the best-fit flag.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsData.BearingData;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData.FeatureAnalysis;
using DipsData.TraverseData;
using DipsComputeFlow.Data;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Drawing;
using DipsProject.ViewModels;
using System.Collections.Generic;
using System.Linq;
using DipsData;

namespace DipsProject
{
    public class DipsJointSpacingChartUCViewModel : DipsChartViewModel, IInputDistribution
    {
        /// <summary>
        /// Holds one entry per traverse that produced at least one spacing: min, quantity-weighted
        /// mean, max, quantity-weighted total and the rounded quantity. It is replaced only after
        /// RecomputeData passes its early returns, so an early return leaves the previous entries
        /// in place.
        /// </summary>
        public List<(string name, double min, double average, double max, double total, int number)> CachedStatisticsResults { get; private set; } = new();
        /// <summary>
        /// Its change callback redraws the chart, and RecomputeData reads the mean plane of the
        /// chosen set from its value.
        /// </summary>
        private readonly DynamicValueTracker<IEnumerable<SetStatisticsResults>> setStatisticsResultsDVT;
        /// <summary>
        /// Tracked value passed unchanged to the true spacing computation; a change redraws the
        /// chart.
        /// </summary>
        private readonly DynamicValueTracker<double> minBiasAngleDVT;
        /// <summary>
        /// Digits kept when rounding the footer's input and fit statistics.
        /// </summary>
        public const int numDecimals = 2;

        private readonly SettableState<JointSpacingAnalysisSettings> settings;
        private readonly ITrackableList<ITrackableSetItem<SetEntityInfo>> sets;
        private readonly ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses;
        private readonly DipsEngine engine;

        public DipsJointSpacingChartUCViewModel(IProvideProcessedDipsData dataProvider, ITrackableList<ITrackableSetItem<SetEntityInfo>> sets, ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses, DynamicValue<ComputeSets> setsDV, DynamicValue<double> minBiasAngle, SettableState<JointSpacingAnalysisSettings> settings, DipsEngine engine) : base(dataProvider, eChartType.XY)
        {
            chartOptions.ShowLegend = true;
            // Grid lines can be set only when the options are the XY kind; other option types keep
            // their defaults.
            if (chartOptions is XYChartOptionsViewModel xyOptions)
            {
                xyOptions.XAxisVM.axisOptions.GridLinesVisible = true;
                xyOptions.YAxisVM.axisOptions.GridLinesVisible = true;
            }

            this.sets = sets;
            this.traverses = traverses;
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            minBiasAngleDVT = new(minBiasAngle, x => { RecomputeData(); });

            // Only the unweighted set statistics are bound, so true spacing always uses the
            // unweighted mean set plane.
            setStatisticsResultsDVT = new(setsDV.Bind(x => x.UnweightedSetStatisticsOutputs), x => { RecomputeData(); });
            this.engine = engine;

            // Built once and added again on each recompute, so the best-fit line keeps the same
            // colour and name across redraws.
            inputDistOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions()) {Color = Color.Green, SeriesName = "Input Distribution"};
        }

        private XYSeriesOptionsViewModel inputDistOptionsVM { get; }

        /// <summary>
        /// Recomputes first and then sends the message with this view model as sender, so listeners
        /// learn the new best-fit visibility after the chart reflects it.
        /// </summary>
        private void OnSettingsChanged(JointSpacingAnalysisSettings settings)
        {
            RecomputeData();
            WeakReferenceMessenger.Default.Send(new ShowInputDistributionChangedMessage(settings.ShowBestFitDistribution, this));
        }

        /// <summary>
        /// Gets a dialog launcher by messenger request and seeds the dialog with the current
        /// settings and proto references of every tracked set and traverse. Only an accepted dialog
        /// replaces the settings; a cancelled one changes nothing.
        /// </summary>
        public override void ChangeChartData()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var vm = new JointSpacingAnalysisDialogVM(settings.Value,
                sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(),
                traverses.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
            dialogLauncher.ShowDialog(vm);

            if (vm.DialogResult)
            {
                settings.SetState(vm.JointSpacingAnalysisVM.GetModel()).Do();
            }
        }

        public override void RecomputeData()
        {
            // Series and their options are cleared together so the two lists stay paired.
            chartViewModel.seriesDataSource.Clear();
            chartOptions.clearSeriesOptions();
            chartOptions.ChartFooterVisible = true;
            chartOptions.ChartFooter = string.Empty;

            // The two trackers call this from the constructor before the engine is assigned; the
            // chart is computed once everything it reads is in place.
            if (engine is null)
                return;

            var distanceColumnVM = dataProvider.GetColumnFromDescriptor<double?>(ColumnDataDescriptors.Distance);
            var setRef = settings.Value.Set;
            // Without a distance column or a chosen set there are no spacings to bin.
            if (distanceColumnVM?.UnitType is null || setRef is null || !engine.ProtoRef2SetCV.TryGetValue(setRef, out var setDV))
            {
                AddFooterNoteIfNoData();
                return;
            }

            // The set is resolved through the engine's proto-reference map checked just above, so
            // it always exists here.
            Set set = setDV.Value;
            var isTrueSpacing = settings.Value.SpacingOption == eSpacingOption.TrueSpacing;
            var spacingName = isTrueSpacing ? "True Spacing" : "Apparent Spacing";
            // The title lists the traverses in the order the settings hold them.
            chartOptions.ChartTitle = $"Joint Spacing Analysis ({spacingName}) for Traverse(s): {string.Join(", ", settings.Value.Traverses.Select(x => x.Value().Name))}";
            var xTitle = $"{spacingName} ({distanceColumnVM.UnitType.Format.DataFormat})";
            var yTitle = "Frequency";
            if (chartOptions is XYChartOptionsViewModel xyOptions)
            {
                xyOptions.XTitle = xTitle;
                xyOptions.YTitle = yTitle;
            }

            // The filter line is written first, and the input statistics are later appended
            // beneath it.
            if (dataProvider is IRaiseFilterChanged { AppliedFilter: not null } filterRaiser)
            {
                chartOptions.ChartFooter = $"Current filter applied to data: {filterRaiser.AppliedFilter.Value().FilterString}";
            }

            // True spacing is measured normal to the set, so it needs the set's mean plane; the
            // unweighted statistics tracked above hold it.
            var meanSetPlane = setStatisticsResultsDVT.ValueToTrack.Where(x => x.Set == set).Select(x => x.MeanSetPlane).FirstOrDefault();
            // If no statistics entry matches the set, meanSetPlane has no value, and true spacing
            // then skips every traverse.
            var minBiasAngle = minBiasAngleDVT.ValueToTrack;

            // One entry per traverse that gave a result, holding (spacing, quantity) pairs. The
            // lines after RunWithMarqueeProgress read it, so they rely on the action having run by
            // then.
            var computationResults = new List<(string traverseName, List<(double spacing, double quantity)> spacings)>();
            RunWithMarqueeProgress("Computing joint spacing analysis...", () =>
            {
                // One entry per filtered processed pole; with no poles the action ends and the
                // chart stays empty apart from the footer note.
                CreateList(dataProvider, distanceColumnVM, out var orderedDistanceList);
                if (!orderedDistanceList.Any())
                    return;

                // Only the joints of the chosen set count, each traverse's sorted by distance.
                var byTraverse = DipsComputeFlow.Chart.ComputeJointingAnalysis.GetTraverseOrderedDistances(orderedDistanceList, set);
                foreach (var trav in settings.Value.Traverses)
                {
                    var traverse = engine.ProtoRef2TraverseCV[trav].Value.Traverse;
                    // A chosen traverse with no joints of the set is skipped and adds no
                    // statistics entry.
                    if (!byTraverse.TryGetValue(traverse, out var distances))
                        continue;

                    var spacingSettings = new DipsComputeFlow.Chart.JointSpacingAnalysisSettings(set, traverse);
                    IEnumerable<(double, double)> spacings;
                    if (!isTrueSpacing)
                    {
                        spacings = DipsComputeFlow.Chart.ComputeJointingAnalysis.ComputeApparentJointSpacingAnalysisResults(distances, spacingSettings);
                    }
                    else if (meanSetPlane.HasValue && traverse.Traverse is IBoreholeTraverse)
                    {
                        // Reached only for a borehole traverse when the set has a mean plane; the
                        // distances, mean plane and minimum bias angle together give the true
                        // spacings.
                        spacings = DipsComputeFlow.Chart.ComputeJointingAnalysis.ComputeTrueJointSpacingAnalysisResults(distances, spacingSettings, meanSetPlane.Value, minBiasAngle);
                    }
                    else
                    {
                        // True spacing follows the hole's axis, so a traverse that is not a
                        // borehole, or a set without a mean plane, gives none.
                        continue;
                    }
                    // A traverse is kept even when its spacing list is empty; the statistics loop
                    // below filters such entries out.
                    computationResults.Add((trav.Value().Name, spacings.ToList()));
                }
            });

            CachedStatisticsResults = new(computationResults.Count);
            foreach (var (traverseName, spacings) in computationResults.Where(x => x.spacings.Any()))
            {
                // Quantities weight every figure. For example, spacings (0.5, quantity 2) and
                // (1.5, quantity 1) give number 3 and total 2.5, so the mean is about 0.83, min
                // 0.5, max 1.5 and the count 3. The count is rounded because quantities are
                // doubles.
                var number = spacings.Sum(x => x.quantity);
                var total = spacings.Sum(x => x.spacing * x.quantity);
                CachedStatisticsResults.Add((traverseName, spacings.Min(x => x.spacing), total / number, spacings.Max(x => x.spacing), total, (int)Math.Round(number)));
            }

            // The spacings of all chosen traverses are binned together into one histogram.
            var inputList = computationResults.SelectMany(x => x.spacings).Select(x => (x.spacing, x.quantity)).ToList();
            if (inputList.Any())
            {
                var customRange = settings.Value.CustomOptions?.CustomRange;
                // Without custom options the extreme double bounds are passed with the
                // custom-range flag off.
                var histogramSettings = new DipsComputeFlow.Chart.HistogramPlotSettings(customRange?.Min ?? double.MinValue, customRange?.Max ?? double.MaxValue, settings.Value.NumIntervals, customRange?.ApplyCustomRange ?? false);
                var result = DipsComputeFlow.Chart.ComputeStatisticalAnalysis.ComputeHistogramResults(inputList, histogramSettings);
                // Each bin's point is wrapped as an object so it fits the series' untyped data
                // list.
                var chartData = new List<object>(result.GetHistogramXYData(false).Select(x => new ChartDoubleData(x.X, x.Y)));

                // Colour index 0 is used because this is the only bar series. As an example of the
                // bar width below, a range of 0 to 10 in 5 bins gives width 2.
                var seriesOptionsVM = new BarSeriesOptionsViewModel(new XYSeriesOptions())
                {
                    Color = Charting.ChartSeriesHelper.GetSeriesColor(0),
                    SeriesName = spacingName,
                    // One bin wide, so adjacent bars touch.
                    barWidth = (result.Histogram.Max - result.Histogram.Min) / result.Histogram.GetBinCount()
                };
                var series = new ChartSeries(SeriesType.SideBySideBar, seriesOptionsVM)
                {
                    CrosshairLabelPattern = GetCrosshairLabelPattern(xTitle, yTitle)
                };
                series.SetData(nameof(ChartDoubleData.Argument), nameof(ChartDoubleData.Value), chartData);
                chartViewModel.seriesDataSource.Add(series);
                chartOptions.addSeriesOptions(seriesOptionsVM);

                // The x axis is pinned to the histogram's range, so the bars fill the plot.
                if (chartOptions is XYChartOptionsViewModel xy)
                {
                    xy.MinX = result.Histogram.Min;
                    xy.MaxX = result.Histogram.Max;
                }

                var inputArray = inputList.ToArray();
                // A newline is added only when a filter line is already there, so the input line
                // never starts with a blank line.
                if (!string.IsNullOrEmpty(chartOptions.ChartFooter))
                {
                    chartOptions.ChartFooter += "\n";
                }
                chartOptions.ChartFooter += string.Format("INPUT DATA: mean={0} std. dev.={1} min={2} max={3}",
                    Math.Round(DipsData.StatisticalAnalysis.StatisticsUtility.Mean(inputArray), numDecimals), Math.Round(DipsData.StatisticalAnalysis.StatisticsUtility.StandardDeviation(inputArray), numDecimals),
                    Math.Round(DipsData.StatisticalAnalysis.StatisticsUtility.Min(inputArray), numDecimals), Math.Round(DipsData.StatisticalAnalysis.StatisticsUtility.Max(inputArray), numDecimals));

                // The best fit is drawn over the bars at the bins' centres, as on the histogram
                // chart.
                if (ShowInputDistribution && chartData.Count > 1)
                {
                    // This block runs only when at least two histogram points exist to fit
                    // against.
                    var distributionSeries = new ChartSeries(SeriesType.Line, inputDistOptionsVM)
                    {
                        CrosshairLabelPattern = GetCrosshairLabelPattern(xTitle, yTitle)
                    };
                    // The same helper as the histogram chart builds the curve from the raw inputs,
                    // the bins and the custom options. When it returns no distribution, no FIT
                    // line is written.
                    var distributionData = DipsHistogramChartUCViewModel.CreateInputDistributionSeries(inputArray, result, false, settings.Value.CustomOptions, chartData, out var statDist);
                    distributionSeries.SetData(nameof(ChartDoubleData.Argument), nameof(ChartDoubleData.Value), distributionData);
                    chartViewModel.seriesDataSource.Add(distributionSeries);
                    chartOptions.addSeriesOptions(inputDistOptionsVM);
                    if (statDist is not null)
                    {
                        chartOptions.ChartFooter += string.Format("\nFIT: Distribution={0} Mean={1} Std. Dev.={2} Min.={3} Max.={4}",
                            statDist.Name, Math.Round(statDist.Mean, numDecimals), Math.Round(statDist.StandardDeviation, numDecimals), Math.Round(statDist.Minimum, numDecimals), Math.Round(statDist.Maximum, numDecimals));
                    }
                }
            }

            // Called on every path past the engine check, whether or not a series was added.
            AddFooterNoteIfNoData();
        }

        /// <summary>
        /// Turns each filtered processed pole into its distance along the trace, quantity, traverse
        /// and set association. The distance and set are wrapped as Maybe values, so poles without
        /// a distance or set are kept. A null provider or pole list gives an empty list.
        /// </summary>
        static private void CreateList(IProvideProcessedDipsData dataProvider,
                                       IColumnVM<double?> distanceColumnVM,
                                       out List<(Maybe<double> distanceAlongTrace, double quantity, ITraverseData traverse, Maybe<Set> setWithID)> orderedDistanceList)
        {
            orderedDistanceList = new();
            var poles = dataProvider?.GetFilteredProcessedPoles()?.ToList();
            if (poles == null)
                return;
            orderedDistanceList.Capacity = poles.Count;
            foreach (var pole in poles)
            {
                var distanceAlongTrace = distanceColumnVM.GetDataFromPole(pole.PlanarInfo);
                var quantity = pole.PlanarInfo.Quantity;
                var setWithID = pole.SetAssociation.AsMaybe();
                var traverse = (ITraverseData)pole.PlanarInfo.Traverse;
                orderedDistanceList.Add((distanceAlongTrace.AsMaybe(), quantity, traverse, setWithID));
            }
        }

        /// <summary>
        /// Exposes the live settings value rather than a copy made here.
        /// </summary>
        public DipsAPI.JointSpacingAnalysisSettings Settings => settings.Value;

        /// <summary>
        /// The getter and setter both go through the settings state, so toggling the property is a
        /// named state change that triggers the settings handler and a recompute.
        /// </summary>
        public bool ShowInputDistribution
        {
            get => settings.Value.ShowBestFitDistribution;
            set
            {
                var newSettings = settings.Value;
                newSettings.ShowBestFitDistribution = value;
                settings.SetState(newSettings).Rename("Show Best Fit Distribution").Do();
            }
        }

        public void ShowFilterDistributionsDialog()
        {
        }
    }
}
