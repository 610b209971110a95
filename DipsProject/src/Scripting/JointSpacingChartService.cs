/*
 * Maps the joint spacing chart scripting contract onto the shared chart helper. The helper is
 * configured with lambdas for the project's joint spacing view set, each view's active filter and
 * its spacing analysis settings. Every contract method forwards to the helper, passing the view
 * reference from This and any value from Input1. All behaviour beyond that unpacking, such as
 * finding the view or validating settings, belongs to the helper.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the joint spacing chart views of the active project, opened, changed and
    /// closed as the Jointing Spacing command and the chart's own settings do it.
    /// </summary>
    public class JointSpacingChartService : IJointSpacingChartServices
    {
        /// <summary>
        /// Built once in the constructor; every call goes through it.
        /// </summary>
        private readonly ChartViewScripting<JointSpacingChartView, JointSpacingAnalysisSettings> charts;

        /// <summary>
        /// New views come from the factory lambda, carrying the joint spacing view name and the
        /// settings passed to CreateJointSpacingChartView. Settings are handed to the helper with
        /// the spacing settings validator.
        /// </summary>
        public JointSpacingChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // The contract has no weighting call, so the weighting setter is never used.
            charts = new(ws, mainSyncContext, p => p.JointSpacingChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.JointSpacingAnalysisSettings, (v, s) => v.JointSpacingAnalysisSettings = s,
                (_, _) => { }, JointSpacingAnalysisSettingsValidator.Instance,
                s => new JointSpacingChartView { ViewName = DipsDocumentViewModel.JOINT_SPACING_CHART_VIEW_NAME, JointSpacingAnalysisSettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing forwards null to the filter setter; the ! there does not stop null reaching
        /// ActiveFilter.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        /// <summary>
        /// The project reference in the argument is not read; the listing comes from the view set
        /// lambda alone.
        /// </summary>
        public Task<List<ProtoReference<JointSpacingChartView>>> GetJointSpacingChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Only Input1, the settings, is forwarded; the project reference is ignored.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<JointSpacingChartView>>> CreateJointSpacingChartView(ProtoMemberFunction<ProtoReference<ProjStub>, JointSpacingAnalysisSettings> input) =>
            charts.CreateView(input.Input1);

        public Task CloseJointSpacingChartView(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// The settings lambda assigns the whole object, so this replaces every spacing setting of
        /// the view at once.
        /// </summary>
        public Task<ValidatableResult> UpdateJointSpacingAnalysisSettings(ProtoMemberFunction<ProtoReference<JointSpacingChartView>, JointSpacingAnalysisSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        public Task<JointSpacingAnalysisSettings> GetJointSpacingAnalysisSettings(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
