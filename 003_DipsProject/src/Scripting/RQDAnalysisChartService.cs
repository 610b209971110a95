using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the RQD analysis charts of the active project, opened and closed
    /// as the Jointing RQD command and the view's close do.
    /// </summary>
    public class RQDAnalysisChartService : IRQDAnalysisChartServices
    {
        private readonly TraverseChartServiceHelper<RQDAnalysisChartView, RQDAnalysisSettings> charts;

        public RQDAnalysisChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            charts = new(ws, mainSyncContext, p => p.RQDAnalysisChartViews,
                settings => new RQDAnalysisChartView { ViewName = DipsDocumentViewModel.RQD_CHART_VIEW_NAME, RQDAnalysisSettings = settings },
                x => x.ActiveFilter, (x, filter) => x.ActiveFilter = filter!,
                x => x.RQDAnalysisSettings, (x, settings) => x.RQDAnalysisSettings = settings,
                RQDAnalysisSettingsValidator.Instance);
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input)
            => Task.FromResult(charts.GetActiveFilter(input.This)!);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>, ProtoReference<DataFilter>> input)
        {
            charts.SetActiveFilter(input.This, input.Input1);
            return Task.CompletedTask;
        }

        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input)
        {
            charts.SetActiveFilter(input.This, null);
            return Task.CompletedTask;
        }

        public Task<List<ProtoReference<RQDAnalysisChartView>>> GetRQDAnalysisChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input)
            => Task.FromResult(charts.List());

        public Task<ValidatableResult<ProtoReference<RQDAnalysisChartView>>> CreateRQDAnalysisChartView(ProtoMemberFunction<ProtoReference<ProjStub>, RQDAnalysisSettings> input)
            => Task.FromResult(charts.Create(input.Input1));

        public Task CloseRQDAnalysisChartView(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input)
        {
            charts.Close(input.This);
            return Task.CompletedTask;
        }

        public Task<ValidatableResult> UpdateRQDAnalysisSettings(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>, RQDAnalysisSettings> input)
            => Task.FromResult(charts.UpdateSettings(input.This, input.Input1));

        public Task<RQDAnalysisSettings> GetRQDAnalysisSettings(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input)
            => Task.FromResult(charts.GetSettings(input.This)!);
    }
}
