/*
 * Exposes the scripting calls on scatter chart views by unwrapping each request's This and Input1
 * and handing them to one ChartViewScripting instance that the constructor configures. The service
 * keeps no state beyond that instance, and every method returns the helper's task unchanged.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the scatter chart views of the active project, opened, changed and
    /// closed as the Scatter command and the chart's own settings do it.
    /// </summary>
    public class ScatterChartService : IScatterChartServices
    {
        private readonly ChartViewScripting<ScatterChartView, ScatterPlotSettings> charts;

        public ScatterChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // The lambdas tell the shared helper where scatter views sit in the project, how to
            // read and write a view's active filter and plot settings, and how to set the
            // weighting flag. They also name the validator for new settings and give the factory
            // for a new view, which takes the document's fixed scatter view name and the requested
            // settings.
            charts = new(ws, mainSyncContext, p => p.ScatterChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.ScatterPlotSettings, (v, s) => v.ScatterPlotSettings = s,
                (s, w) => s.IsWeighted = w, ScatterPlotSettingsValidator.Instance,
                s => new ScatterChartView { ViewName = DipsDocumentViewModel.SCATTER_CHART_VIEW_NAME, ScatterPlotSettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<ScatterChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<ScatterChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing calls the same setter with a null filter, so it takes the same path as
        /// SetActiveDataFilter.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<ScatterChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        /// <summary>
        /// The project reference in the input is not read; the list comes from the helper alone.
        /// </summary>
        public Task<List<ProtoReference<ScatterChartView>>> GetScatterChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Only the settings are passed on; the new view's name comes from the factory given to the
        /// helper in the constructor.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<ScatterChartView>>> CreateScatterChartView(ProtoMemberFunction<ProtoReference<ProjStub>, ScatterPlotSettings> input) =>
            charts.CreateView(input.Input1);

        public Task CloseScatterChartView(ProtoMemberFunction<ProtoReference<ScatterChartView>> input) =>
            charts.CloseView(input.This);

        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<ScatterChartView>, bool> input) =>
            charts.SetIsWeighted(input.This, input.Input1);

        public Task<ValidatableResult> UpdateScatterPlotSettings(ProtoMemberFunction<ProtoReference<ScatterChartView>, ScatterPlotSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        public Task<ScatterPlotSettings> GetScatterPlotSettings(ProtoMemberFunction<ProtoReference<ScatterChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
