/*
 * Exposes the active project's cumulative chart views to scripts by wiring the shared chart helper
 * to the cumulative chart's own parts: the project's CumulativeChartViews set, each view's
 * ActiveFilter and CumulativePlotSettings, the settings' IsWeighted flag, the settings validator,
 * and a factory for new views. Each service method unpacks the script call and passes it on. Its
 * This is the target view, or, for listing and creating, the project reference. The helper works
 * on the workspace's active project.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the cumulative chart views of the active project, opened, changed and
    /// closed as the Cumulative command and the chart's own settings do it.
    /// </summary>
    public class CumulativeChartService : ICumulativeChartServices
    {
        private readonly ChartViewScripting<CumulativeChartView, CumulativePlotSettings> charts;

        public CumulativeChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // The ! lets a null filter through, and that is how the view's own filter is cleared.
            // Every new view takes the fixed cumulative chart view name.
            charts = new(ws, mainSyncContext, p => p.CumulativeChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.CumulativePlotSettings, (v, s) => v.CumulativePlotSettings = s,
                (s, w) => s.IsWeighted = w, CumulativePlotSettingsValidator.Instance,
                s => new CumulativeChartView { ViewName = DipsDocumentViewModel.CUMULATIVE_CHART_VIEW_NAME, CumulativePlotSettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<CumulativeChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing sets a null filter, so the view is left with no filter of its own.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        public Task<List<ProtoReference<CumulativeChartView>>> GetCumulativeChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Settings that fail validation come back as errors, and no view is opened.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<CumulativeChartView>>> CreateCumulativeChartView(ProtoMemberFunction<ProtoReference<ProjStub>, CumulativePlotSettings> input) =>
            charts.CreateView(input.Input1);

        /// <summary>
        /// A view that is no longer open is left alone.
        /// </summary>
        public Task CloseCumulativeChartView(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// Changes only the IsWeighted flag of the view's settings, as one undoable edit and
        /// without validation.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<CumulativeChartView>, bool> input) =>
            charts.SetIsWeighted(input.This, input.Input1);

        /// <summary>
        /// Returns an error when the view is not open; otherwise the new settings replace the old
        /// ones only if they pass validation.
        /// </summary>
        public Task<ValidatableResult> UpdateCumulativePlotSettings(ProtoMemberFunction<ProtoReference<CumulativeChartView>, CumulativePlotSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        /// <summary>
        /// An unknown view gives the settings type's default value.
        /// </summary>
        public Task<CumulativePlotSettings> GetCumulativePlotSettings(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
