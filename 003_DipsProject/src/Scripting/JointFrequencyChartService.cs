using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the joint frequency charts of the active project, opened and closed
    /// as the Jointing Frequency command and the view's close do.
    /// </summary>
    public class JointFrequencyChartService : IJointFrequencyChartServices
    {
        private readonly TraverseChartServiceHelper<JointFrequencyChartView, JointFrequencyAnalysisSettings> charts;

        public JointFrequencyChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            charts = new(ws, mainSyncContext, p => p.JointFrequencyChartViews,
                settings => new JointFrequencyChartView { ViewName = DipsDocumentViewModel.JOINT_FREQUENCY_CHART_VIEW_NAME, JointFrequencyAnalysisSettings = settings },
                x => x.ActiveFilter, (x, filter) => x.ActiveFilter = filter!,
                x => x.JointFrequencyAnalysisSettings, (x, settings) => x.JointFrequencyAnalysisSettings = settings,
                JointFrequencyAnalysisSettingsValidator.Instance);
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input)
            => Task.FromResult(charts.GetActiveFilter(input.This)!);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, ProtoReference<DataFilter>> input)
        {
            charts.SetActiveFilter(input.This, input.Input1);
            return Task.CompletedTask;
        }

        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input)
        {
            charts.SetActiveFilter(input.This, null);
            return Task.CompletedTask;
        }

        public Task<List<ProtoReference<JointFrequencyChartView>>> GetJointFrequencyChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input)
            => Task.FromResult(charts.List());

        public Task<ValidatableResult<ProtoReference<JointFrequencyChartView>>> CreateJointFrequencyChartView(ProtoMemberFunction<ProtoReference<ProjStub>, JointFrequencyAnalysisSettings> input)
            => Task.FromResult(charts.Create(input.Input1));

        public Task CloseJointFrequencyChartView(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input)
        {
            charts.Close(input.This);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The weighting is part of the chart's analysis settings.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, bool> input)
        {
            charts.Edit(input.This, x => x.JointFrequencyAnalysisSettings.IsWeighted = input.Input1);
            return Task.CompletedTask;
        }

        public Task<ValidatableResult> UpdateJointFrequencyAnalysisSettings(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, JointFrequencyAnalysisSettings> input)
            => Task.FromResult(charts.UpdateSettings(input.This, input.Input1));

        public Task<JointFrequencyAnalysisSettings> GetJointFrequencyAnalysisSettings(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input)
            => Task.FromResult(charts.GetSettings(input.This)!);
    }
}
