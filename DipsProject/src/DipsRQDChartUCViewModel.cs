/*
 * Draws rock quality designation (RQD) percentages against distance as one line series per
 * selected traverse. Changing the shared settings state triggers a full recompute. Accepting the
 * dialog opened by ChangeChartData writes new settings, so it recomputes through the same path.
 * RecomputeData pairs each filtered pole's distance with its traverse and groups the distances by
 * traverse. It converts the interval, move increment and intact-core cutoff into the distance
 * column's unit, then computes each traverse's windowed RQD and whole-traverse RQD. Finally it
 * builds the series and footer statistics and replaces CachedRQDResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAPI;
using CSharpFunctionalExtensions;
using DataFormats = DipsProject.DataDescriptors.DataFormats;
using RQDAnalysisSettings = DipsAPI.RQDAnalysisSettings;
using DipsData.JointingAnalysis;
using DipsData.TraverseData;
using DipsAPI;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;
using CommunityToolkit.Mvvm.Messaging;
using DipsComputeFlow.Chart;
using DipsProject.DataDescriptors;
using DipsProject.ViewModels;
using DipsProject.Charting;
using EngineeringUnits;
using EngineeringUnits.Units;
using FluentValidation;
using LORRAVIA.CommonCode;

namespace DipsProject;

public class DipsRQDChartUCViewModel : DipsChartViewModel
{
    public const int numDecimals = 2;


    private readonly IProvideDipsUnits pdu;
    private readonly ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses;
    private readonly SettableState<RQDAnalysisSettings> settings;
    private readonly DipsEngine engine;
    /// <summary>
    /// Rebuilt on every recompute, with one entry per traverse that had distances, holding that
    /// traverse's whole-length RQD as a percentage.
    /// </summary>
    public List<(string traverseName, double rqdResult)> CachedRQDResults { get; private set; } = [];

    public DipsRQDChartUCViewModel(
        IProvideProcessedDipsData dataProvider,
        IProvideDipsUnits pdu,
        ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses,
        SettableState<RQDAnalysisSettings> settings,
        DipsEngine engine) : base(dataProvider, eChartType.XY)
    {
        this.settings = settings;
        // Any SetState on this shared state, including the one in ChangeChartData, runs
        // RecomputeData; Dispose removes this handler.
        this.settings.ValueChanged += OnSettingsChanged;
        
        chartOptions.ShowLegend = true;
        // The Y range is fixed at 0 to 100 because every plotted RQD value is scaled from a
        // fraction to a percentage.
        if (chartOptions is XYChartOptionsViewModel xy)
        {
            xy.MinX = 0d;
            xy.MinY = 0d;
            xy.MaxY = 100d;

            xy.HighlightPoints = true;

            xy.XAxisVM.axisOptions.GridLinesVisible = true;
            xy.YAxisVM.axisOptions.GridLinesVisible = true;
        }

        this.pdu = pdu;
        this.traverses = traverses;
        this.engine = engine;
    }

    /// <summary>
    /// The new value is ignored because RecomputeData reads settings.Value itself.
    /// </summary>
    private void OnSettingsChanged(RQDAnalysisSettings _) => RecomputeData();
    
    /// <inheritdoc/>
    public override void Dispose()
    {
        // The handler is detached first so that later changes to the shared settings no longer
        // recompute this chart.
        this.settings.ValueChanged -= OnSettingsChanged;
        base.Dispose();
    }

    public override void ChangeChartData()
    {
        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        
        var dialogVM = new ViewModels.RQDAnalysisDialogVM(
            settings.Value,
            traverses.GetAllTrackedStates.Select(x=>x.GetProtoReference()).ToList(),
            pdu);
        
        // Waiting for the close lets DialogResult be read on the next line.
        dialogLauncher.ShowDialog(dialogVM, waitForClose: true, performValidation: false);

        // Settings change only when the dialog is accepted; the write then raises ValueChanged and
        // the chart recomputes.
        if (dialogVM.DialogResult)
            settings.SetState(dialogVM.RQDAnalysisVM.GetModel()).Do();
    }
    
    public override void RecomputeData()
    {
        // Series, options and footer are reset each time so text and series from the previous run
        // do not pile up.
        chartViewModel.seriesDataSource.Clear();
        chartOptions.clearSeriesOptions();
        chartOptions.ChartFooterVisible = true;       
        chartOptions.ChartFooter = string.Empty;      
        
        IColumnVM<double?>? distanceColumnVM = dataProvider.GetColumnFromDescriptor<double?>(ColumnDataDescriptors.Distance);
        // Without a distance column nothing can be plotted, so the method returns before setting
        // titles.
        if (distanceColumnVM == null)
        {
            AddFooterNoteIfNoData();
            return;
        }
        chartOptions.ChartTitle = $"RQD Analysis for Traverse(s): {string.Join(", ", settings.Value.Traverses.Select(x => x.Value().Name))}";
        var xTitle = distanceColumnVM.Header;
        var yTitle = "Rock Quality Designation (%)";
        if (chartOptions is XYChartOptionsViewModel opt)
        {
            opt.XTitle = xTitle;
            opt.YTitle = yTitle;
        }

        // The filter note is written first; the statistics below are appended after it on a new
        // line.
        if (dataProvider is IRaiseFilterChanged { AppliedFilter: not null } f)
        {
            chartOptions.ChartFooter = $"Current filter applied to data: {f.AppliedFilter.Value().FilterString}";
        }
        var totalLength = 0d;
        var totalCount = 0;
        // Min and max start at the opposite extremes so the first real value replaces them.
        var minRQD = double.MaxValue;
        var maxRQD = double.MinValue;

        var computationResults = new List<(string traverseName, List<(double, double)> rqdResult, double rqdResultTotal)>();

        // The code after this call reads computationResults, so it relies on the action having
        // finished when the call returns.
        this.RunWithMarqueeProgress("Computing RQD analysis...", ()=>
        {
            CreateList(dataProvider, distanceColumnVM, out var orderedDistanceList);

            if (orderedDistanceList.Any())
            {
                var traverse2Distance = ComputeJointingAnalysis.GetTraverseOrderedDistances(orderedDistanceList);

                // Settings lengths carry their own units and are converted to the distance
                // column's unit so they compare with the distances; for example, a 3 m interval
                // becomes about 9.84 when distances are in feet.
                var format = DataFormats.LengthFormatFromFormatModel(distanceColumnVM.UnitType.Format);
                var intervalLength = new BaseUnit(
                        settings.Value.Interval.DistanceInterval.Length,
                        (LengthUnit)DipsUnitsVM.UnitTypebaseFromUnitDefinition(new UnitDefinition(eUnitFormat.Numeric, eUnitType.Length,
                            settings.Value.Interval.DistanceInterval.LengthUnit.DataFormat)))
                    .As(format.EngineeringUnit);
                var intervalMoveIncrementLen = new BaseUnit(
                        settings.Value.Interval.DistanceMoveIncrement.Length,
                        (LengthUnit)DipsUnitsVM.UnitTypebaseFromUnitDefinition(new UnitDefinition(eUnitFormat.Numeric, eUnitType.Length,
                            settings.Value.Interval.DistanceMoveIncrement.LengthUnit.DataFormat)))
                    .As(format.EngineeringUnit);
                var intactRockLengthCutoff = new BaseUnit(
                        settings.Value.IntactCoreCutoffLength.Length,
                        (LengthUnit)DipsUnitsVM.UnitTypebaseFromUnitDefinition(new UnitDefinition(eUnitFormat.Numeric, eUnitType.Length,
                            settings.Value.IntactCoreCutoffLength.LengthUnit.DataFormat)))
                    .As(format.EngineeringUnit);

                foreach (var trav in settings.Value.Traverses)
                {
                    // Traverses with no filtered poles are missing from the dictionary and are
                    // skipped, so they get no series and no cached total.
                    if (traverse2Distance.TryGetValue(engine.ProtoRef2TraverseCV[trav].Value.Traverse,
                            out List<double>? distances))
                    {
                        var rockQualityCfg = new DipsComputeFlow.Chart.RQDAnalysisSettings(
                            settings.Value.Interval.IntervalOption == eIntervalOption.Discrete,
                            intervalLength,
                            intervalMoveIncrementLen,
                            intactRockLengthCutoff,
                            engine.ProtoRef2TraverseCV[trav].Value.Traverse);
                        var rqdResults = ComputeJointingAnalysis.ComputeRQDAnalysisResults(distances, rockQualityCfg)
                            .ToList();
                        // The borehole result is a fraction, so multiplying by 100 gives a
                        // percentage; for example, 0.72 becomes 72.
                        var rqdResultTotal = RQDAnalysis.ComputeRQDBorehole(distances, intactRockLengthCutoff) * 100;
                        computationResults.Add((trav.Value().Name, rqdResults, rqdResultTotal));
                    }
                }
            }
        });

        // This index increases once per added series, so each traverse gets the next marker and
        // colour.
        var seriesColorCount = 0;
        CachedRQDResults = new List<(string traverseName, double rqdResult)>(computationResults.Count);
        foreach (var computationResult in computationResults)
        {
            var seriesOptionsVm = new XYSeriesOptionsViewModel(new XYSeriesOptions())
            {
                SeriesName = computationResult.traverseName,
                ShowMarkers = true,
                MarkerType = ChartSeriesHelper.GetSeriesMarker(seriesColorCount),
                Color = ChartSeriesHelper.GetSeriesColor(seriesColorCount)
            };
            

            var series = new ChartSeries(SeriesType.Line, seriesOptionsVm)
            {
                CrosshairLabelPattern = GetCrosshairLabelPattern(xTitle, yTitle)
            };

            // Item1 is the distance on X and Item2 is the RQD fraction, plotted on Y as a
            // percentage.
            var chartData = new List<object>(computationResult.rqdResult.Select(x=>new ChartDoubleData(x.Item1, x.Item2 * 100)));
            series.SetData("Argument", "Value", chartData);
            chartViewModel.seriesDataSource.Add(series);
            chartOptions.addSeriesOptions(seriesOptionsVm);
            // Despite its name, this total sums RQD percentages over all points of all series, and
            // the footer divides it by the point count. For example, points 80 and 60 in one
            // series and 90 in another give 230 / 3 = 76.67.
            totalLength += computationResult.rqdResult.Sum(x=>x.Item2 * 100);
            totalCount += computationResult.rqdResult.Count;
            // An empty series yields the seed value, so it leaves min and max unchanged.
            minRQD = Math.Min(minRQD, computationResult.rqdResult.Any() ? computationResult.rqdResult.Min(x=>x.Item2 * 100) : double.MaxValue);
            maxRQD = Math.Max(maxRQD, computationResult.rqdResult.Any() ? computationResult.rqdResult.Max(x=>x.Item2 * 100) : double.MinValue);
            CachedRQDResults.Add((computationResult.traverseName, computationResult.rqdResultTotal));
            seriesColorCount++;
        }


        if (computationResults.Any())
        {
            // Adds a line break only when a filter note is already present, so the statistics
            // start on their own line.
            if (!string.IsNullOrEmpty(chartOptions.ChartFooter)) chartOptions.ChartFooter += "\n"; // keep existing note
            chartOptions.ChartFooter +=
                $"mean={Math.Round(totalLength / totalCount, 2)} " +
                $"min={Math.Round(minRQD, 2)} " +
                $"max={Math.Round(maxRQD, 2)}";
            chartOptions.ChartFooterVisible = true;
        }
        
        AddFooterNoteIfNoData();
    }


    /// <summary>
    /// Produces one (distance, traverse) pair per filtered pole, in the order the provider returns
    /// the poles. A pole without a distance value becomes an empty Maybe. A null provider, a null
    /// pole list or a null column leaves the list empty.
    /// </summary>
    private static void CreateList(IProvideProcessedDipsData dataProvider, IColumnVM<double?> distanceColumnVM,
        out List<(Maybe<double>, ITraverseData)> orderedDistanceList)
    {
        orderedDistanceList = [];
        var list = dataProvider?.GetFilteredProcessedPoles()?.ToList();

        if (list is null || distanceColumnVM is null) return;
        // The capacity is preset because exactly one entry is added per pole.
        orderedDistanceList.Capacity = list.Count;
        foreach (var pole in list)
        {
            var colVal = distanceColumnVM.GetDataFromPole(pole.PlanarInfo);
            // This cast throws InvalidCastException if a pole's traverse does not implement
            // ITraverseData.
            var traverse = (ITraverseData)pole.PlanarInfo.Traverse;
            orderedDistanceList.Add((colVal.AsMaybe(), traverse));
        }
    }

    /// <summary>
    /// Exposes the current shared settings value, the same one used by the last recompute unless it
    /// has changed since.
    /// </summary>
    public RQDAnalysisSettings Settings => settings.Value;
}
