/*
 * Maps the qualitative/quantitative chart scripting contract onto the shared chart helper. The
 * helper gets lambdas for the project's view set, each view's active filter, its analysis settings
 * and the IsWeighted flag in them. Each contract method unpacks the view reference from This and
 * any value from Input1 and forwards it. ChartType is set only when the factory lambda builds a
 * view; no call here reads or changes it afterwards.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the qualitative/quantitative chart views of the active project, opened,
    /// changed and closed as the Qualitative/Quantitative chart command and the chart's own settings
    /// do it. A new view is a bar chart, the type that command's dialog starts with.
    /// </summary>
    public class QualitativeQuantitativeChartService : IQualitativeQuantitativeChartServices
    {
        /// <summary>
        /// Built once in the constructor and shared by every contract method.
        /// </summary>
        private readonly ChartViewScripting<QualitativeQuantitativeChartView, QualitativeQuantitativeAnalysisSettings> charts;

        public QualitativeQuantitativeChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            // Settings passed to create and update go to the helper with
            // ChartQualitativeQuantitativeAnalysisSettingsValidator. The factory sets the view
            // name, the caller's settings and the chart type in one initializer.
            charts = new(ws, mainSyncContext, p => p.QualitativeQuantitativeChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.QualitativeQuantitativeAnalysisSettings, (v, s) => v.QualitativeQuantitativeAnalysisSettings = s,
                (s, w) => s.IsWeighted = w, ChartQualitativeQuantitativeAnalysisSettingsValidator.Instance,
                s => new QualitativeQuantitativeChartView { ViewName = DipsDocumentViewModel.QUALITATIVE_QUANTITATIVE_CHART_VIEW_NAME, QualitativeQuantitativeAnalysisSettings = s, ChartType = eQualitativeQuantitativeChartType.Bar });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing sends null through the filter setter; the ! does not keep null out of
        /// ActiveFilter.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        /// <summary>
        /// The project reference in the argument is not read.
        /// </summary>
        public Task<List<ProtoReference<QualitativeQuantitativeChartView>>> GetQualitativeQuantitativeChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Only the settings in Input1 are forwarded; the chart type of the new view comes from the
        /// factory, not from the caller.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<QualitativeQuantitativeChartView>>> CreateQualitativeQuantitativeChartView(ProtoMemberFunction<ProtoReference<ProjStub>, QualitativeQuantitativeAnalysisSettings> input) =>
            charts.CreateView(input.Input1);

        public Task CloseQualitativeQuantitativeChartView(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// Changes only IsWeighted. UpdateQualitativeQuantitativeAnalysisSettings assigns a whole
        /// new settings object, and neither call touches ChartType.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>, bool> input) =>
            charts.SetIsWeighted(input.This, input.Input1);

        public Task<ValidatableResult> UpdateQualitativeQuantitativeAnalysisSettings(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>, QualitativeQuantitativeAnalysisSettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        public Task<QualitativeQuantitativeAnalysisSettings> GetQualitativeQuantitativeAnalysisSettings(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
