/*
 * Adapts the joint frequency chart scripting contract onto one shared chart helper. The helper is
 * given lambdas that reach the project's joint frequency view set and each view's filter, settings
 * and weighting. Each contract method unpacks its ProtoMemberFunction argument: the view reference
 * comes from This and any value from Input1. It then forwards to the helper, so this class holds
 * no state beyond that helper and does no threading or undo work itself.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the joint frequency chart views of the active project, opened, changed and
    /// closed as the Jointing Frequency command and the chart's own settings do it.
    /// </summary>
    public class JointFrequencyChartService : IJointFrequencyChartServices
    {
        /// <summary>
        /// The single helper every contract method forwards to, built once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly ChartViewScripting<JointFrequencyChartView, JointFrequencyAnalysisSettings> charts;

        public JointFrequencyChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // The lambdas tell the helper where the view set lives, how to read and write a view's
            // filter and settings, and how to set IsWeighted on a settings object. They also name
            // the validator for frequency settings and build a new view around given settings
            // under the joint frequency view name.
            charts = new(ws, mainSyncContext, p => p.JointFrequencyChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.JointFrequencyAnalysisSettings, (v, s) => v.JointFrequencyAnalysisSettings = s,
                (s, w) => s.IsWeighted = w, JointFrequencyAnalysisSettingsValidator.Instance,
                s => new JointFrequencyChartView { ViewName = DipsDocumentViewModel.JOINT_FREQUENCY_CHART_VIEW_NAME, JointFrequencyAnalysisSettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing reuses the setter with null. The ! in the filter setter only silences the
        /// nullable warning, so ActiveFilter is set to null.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        /// <summary>
        /// The project reference in the argument is not read; the listing comes from the view set
        /// lambda alone.
        /// </summary>
        public Task<List<ProtoReference<JointFrequencyChartView>>> GetJointFrequencyChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Only the settings in Input1 are forwarded; the project reference is ignored.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<JointFrequencyChartView>>> CreateJointFrequencyChartView(ProtoMemberFunction<ProtoReference<ProjStub>, JointFrequencyAnalysisSettings> input) =>
            charts.CreateView(input.Input1);

        public Task CloseJointFrequencyChartView(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// Only IsWeighted changes here, through the weighting lambda.
        /// UpdateJointFrequencyAnalysisSettings instead assigns a whole new settings object to the
        /// view.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, bool> input) =>
            charts.SetIsWeighted(input.This, input.Input1);

        public Task<ValidatableResult> UpdateJointFrequencyAnalysisSettings(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, JointFrequencyAnalysisSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        public Task<JointFrequencyAnalysisSettings> GetJointFrequencyAnalysisSettings(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
