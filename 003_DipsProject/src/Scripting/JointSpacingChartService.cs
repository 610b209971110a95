using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the joint spacing charts of the active project, opened and closed
    /// as the Jointing Spacing command and the view's close do.
    /// </summary>
    public class JointSpacingChartService : IJointSpacingChartServices
    {
        private readonly TraverseChartServiceHelper<JointSpacingChartView, JointSpacingAnalysisSettings> charts;

        public JointSpacingChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            charts = new(ws, mainSyncContext, p => p.JointSpacingChartViews,
                settings => new JointSpacingChartView { ViewName = DipsDocumentViewModel.JOINT_SPACING_CHART_VIEW_NAME, JointSpacingAnalysisSettings = settings },
                x => x.ActiveFilter, (x, filter) => x.ActiveFilter = filter!,
                x => x.JointSpacingAnalysisSettings, (x, settings) => x.JointSpacingAnalysisSettings = settings,
                JointSpacingAnalysisSettingsValidator.Instance);
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input)
            => Task.FromResult(charts.GetActiveFilter(input.This)!);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>, ProtoReference<DataFilter>> input)
        {
            charts.SetActiveFilter(input.This, input.Input1);
            return Task.CompletedTask;
        }

        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input)
        {
            charts.SetActiveFilter(input.This, null);
            return Task.CompletedTask;
        }

        public Task<List<ProtoReference<JointSpacingChartView>>> GetJointSpacingChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input)
            => Task.FromResult(charts.List());

        public Task<ValidatableResult<ProtoReference<JointSpacingChartView>>> CreateJointSpacingChartView(ProtoMemberFunction<ProtoReference<ProjStub>, JointSpacingAnalysisSettings> input)
            => Task.FromResult(charts.Create(input.Input1));

        public Task CloseJointSpacingChartView(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input)
        {
            charts.Close(input.This);
            return Task.CompletedTask;
        }

        public Task<ValidatableResult> UpdateJointSpacingAnalysisSettings(ProtoMemberFunction<ProtoReference<JointSpacingChartView>, JointSpacingAnalysisSettings> input)
            => Task.FromResult(charts.UpdateSettings(input.This, input.Input1));

        public Task<JointSpacingAnalysisSettings> GetJointSpacingAnalysisSettings(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input)
            => Task.FromResult(charts.GetSettings(input.This)!);
    }
}
