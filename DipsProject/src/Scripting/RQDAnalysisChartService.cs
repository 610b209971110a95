/*
 * Maps the RQD analysis chart scripting contract onto the shared chart helper. The helper is
 * configured with lambdas for the project's RQD view set, each view's active filter and its RQD
 * settings. Every contract method forwards the view reference from This and any value from Input1
 * to that helper. Finding views, validating settings and any threading are left to the helper.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the RQD analysis chart views of the active project, opened, changed and
    /// closed as the Jointing RQD command and the chart's own settings do it.
    /// </summary>
    public class RQDAnalysisChartService : IRQDAnalysisChartServices
    {
        /// <summary>
        /// Built once in the constructor; every call goes through it.
        /// </summary>
        private readonly ChartViewScripting<RQDAnalysisChartView, RQDAnalysisSettings> charts;

        /// <summary>
        /// New views get the RQD chart view name and the caller's settings, which the helper
        /// receives together with the RQD settings validator.
        /// </summary>
        public RQDAnalysisChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // The contract has no weighting call, so the weighting setter is never used.
            charts = new(ws, mainSyncContext, p => p.RQDAnalysisChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.RQDAnalysisSettings, (v, s) => v.RQDAnalysisSettings = s,
                (_, _) => { }, RQDAnalysisSettingsValidator.Instance,
                s => new RQDAnalysisChartView { ViewName = DipsDocumentViewModel.RQD_CHART_VIEW_NAME, RQDAnalysisSettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing passes null to the filter setter; the ! there only silences the compiler, so
        /// ActiveFilter becomes null.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        public Task<List<ProtoReference<RQDAnalysisChartView>>> GetRQDAnalysisChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Only the settings in Input1 are forwarded; the project reference is ignored.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<RQDAnalysisChartView>>> CreateRQDAnalysisChartView(ProtoMemberFunction<ProtoReference<ProjStub>, RQDAnalysisSettings> input) =>
            charts.CreateView(input.Input1);

        public Task CloseRQDAnalysisChartView(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// The settings lambda assigns the whole object, so every RQD setting of the view is
        /// replaced together.
        /// </summary>
        public Task<ValidatableResult> UpdateRQDAnalysisSettings(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>, RQDAnalysisSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        public Task<RQDAnalysisSettings> GetRQDAnalysisSettings(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
