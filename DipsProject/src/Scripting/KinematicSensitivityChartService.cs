/*
 * Maps the kinematic sensitivity chart scripting contract onto the shared chart helper. The helper
 * is wired with lambdas for the project's sensitivity view set, each view's active filter, its
 * sensitivity settings, and the IsWeighted flag inside those settings. Each contract method takes
 * the view reference from This and any value from Input1 and forwards to the helper. Any lookup,
 * validation or threading happens there rather than in this class.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the kinematic sensitivity chart views of the active project, opened, changed
    /// and closed as the Kinematic Sensitivity command and the chart's own settings do it.
    /// </summary>
    public class KinematicSensitivityChartService : IKinematicSensitivityChartServices
    {
        /// <summary>
        /// Built once in the constructor; every contract method forwards to it.
        /// </summary>
        private readonly ChartViewScripting<KinematicSensitivityChartView, KinematicSensitivitySettings> charts;

        /// <summary>
        /// A real weighting lambda is passed here, writing IsWeighted on the settings object the
        /// helper gives it, which SetIsWeighted below reaches. New views get the kinematic
        /// sensitivity view name and the caller's settings, checked with the sensitivity settings
        /// validator.
        /// </summary>
        public KinematicSensitivityChartService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            charts = new(ws, mainSyncContext, p => p.KinematicSensitivityChartViews,
                v => v.ActiveFilter, (v, f) => v.ActiveFilter = f!,
                v => v.KinematicSensitivitySettings, (v, s) => v.KinematicSensitivitySettings = s,
                (s, w) => s.IsWeighted = w, KinematicSensitivitySettingsValidator.Instance,
                s => new KinematicSensitivityChartView { ViewName = DipsDocumentViewModel.KINEMATIC_SENSITIVITY_CHART_VIEW_NAME, KinematicSensitivitySettings = s });
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input) =>
            charts.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, ProtoReference<DataFilter>> input) =>
            charts.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Clearing passes null to the filter setter; the ! only suppresses the nullable warning,
        /// so ActiveFilter becomes null.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input) =>
            charts.SetActiveDataFilter(input.This, null);

        /// <summary>
        /// The project reference in the argument is not read.
        /// </summary>
        public Task<List<ProtoReference<KinematicSensitivityChartView>>> GetKinematicSensitivityChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            charts.GetViewList();

        /// <summary>
        /// Only the settings in Input1 are forwarded; the project reference is ignored.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<KinematicSensitivityChartView>>> CreateKinematicSensitivityChartView(ProtoMemberFunction<ProtoReference<ProjStub>, KinematicSensitivitySettings> input) =>
            charts.CreateView(input.Input1);

        public Task CloseKinematicSensitivityChartView(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input) =>
            charts.CloseView(input.This);

        /// <summary>
        /// Changes just the weighting flag. UpdateKinematicSensitivitySettings replaces the whole
        /// settings object.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, bool> input) =>
            charts.SetIsWeighted(input.This, input.Input1);

        public Task<ValidatableResult> UpdateKinematicSensitivitySettings(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, KinematicSensitivitySettings> input) =>
            charts.UpdateSettings(input.This, input.Input1);

        public Task<KinematicSensitivitySettings> GetKinematicSensitivitySettings(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input) =>
            charts.GetSettings(input.This);
    }
}
