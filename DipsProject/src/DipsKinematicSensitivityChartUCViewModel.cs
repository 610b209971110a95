/*
 * Charts how the critical share or count of poles or intersections changes as slope dip, dip
 * direction, friction angle and lateral limits are swept for one failure mode. Settings choose the
 * failure mode, Cartesian or polar chart, weighting and which intersections feed wedge sliding and
 * direct toppling. The intersection provider is derived from the computed intersections and the
 * settings together, and any change in its intersections calls RecomputeData. RecomputeData
 * converts the angle ranges to radians, runs the matching analysis and draws one line per swept
 * parameter in degrees.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsProject.ViewModels;
using DipsComputeFlow.Data;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using DipsData;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;

namespace DipsProject
{
    public class DipsKinematicSensitivityChartUCViewModel : DipsChartViewModel, IAppliesWeighting
    {
        readonly private SettableState<KinematicSensitivitySettings> settings;
        /// <summary>
        /// Its callback makes any change in the chosen provider's intersections redraw the chart.
        /// </summary>
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> intersectionsDVT;
        /// <summary>
        /// A progress dialog is shown only when there are more than this many filtered poles.
        /// </summary>
        private const int MinimumPolesForProgressDialog = 500;
        /// <summary>
        /// Holds the currently chosen intersection provider for RecomputeData to read; its callback
        /// does nothing because the intersections tracker already redraws.
        /// </summary>
        private readonly DynamicValueTracker<IIntersectionsProvider<Planar>> intersectionsProviderDVT;
        private readonly ITrackableList<ITrackableSetItem<SetEntityInfo>> sets;

        /// <summary>
        /// The base chart type comes from the settings at construction; later changes go through
        /// OnSettingsChanged.
        /// </summary>
        public DipsKinematicSensitivityChartUCViewModel(IProvideProcessedDipsData dataProvider, ITrackableList<ITrackableSetItem<SetEntityInfo>> sets, DynamicValue<ComputeIntersections> intersectionsDV, SettableState<KinematicSensitivitySettings> settings) : base(dataProvider, toChartType(settings.Value.ChartType))
        {
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            this.sets = sets;

            // Mean-set-plane choices switch on weighting: MeanSetPlaneIntersections with weighting
            // on gives the weighted provider. A null IntersectionOptions makes the intersection
            // type null, which falls to the default arm and gives all pole intersections. The
            // result is cached and shared by both trackers.
            var map = intersectionsDV.And(settings).Bind(t =>
            {
                var intersectionsOptions = t.Item1;
                var intersectionOptions = t.Item2.IntersectionOptions;
                var options = intersectionOptions?.IntersectionType;
                var isWeighted = t.Item2.IsWeighted;
                return options switch
                {
                    eIntersectionType.MeanSetPlaneIntersections when !isWeighted => intersectionsOptions.UnweightedMeanSetPlaneIntersections,
                    eIntersectionType.MeanSetPlaneIntersections => intersectionsOptions.WeightedMeanSetPlaneIntersections,
                    eIntersectionType.MeanSetPlaneAndUserPlaneIntersections when isWeighted => intersectionsOptions.WeightedMeanSetPlaneAndUserPlaneIntersections,
                    eIntersectionType.MeanSetPlaneAndUserPlaneIntersections => intersectionsOptions.UnweightedMeanSetPlaneAndUserPlaneIntersections,
                    eIntersectionType.AllSetVersusSetPoleIntersections => intersectionsOptions.AllSetVersusSetPoleIntersections,
                    eIntersectionType.SetVersusSetPoleIntersections => StereonetViewModelHelpers.GetSetIntersectionProvider(settings.Map(x => x.IntersectionOptions.SetVersusSet), intersectionsOptions.AllSetVersusSetPoleIntersections),
                    eIntersectionType.UserPlaneIntersections => intersectionsOptions.UserPlaneIntersections,
                    _ => intersectionsOptions.AllPoleIntersections
                };
            }).CachedDV();
            intersectionsProviderDVT = new(map, x => { });
            intersectionsDVT = new(map.Map(x => x.GetAllIntersections().Choose()), x => RecomputeData());
        }

        /// <summary>
        /// The chart type is set before the recompute so the redraw uses the new type; the
        /// weighting message then tells listeners the current flag.
        /// </summary>
        private void OnSettingsChanged(KinematicSensitivitySettings settings)
        {
            ChartType = toChartType(settings.ChartType);
            RecomputeData();
            WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(settings.IsWeighted, this));
        }

        /// <summary>
        /// Any enum value other than the two listed throws.
        /// </summary>
        static private eChartType toChartType(eKinematicSensitivityChartType chartType) => chartType switch
        {
            eKinematicSensitivityChartType.CartesianChart => eChartType.XY,
            eKinematicSensitivityChartType.PolarChart => eChartType.Polar,
            _ => throw new System.NotImplementedException("Unknown chart type."),
        };

        /// <summary>
        /// The setter writes a modified settings value back as a named state change, so the
        /// settings handler recomputes and broadcasts the weighting flag.
        /// </summary>
        public bool ApplyWeighting
        {
            get => settings.Value.IsWeighted;
            set
            {
                var newSettings = settings.Value;
                newSettings.IsWeighted = value;
                settings.SetState(newSettings).Rename("Weighted").Do();
            }
        }

        /// <summary>
        /// Only set references seed the dialog; an accepted result replaces the settings, and a
        /// cancelled one leaves them as they were.
        /// </summary>
        public override void ChangeChartData()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var vm = new KinematicSensitivityAnalysisDialogVM(settings.Value,
                                                              sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
            dialogLauncher.ShowDialog(vm);

            if (vm.DialogResult)
            {
                settings.SetState(vm.GetModel()).Do();
            }
        }

        public override void RecomputeData()
        {
            // Series and their options are cleared together so the two lists stay paired.
            chartViewModel.seriesDataSource.Clear();
            chartOptions.clearSeriesOptions();
            chartOptions.ChartFooterVisible = true;
            chartOptions.ChartFooter = string.Empty;

            // One snapshot is read for titles, ranges and the analysis, so all of them agree
            // within one recompute.
            var model = settings.Value;
            // A mode not listed here falls back to its enum name.
            var failureModeName = model.FailureModeOption switch
            {
                eFailureModeOption.PlanarSliding => "Planar Sliding",
                eFailureModeOption.PlanarSlidingNoLimits => "Planar Sliding (No Limits)",
                eFailureModeOption.WedgeSliding => "Wedge Sliding",
                eFailureModeOption.FlexuralToppling => "Flexural Toppling",
                eFailureModeOption.DirectToppling => "Direct Toppling",
                _ => model.FailureModeOption.ToString()
            };
            chartOptions.ChartTitle = $"Kinematic Sensitivity: {failureModeName}";
            var xTitle = "Angle (°)";
            var yTitle = model.Critical == eCriticalType.PercentCritical ? "Critical (%)" : "Number Critical";
            if (chartOptions is XYChartOptionsViewModel xyOptions)
            {
                xyOptions.XTitle = xTitle;
                xyOptions.YTitle = yTitle;
            }

            if (dataProvider is IRaiseFilterChanged { AppliedFilter: not null } filterRaiser)
            {
                chartOptions.ChartFooter = $"Current filter applied to data: {filterRaiser.AppliedFilter.Value().FilterString}";
            }

            // The analyses take radians; a missing range is not swept and holds 0.
            static DipsComputeFlow.Chart.ComputeKinematicSensitivity.AngleSensitivityRange toRange(AngleSensitivityRange? range) =>
                range is null ? default : new(range.Apply, range.Current.AngleRadians, range.RangeFrom.AngleRadians, range.RangeTo.AngleRadians, range.Interval.AngleRadians);

            // Without limits, planar sliding is tested with lateral limits of 90°, so they are not
            // swept.
            var lateralLimits = model.FailureModeOption == eFailureModeOption.PlanarSlidingNoLimits
                ? new DipsComputeFlow.Chart.ComputeKinematicSensitivity.AngleSensitivityRange(false, Math.PI / 2, 0, 0, 0)
                : toRange(model.LateralLimits);
            // The four ranges are passed in a fixed order: slope dip, dip direction, friction
            // angle, lateral limits.
            var computeSettings = new DipsComputeFlow.Chart.ComputeKinematicSensitivity.KinematicSensitivitySettings(
                toRange(model.SlopeDip), toRange(model.SlopeDipDirection), toRange(model.FrictionAngle), lateralLimits);

            // Stays null when the chosen mode lacks its input, and then only the footer note is
            // shown.
            DipsComputeFlow.Chart.ComputeKinematicSensitivity.KinematicSensitivityResults? results = null;
            RunWithMarqueeProgress("Computing kinematic sensitivity...", () =>
            {
                // Sliding on planes and flexural toppling are judged on the poles; wedge sliding
                // and direct toppling on the intersections chosen in the settings.
                var polesProvider = dataProvider as IPolesProvider;
                var intersectionsProvider = intersectionsProviderDVT.ValueToTrack;
                // A mode whose provider is null, or an unlisted mode, hits the default arm; for
                // example, wedge sliding with no intersection provider gives null.
                results = model.FailureModeOption switch
                {
                    eFailureModeOption.PlanarSliding or eFailureModeOption.PlanarSlidingNoLimits when polesProvider is not null =>
                        DipsComputeFlow.Chart.ComputeKinematicSensitivity.ComputePlanarSlidingKinematicSensitivityResults(polesProvider, computeSettings, model.IsWeighted),
                    eFailureModeOption.FlexuralToppling when polesProvider is not null =>
                        DipsComputeFlow.Chart.ComputeKinematicSensitivity.ComputeFlexuralTopplingKinematicSensitivityResults(polesProvider, computeSettings, model.IsWeighted),
                    eFailureModeOption.WedgeSliding when intersectionsProvider is not null =>
                        DipsComputeFlow.Chart.ComputeKinematicSensitivity.ComputeWedgeSlidingKinematicSensitivityResults(intersectionsProvider, computeSettings, model.IsWeighted),
                    eFailureModeOption.DirectToppling when intersectionsProvider is not null =>
                        DipsComputeFlow.Chart.ComputeKinematicSensitivity.ComputeDirectTopplingKinematicSensitivityResults(intersectionsProvider, computeSettings, model.IsWeighted),
                    _ => null
                };
            });

            if (results is { } r)
            {
                // One series per swept parameter, in the settings' order; a parameter that is not
                // swept gives an empty series and is left out.
                var sweeps = new (string name, DipsComputeFlow.Chart.ComputeKinematicSensitivity.IndividualKinematicSensitivityResults result)[]
                {
                    ("Slope Dip", r.SlopeDip),
                    ("Slope Dip Direction", r.SlopeDipDirection),
                    ("Friction Angle", r.FrictionAngle),
                    ("Lateral Limits", r.LateralLimits)
                };
                // Counts only drawn series, so colours and markers follow drawn order. If slope
                // dip is not swept, dip direction takes index 0.
                var ixSeries = 0;
                foreach (var (name, result) in sweeps)
                {
                    // The y values follow the chosen critical measure, matching the y title set
                    // above.
                    var points = model.Critical == eCriticalType.PercentCritical ? result.GetPercentCritical() : result.GetNumberCritical();
                    if (!points.Any())
                        continue;

                    var seriesOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions())
                    {
                        SeriesName = name,
                        ShowMarkers = true,
                        MarkerType = Charting.ChartSeriesHelper.GetSeriesMarker(ixSeries),
                        Color = Charting.ChartSeriesHelper.GetSeriesColor(ixSeries)
                    };
                    var series = new ChartSeries(SeriesType.Line, seriesOptionsVM)
                    {
                        CrosshairLabelPattern = GetCrosshairLabelPattern(xTitle, yTitle)
                    };
                    // The swept angles are shown in degrees.
                    series.SetData(nameof(ChartDoubleData.Argument), nameof(ChartDoubleData.Value),
                        points.Select(x => (object)new ChartDoubleData(x.xAxis * 180 / Math.PI, x.yAxis)).ToList());
                    chartViewModel.seriesDataSource.Add(series);
                    chartOptions.addSeriesOptions(seriesOptionsVM);
                    ixSeries++;
                }
            }

            AddFooterNoteIfNoData();
        }

        /// <summary>
        /// Skip(500).Any() is true only when more than 500 poles exist: 500 poles give false and
        /// 501 give true. A null provider or pole list gives true.
        /// </summary>
        protected override bool ShouldShowProgressBar()
        {
            var poles = dataProvider?.GetFilteredProcessedPoles();
            return poles?.Skip(MinimumPolesForProgressDialog).Any() ?? true;
        }

        /// <summary>
        /// Exposes the live settings value held by the settings state.
        /// </summary>
        public DipsAPI.KinematicSensitivitySettings Settings => settings.Value;
    }
}
