/*
 * Exposes the active project's histogram chart views to scripts by handing the shared chart helper
 * the histogram's own parts: the project's HistogramChartViews set, each view's ActiveFilter and
 * HistogramPlotSettings, the IsWeighted flag on those settings, the histogram validator, and a
 * factory for new views. Each method unpacks the script call and passes it on. Its This is the
 * view being acted on, or, for listing and creating, the project reference. The helper then works
 * on the active project.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the histogram chart views of the active project, opened, changed and
    /// closed as the Histogram command and the chart's own settings do it.
    /// </summary>
    public class HistogramChartService : IHistogramChartServices
    {
        private readonly ChartViewScripting<HistogramChartView, HistogramPlotSettings> charts;

        public HistogramChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // The ! lets null through as the filter, which clears the view's own filter. New views
            // always get the fixed histogram chart view name.
            charts = new(ws, mainSyncContext, p => p.HistogramChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.HistogramPlotSettings, (v, s) => v.HistogramPlotSettings = s,
                (s, w) => s.IsWeighted = w, HistogramPlotSettingsValidator.Instance,
                s => new HistogramChartView { ViewName = DipsDocumentViewModel.HISTOGRAM_CHART_VIEW_NAME, HistogramPlotSettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<HistogramChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<HistogramChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// A null filter is set, so the view keeps no filter of its own.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<HistogramChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        public Task<List<ProtoReference<HistogramChartView>>> GetHistogramChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Invalid settings come back as validation errors, and no view is added to the project.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<HistogramChartView>>> CreateHistogramChartView(ProtoMemberFunction<ProtoReference<ProjStub>, HistogramPlotSettings> input) =>
            charts.CreateView(input.Input1);

        /// <summary>
        /// Closing a view that is already closed does nothing.
        /// </summary>
        public Task CloseHistogramChartView(ProtoMemberFunction<ProtoReference<HistogramChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// Only the settings' IsWeighted flag is changed, as one undoable edit without validation.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<HistogramChartView>, bool> input) =>
            charts.SetIsWeighted(input.This, input.Input1);

        /// <summary>
        /// A view that is not open gives an error result; valid settings replace the old ones, and
        /// invalid ones change nothing.
        /// </summary>
        public Task<ValidatableResult> UpdateHistogramPlotSettings(ProtoMemberFunction<ProtoReference<HistogramChartView>, HistogramPlotSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        /// <summary>
        /// A view that is not found gives the settings type's default value.
        /// </summary>
        public Task<HistogramPlotSettings> GetHistogramPlotSettings(ProtoMemberFunction<ProtoReference<HistogramChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
