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

namespace DipsProject
{
    /// <summary>
    /// Chart of kinematic sensitivity. The intersections it uses depend on both the computed
    /// intersections and the chosen intersection type and weighting.
    /// </summary>
    public class DipsKinematicSensitivityChartUCViewModel : DipsChartViewModel, IAppliesWeighting
    {
        readonly private SettableState<KinematicSensitivitySettings> settings;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> intersectionsDVT;
        private const int MinimumPolesForProgressDialog = 500;
        private readonly DynamicValueTracker<IIntersectionsProvider<Planar>> intersectionsProviderDVT;
        private readonly ITrackableList<ITrackableSetItem<SetEntityInfo>> sets;

        /// <summary>
        /// The chart type is read from the settings before the base constructor runs, so an unknown
        /// type throws during construction.
        /// </summary>
        public DipsKinematicSensitivityChartUCViewModel(IProvideProcessedDipsData dataProvider, ITrackableList<ITrackableSetItem<SetEntityInfo>> sets, DynamicValue<ComputeIntersections> intersectionsDV, SettableState<KinematicSensitivitySettings> settings) : base(dataProvider, toChartType(settings.Value.ChartType))
        {
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            this.sets = sets;

            // Recomputed whenever either the intersections or the settings change. Each mean-set
            // intersection type picks its weighted or unweighted variant from IsWeighted. Any
            // other type, including a null IntersectionOptions, falls back to all pole
            // intersections.
            var map = intersectionsDV.And(settings).Bind(t =>
            {
                var intersectionsOptions = t.Item1;
                var intersectionOptions = t.Item2.IntersectionOptions;
                var options = intersectionOptions?.IntersectionType;
                var isWeighted = t.Item2.IsWeighted;
                return options switch
                {
                    eIntersectionType.UnweightedMeanSetPlaneIntersections when !isWeighted => intersectionsOptions.UnweightedMeanSetPlaneIntersections,
                    eIntersectionType.UnweightedMeanSetPlaneIntersections => intersectionsOptions.WeightedMeanSetPlaneIntersections,
                    eIntersectionType.UnweightedMeanSetPlaneAndUserPlaneIntersections when isWeighted => intersectionsOptions.WeightedMeanSetPlaneAndUserPlaneIntersections,
                    eIntersectionType.UnweightedMeanSetPlaneAndUserPlaneIntersections => intersectionsOptions.UnweightedMeanSetPlaneAndUserPlaneIntersections,
                    eIntersectionType.AllSetVersusSetPoleIntersections => intersectionsOptions.AllSetVersusSetPoleIntersections,
                    eIntersectionType.SetVersusSet => StereonetViewModelHelpers.GetSetIntersectionProvider(settings.Map(x => x.IntersectionOptions.SetVersusSet), intersectionsOptions.AllSetVersusSetPoleIntersections),
                    eIntersectionType.UserPlane => intersectionsOptions.UserPlaneIntersections,
                    _ => intersectionsOptions.AllPoleIntersections
                };
            }).CachedDV();
            // Kept only to track the selected provider; changes to it need no action of their own.
            intersectionsProviderDVT = new(map, x => { });
            // Only resolved intersections are kept, and each change recomputes the chart.
            intersectionsDVT = new(map.Map(x => x.GetAllIntersections().Choose()), x => RecomputeData());
        }

        private void OnSettingsChanged(KinematicSensitivitySettings settings)
        {
            // The chart type is applied before the recompute so the data is built for the new
            // type.
            ChartType = toChartType(settings.ChartType);
            RecomputeData();
            // Sent on every settings change, not only when weighting changes.
            WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(settings.IsWeighted, this));
        }

        static private eChartType toChartType(eKinematicSensitivityChartType chartType) => chartType switch
        {
            eKinematicSensitivityChartType.CartesianChart => eChartType.XY,
            eKinematicSensitivityChartType.PolarChart => eChartType.Polar,
            _ => throw new System.NotImplementedException("Unknown chart type."),
        };

        /// <summary>
        /// Changes go through SetState with a named step so weighting appears as an undoable
        /// "Weighted" action.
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

        public override void ChangeChartData()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var vm = new KinematicSensitivityAnalysisDialogVM(settings.Value,
                                                              sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
            dialogLauncher.ShowDialog(vm);

            // Settings change only when the dialog is accepted.
            if (vm.DialogResult)
            {
                settings.SetState(vm.GetModel()).Do();
            }
        }

        protected override bool ShouldShowProgressBar()
        {
            var poles = dataProvider?.GetFilteredProcessedPoles();
            // Skip(500).Any() is true only when there are more than 500 poles, without counting
            // them all. For example, 500 poles give false and 501 give true. A null provider or
            // pole list also shows the progress bar.
            return poles?.Skip(MinimumPolesForProgressDialog).Any() ?? true;
        }

        public DipsAPI.KinematicSensitivitySettings Settings => settings.Value;
    }
}
