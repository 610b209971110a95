/*
 * Builds an XY line chart of joint frequency against distance, with one series per traverse.
 * Everything is driven by a settable settings state. A change to it runs RecomputeData, which
 * rebuilds the chart, and then sends a message with the new weighting flag. RecomputeData reads
 * the filtered poles and the distance column from the data provider and converts the interval and
 * move increment into the chart's distance unit. It computes each traverse's results under a
 * progress marquee, then adds the series and footer statistics. ChangeChartData only edits the
 * settings through a dialog and leaves the redraw to the settings event.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Chart;
using DipsData.TraverseData;
using DipsProject.ViewModels;
using EngineeringUnits;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using Units = EngineeringUnits.Units;
using JointFrequencyAnalysisSettings = DipsAPI.JointFrequencyAnalysisSettings;
namespace DipsProject
{
	/// <summary>
	/// Also exposes the weighting flag through IAppliesWeighting, so outside code can toggle
	/// weighting on this chart.
	/// </summary>
	public class DipsJointFrequencyChartUCViewModel : DipsChartViewModel, IAppliesWeighting
    {
        /// <summary>
        /// Decimal places used when rounding the mean, min and max shown in the footer.
        /// </summary>
        public const int numDecimals = 2;

		readonly IProvideDipsUnits pdu;
        /// <summary>
        /// Pairs each traverse name with its borehole frequency from the last run that produced
        /// results. A run with no results leaves the previous list in place.
        /// </summary>
        public List<(string traverse, double freq)> CachedFrequencyResults { get; private set; } = new();
        private readonly ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses;
        private readonly SettableState<JointFrequencyAnalysisSettings> settings;
        private readonly DipsEngine engine;

        public DipsJointFrequencyChartUCViewModel(IProvideProcessedDipsData dataProvider, IProvideDipsUnits pdu, ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses, SettableState<JointFrequencyAnalysisSettings> settings, DipsEngine engine)
            : base(dataProvider, eChartType.XY)
        {
            this.settings = settings;
            // Detached again in Dispose; while attached, every settings change recomputes the
            // chart.
            this.settings.ValueChanged += OnSettingsChanged;

            chartOptions.ShowLegend = true;
            // Both axes start at zero, since distances and joint counts shown here are not
            // negative.
            if (this.chartOptions is XYChartOptionsViewModel xy)
            {
                xy.MinX = 0;
                xy.MinY = 0;
                xy.HighlightPoints = true;

                xy.XAxisVM.axisOptions.GridLinesVisible = true;
                xy.YAxisVM.axisOptions.GridLinesVisible = true;        
            }
            this.pdu = pdu;
            this.traverses = traverses;
            this.engine = engine;
        }

        private void OnSettingsChanged(DipsAPI.JointFrequencyAnalysisSettings x)
        {
            this.RecomputeData();
            // Sent after the recompute, so listeners hear the flag once the chart already reflects
            // it.
            WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(x.IsWeighted, this));
        }

        public override void Dispose()
        {
            this.settings.ValueChanged -= OnSettingsChanged;
            base.Dispose();
        }

        public bool ApplyWeighting 
        { 
            get => settings.Value.IsWeighted;
            set 
            {
                // The weighting flag is written through SetState under the name "Weighted" rather
                // than left as a bare field change, so the settings change event reaches this
                // chart.
                var model = this.settings.Value;
                model.IsWeighted = value;
				settings.SetState(model).Rename("Weighted").Do();
            }
        }
        
        public override void ChangeChartData()
        {
            // The dialog launcher is obtained by a messenger request instead of being injected.
            var response = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var frequencyVM = new ViewModels.JointFrequencyAnalysisDialogVM(this.settings.Value, traverses.GetAllTrackedStates.Select(x=>x.GetProtoReference()).ToList(), pdu);
            response.ShowDialog(frequencyVM, true, false);

            // Cancelling the dialog leaves the settings and the chart untouched.
            if (frequencyVM.DialogResult)
            {
                settings.SetState(frequencyVM.JointFrequencyAnalysisVM.GetModel()).Do();
            }
        }

        public override void RecomputeData()
        {
            // Each recompute starts from an empty chart, and the footer is rebuilt from an empty
            // string.
            chartViewModel.seriesDataSource.Clear();
            chartOptions.clearSeriesOptions();
            chartOptions.ChartFooterVisible = true;
            chartOptions.ChartFooter = string.Empty;

            var distanceColumnVM = dataProvider.GetColumnFromDescriptor<double?>(ColumnDataDescriptors.Distance);

            var distanceColumnUnits = distanceColumnVM?.UnitType;
            // Without a distance column or its unit, nothing can be placed on the X axis. Only the
            // no-data footer note is added, and the title is left unchanged.
            if (distanceColumnVM == null || distanceColumnUnits == null)
            {
                AddFooterNoteIfNoData();
                return;
            }

            chartOptions.ChartTitle = $"Joint Frequency Analysis for Traverse(s): {string.Join(", ",this.settings.Value.Traverses.Select(x=>x.Value().Name))}";                   
            var xTitle = distanceColumnVM.Header;
            var yTitle = $"Joints per {distanceColumnUnits.Format.DataFormat}";
            if (this.chartOptions is XYChartOptionsViewModel xy)
            {
                xy.XTitle = xTitle;
                xy.YTitle = yTitle;
            }

            // The active filter text goes first in the footer; the statistics are appended after
            // it.
            if (dataProvider is IRaiseFilterChanged message)
            {
                if (message.AppliedFilter != null)
                    this.chartOptions.ChartFooter = $"Current filter applied to data: {message.AppliedFilter.Value().FilterString}";
            }
                       
            // These accumulate across all traverses. min and max start at the opposite extremes,
            // so the first real value replaces each of them.
            double total = 0;
            int points = 0;
            double min = double.MaxValue;
            double max = double.MinValue;
            var computationResults = new List<(string, List<(double, double)>, double)>();
            // Inside the progress run, results are only collected into computationResults; the
            // chart itself is filled afterwards.
            this.RunWithMarqueeProgress("Computing joint frequency analysis...", () =>
            {
                // The weighting flag decides which quantity each pole contributes.
                CreateList(this.ApplyWeighting, dataProvider, distanceColumnVM, out var orderedDistanceList);

                if (orderedDistanceList.Any())
                {
                    var byTraverse = ComputeJointingAnalysis.GetTraverseOrderedDistances(orderedDistanceList);

                    var distanceChartDisplayOptions = DataDescriptors.DataFormats.LengthFormatFromFormatModel(distanceColumnUnits.Format);

                    // The interval and move increment are stored in whatever length unit the user
                    // picked. They are converted to the distance column's display unit so they
                    // compare directly with the distance values. For example, an interval of 1 in
                    // one length unit becomes its equivalent in the unit the chart shows.
                    var convertedInterval = new BaseUnit(settings.Value.Interval.DistanceInterval.Length, (Units.LengthUnit)DipsUnitsVM.UnitTypebaseFromUnitDefinition(new UnitDefinition(eUnitFormat.Numeric, eUnitType.Length, settings.Value.Interval.DistanceInterval.LengthUnit.DataFormat))).As(distanceChartDisplayOptions.EngineeringUnit);
                    var convertedMoveIncrement = new BaseUnit(settings.Value.Interval.DistanceMoveIncrement.Length, (Units.LengthUnit)DipsUnitsVM.UnitTypebaseFromUnitDefinition(new UnitDefinition(eUnitFormat.Numeric, eUnitType.Length, settings.Value.Interval.DistanceMoveIncrement.LengthUnit.DataFormat))).As(distanceChartDisplayOptions.EngineeringUnit);

                    foreach (var pRef in settings.Value.Traverses)
                    {
                        // A selected traverse with no entry in byTraverse, such as one whose poles
                        // were all filtered out, gets no series and no cached frequency.
                        if (byTraverse.TryGetValue(engine.ProtoRef2TraverseCV[pRef].Value.Traverse, out var data))
                        {
                            // This local shadows the settings field, so the field must be reached
                            // through this.settings inside the loop. The intervals are discrete only
                            // when the interval option is Discrete; otherwise they move.
                            var settings = new DipsComputeFlow.Chart.JointFrequencyAnalysisSettings(this.settings.Value.Interval.IntervalOption == eIntervalOption.Discrete, convertedInterval, convertedMoveIncrement, engine.ProtoRef2TraverseCV[pRef].Value.Traverse);
                            // Each result is a pair of distance along the traverse and frequency
                            // at that distance.
                            var results = DipsComputeFlow.Chart.ComputeJointingAnalysis.ComputeJointFrequencyAnalysisResults(data, settings).ToList();
                            var borehole = DipsData.JointingAnalysis.JointFrequencyAnalysis.ComputeJointFrequencyBorehole(data);
                            computationResults.Add((pRef.Value().Name, results, borehole));
                        }
                    }
                }
            });

            if (computationResults.Any())
            {
                var ixSeries = 0;

                // Replaced only here, so it mirrors the traverses that actually produced series.
                this.CachedFrequencyResults = new List<(string, double)>(computationResults.Count);

                foreach (var result in computationResults)
                {
                    // The series index picks the marker and colour, so the order of traverses in
                    // the settings fixes each one's look.
                    var seriesDisplayOptions = new XYSeriesOptionsViewModel(new XYSeriesOptions())
                    {
                        SeriesName = result.Item1,
                        ShowMarkers = true,
                        MarkerType = Charting.ChartSeriesHelper.GetSeriesMarker(ixSeries),
                        Color = Charting.ChartSeriesHelper.GetSeriesColor(ixSeries),
                    };

                    var newSeries = new ChartSeries(SeriesType.Line, seriesDisplayOptions)
                    {
                        CrosshairLabelPattern = GetCrosshairLabelPattern(xTitle, yTitle),
                    };
                    // The first value of each pair becomes the X argument and the second becomes
                    // the Y value.
                    var newData = new List<object>(result.Item2.Select(x => new ChartDoubleData(x.Item1, x.Item2)));
                    newSeries.SetData(nameof(ChartDoubleData.Argument), nameof(ChartDoubleData.Value), newData);
                    chartViewModel.seriesDataSource.Add(newSeries);

                    this.chartOptions.addSeriesOptions(seriesDisplayOptions);

                    // The mean is taken over all points of all series, not as a mean of the series
                    // means. For example, values 2 and 4 in one series and 6 in another give total
                    // 12 and points 3, so the mean is 4. If every series is empty, points stays 0,
                    // the mean is NaN, and min and max keep their starting extremes.
                    total += result.Item2.Sum(x => x.Item2);
                    points += result.Item2.Count;

                    if (result.Item2.Any()) 
                    { 
                        min = Math.Min(min, result.Item2.Min(x => x.Item2));
                        max = Math.Max(max, result.Item2.Max(x => x.Item2));
                    }

                    this.CachedFrequencyResults.Add((result.Item1, result.Item3));
                    ixSeries++;
                }

                if (!string.IsNullOrEmpty(this.chartOptions.ChartFooter))
                {
                    // A line break keeps the filter note and the statistics on separate lines.
                    this.chartOptions.ChartFooter += $"\n";
                }
                this.chartOptions.ChartFooter += $"mean={Math.Round(total / points, numDecimals)} min={Math.Round(min, numDecimals)} max={Math.Round(max, numDecimals)}";
                this.chartOptions.ChartFooterVisible = true;
            }
            // Runs on every path that gets past the distance column check, whether or not series
            // were added.
            AddFooterNoteIfNoData();
        }

        /// <summary>
        /// Produces one entry per filtered pole, in the order the provider returns them. Each entry
        /// holds the pole's distance, or None when the pole has none, its quantity and its
        /// traverse. If the provider gives no poles, the list comes back empty rather than null.
        /// </summary>
        private static void CreateList(bool applyWeighting, IProvideProcessedDipsData dataProvider, IColumnVM<double?> distanceColumnVM, out List<(Maybe<double> column, double value, ITraverseData byTraverse)> orderedDistanceList)
        {
            orderedDistanceList = new();
            var dd = dataProvider?.GetFilteredProcessedPoles()?.ToList();
            if (dd == null || distanceColumnVM == null)
                return;

            orderedDistanceList.Capacity = dd.Count;
            foreach (var p in dd)
            {
                var rawValue = distanceColumnVM.GetDataFromPole(p.PlanarInfo);
                // The quantity reflects weighting when applyWeighting is true; the pole is cast to
                // Planar to reach it.
                var qty = ((DipsData.BearingData.Planar)p.PlanarInfo).GetQuantity(applyWeighting);
                var trav = (ITraverseData)p.PlanarInfo.Traverse;
                orderedDistanceList.Add((rawValue.HasValue ? rawValue.Value : Maybe<double>.None, qty, trav));
            }
        }

        /// <summary>
        /// Read-only view of the current settings; changes go through ChangeChartData or
        /// ApplyWeighting.
        /// </summary>
        public JointFrequencyAnalysisSettings Settings 
        { 
            get => settings.Value;             
        }
    }
}
