using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the kinematic sensitivity charts of the active project, opened and closed
    /// as the Slope Kinematic Sensitivity command and the view's close do.
    /// </summary>
    public class KinematicSensitivityChartService : IKinematicSensitivityChartServices
    {
        private readonly TraverseChartServiceHelper<KinematicSensitivityChartView, KinematicSensitivitySettings> charts;

        public KinematicSensitivityChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            charts = new(ws, mainSyncContext, p => p.KinematicSensitivityChartViews,
                settings => new KinematicSensitivityChartView { ViewName = DipsDocumentViewModel.KINEMATIC_SENSITIVITY_CHART_VIEW_NAME, KinematicSensitivitySettings = settings },
                x => x.ActiveFilter, (x, filter) => x.ActiveFilter = filter!,
                x => x.KinematicSensitivitySettings, (x, settings) => x.KinematicSensitivitySettings = settings,
                KinematicSensitivitySettingsValidator.Instance);
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input)
            => Task.FromResult(charts.GetActiveFilter(input.This)!);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, ProtoReference<DataFilter>> input)
        {
            charts.SetActiveFilter(input.This, input.Input1);
            return Task.CompletedTask;
        }

        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input)
        {
            charts.SetActiveFilter(input.This, null);
            return Task.CompletedTask;
        }

        public Task<List<ProtoReference<KinematicSensitivityChartView>>> GetKinematicSensitivityChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input)
            => Task.FromResult(charts.List());

        public Task<ValidatableResult<ProtoReference<KinematicSensitivityChartView>>> CreateKinematicSensitivityChartView(ProtoMemberFunction<ProtoReference<ProjStub>, KinematicSensitivitySettings> input)
            => Task.FromResult(charts.Create(input.Input1));

        public Task CloseKinematicSensitivityChartView(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input)
        {
            charts.Close(input.This);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The weighting is part of the chart's sensitivity settings.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, bool> input)
        {
            charts.Edit(input.This, x => x.KinematicSensitivitySettings.IsWeighted = input.Input1);
            return Task.CompletedTask;
        }

        public Task<ValidatableResult> UpdateKinematicSensitivitySettings(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, KinematicSensitivitySettings> input)
            => Task.FromResult(charts.UpdateSettings(input.This, input.Input1));

        public Task<KinematicSensitivitySettings> GetKinematicSensitivitySettings(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input)
            => Task.FromResult(charts.GetSettings(input.This)!);
    }
}
