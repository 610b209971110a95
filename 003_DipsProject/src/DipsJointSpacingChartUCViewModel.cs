using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using LORRAVIA.Charting;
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
    /// <summary>
    /// Chart of joint spacing along traverses. Recomputes when settings, set statistics or the
    /// minimum bias angle change, and broadcasts the best-fit toggle so other views can follow it.
    /// </summary>
    public class DipsJointSpacingChartUCViewModel : DipsChartViewModel, IInputDistribution
    {
        public List<(string name, double min, double average, double max, double total, int number)> CachedStatisticsResults { get; private set; } = new();
        private readonly DynamicValueTracker<IEnumerable<SetStatisticsResults>> setStatisticsResultsDVT;
        private readonly DynamicValueTracker<double> minBiasAngleDVT;
        public const int numDecimals = 2;

        private readonly SettableState<JointSpacingAnalysisSettings> settings;
        private readonly ITrackableList<ITrackableSetItem<SetEntityInfo>> sets;
        private readonly ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses;
        private readonly DipsEngine engine;

        public DipsJointSpacingChartUCViewModel(IProvideProcessedDipsData dataProvider, ITrackableList<ITrackableSetItem<SetEntityInfo>> sets, ITrackableList<ITrackableSetItem<OrientationDataSet>> traverses, DynamicValue<ComputeSets> setsDV, DynamicValue<double> minBiasAngle, SettableState<JointSpacingAnalysisSettings> settings, DipsEngine engine) : base(dataProvider, eChartType.XY)
        {
            chartOptions.ShowLegend = true;
            if (chartOptions is XYChartOptionsViewModel xyOptions)
            {
                xyOptions.XAxisVM.axisOptions.GridLinesVisible = true;
                xyOptions.YAxisVM.axisOptions.GridLinesVisible = true;
            }

            this.sets = sets;
            this.traverses = traverses;
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            // The tracker only triggers a recompute; the new angle value itself is ignored here.
            minBiasAngleDVT = new(minBiasAngle, x => { RecomputeData(); });

            // Only the unweighted set statistics are tracked, so a change in weighted outputs
            // alone does not recompute this chart.
            setStatisticsResultsDVT = new(setsDV.Bind(x => x.UnweightedSetStatisticsOutputs), x => { RecomputeData(); });
            this.engine = engine;

            inputDistOptionsVM = new XYSeriesOptionsViewModel(new XYSeriesOptions()) {Color = Color.Green, SeriesName = "Input Distribution"};
        }

        private XYSeriesOptionsViewModel inputDistOptionsVM { get; }

        private void OnSettingsChanged(JointSpacingAnalysisSettings settings)
        {
            RecomputeData();
            // Sent after the recompute, with this view model as sender, so listeners can tell
            // which chart changed.
            WeakReferenceMessenger.Default.Send(new ShowInputDistributionChangedMessage(settings.ShowBestFitDistribution, this));
        }

        public override void ChangeChartData()
        {
            // The dialog launcher comes from whoever answers the request message; the dialog is
            // shown through it.
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var vm = new JointSpacingAnalysisDialogVM(settings.Value,
                sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(),
                traverses.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
            dialogLauncher.ShowDialog(vm);

            if (vm.DialogResult)
            {
                // Settings change only when the dialog is accepted, and the change goes through
                // SetState so it can be undone.
                settings.SetState(vm.JointSpacingAnalysisVM.GetModel()).Do();
            }
        }

        /// <summary>
        /// Builds one entry per filtered pole in provider order. A null provider or null pole list
        /// gives an empty list rather than failing. A missing distance or set becomes an empty
        /// Maybe, so the entry is still kept.
        /// </summary>
        static private void CreateList(IProvideProcessedDipsData dataProvider,
                                       IColumnVM<double?> distanceColumnVM,
                                       out List<(Maybe<double> distanceAlongTrace, double quantity, ITraverseData traverse, Maybe<Set> setWithID)> orderedDistanceList)
        {
            orderedDistanceList = new();
            var poles = dataProvider?.GetFilteredProcessedPoles()?.ToList();
            if (poles == null)
                return;
            // Reserves room for every pole up front, since exactly one entry is added per pole.
            orderedDistanceList.Capacity = poles.Count;
            foreach (var pole in poles)
            {
                var distanceAlongTrace = distanceColumnVM.GetDataFromPole(pole.PlanarInfo);
                var quantity = pole.PlanarInfo.Quantity;
                var setWithID = pole.SetAssociation.AsMaybe();
                var traverse = pole.PlanarInfo.Traverse;
                orderedDistanceList.Add((distanceAlongTrace.AsMaybe(), quantity, traverse, setWithID));
            }
        }

        public DipsAPI.JointSpacingAnalysisSettings Settings => settings.Value;

        public bool ShowInputDistribution
        {
            get => settings.Value.ShowBestFitDistribution;
            // Changes go through SetState with a named step so the toggle appears as an undoable
            // "Show Best Fit Distribution" action.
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
