using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// Service contract for joint spacing chart views, in the same shape as the other chart
    /// services: list and create take the project, and the rest take the view reference. It differs
    /// in having no SetIsWeighted call, so weighting for these charts cannot be switched through
    /// this contract. Every view starts with a default DataFilter that cannot be deleted. A null
    /// active filter means none is set or the set one was deleted, and ClearActiveDataFilter goes
    /// back to the default. Create and update return a ValidatableResult, so invalid
    /// JointSpacingAnalysisSettings come back as a failed result that callers must check.
    /// </summary>
    [Service]
    public interface IJointSpacingChartServices
    {
        /// <summary>
        /// Returns the active <see cref="DataFilter"/> for the joint spacing chart view or <code>null</code> if there isn't an
        /// active filter or the defined active filter has been deleted.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// Use <see cref="ClearActiveDataFilter"/> if you want to use the default.
        /// </summary>
        /// <param name="input">A request to get the <see cref="DataFilter"/> for the given
        /// <see cref="JointSpacingChartView"/></param>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input);

        /// <summary>
        /// Sets the active <see cref="DataFilter"/> for the joint spacing chart view.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// </summary>
        /// <param name="input">A request to set the <see cref="DataFilter"/> for the given <see cref="JointSpacingChartView"/></param>
        Task SetActiveDataFilter(
            ProtoMemberFunction<ProtoReference<JointSpacingChartView>, ProtoReference<DataFilter>> input);

        /// <summary>
        /// Clears the active <see cref="DataFilter"/> for the joint spacing chart view. This allows the default
        /// <see cref="DataFilter"/> to be used.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted.
        /// Use this to get back to it after setting the active filter.
        /// </summary>
        /// <param name="input">A request to clear the <see cref="DataFilter"/> for the given
        /// <see cref="JointSpacingChartView"/></param>
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input);
        
        /// <summary>
        /// Returns a list of Joint Spacing Chart View references for the given project.
        /// </summary>
        Task<List<ProtoReference<JointSpacingChartView>>> GetJointSpacingChartViewList(
            ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Creates a new Joint Spacing Chart View in the project and returns the reference to the newly created
        /// Joint Spacing Chart View
        /// </summary>
        /// <param name="input">The project to create the Joint Spacing Chart View in and the
        /// <see cref="JointSpacingAnalysisSettings"/> that will be used by the chart.</param>
        Task<ValidatableResult<ProtoReference<JointSpacingChartView>>> CreateJointSpacingChartView(
            ProtoMemberFunction<ProtoReference<ProjStub>, JointSpacingAnalysisSettings> input);

        /// <summary>
        /// Closes the Joint Spacing Chart View for the given view.
        /// </summary>
        /// <param name="input">The Joint Spacing Chart View to close.</param>
        Task CloseJointSpacingChartView(ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input);

        /// <summary>
        /// Updates the analysis settings for the joint spacing chart.
        /// </summary>
        /// <param name="input">The Joint Spacing Chart View and the analysis settings to apply to the chart</param>
        Task<ValidatableResult> UpdateJointSpacingAnalysisSettings(
            ProtoMemberFunction<ProtoReference<JointSpacingChartView>, JointSpacingAnalysisSettings> input);

        /// <summary>
        /// Returns the analysis settings for the Joint Spacing Chart View.
        /// </summary>
        /// <param name="input">The Joint Spacing Chart View.</param>
        Task<JointSpacingAnalysisSettings> GetJointSpacingAnalysisSettings(
            ProtoMemberFunction<ProtoReference<JointSpacingChartView>> input);
    }
}
