using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// Service contract for joint frequency chart views. Each view is addressed by a ProtoReference
    /// and belongs to the project it was created in, so the view list and create calls take the
    /// project stub while all other calls take the view reference. Every view starts with a default
    /// DataFilter that cannot be deleted. GetActiveDataFilter returns null when no filter is set or
    /// the set one was deleted, and ClearActiveDataFilter goes back to the default. Create and
    /// update return a ValidatableResult, so settings can be rejected without an exception, and
    /// callers should check the result before using the returned reference. When the chart is
    /// unweighted, entities with 0 weight are left out and weights are not counted in the
    /// frequencies.
    /// </summary>
    [Service]
    public interface IJointFrequencyChartServices
    {
        /// <summary>
        /// Returns the active <see cref="DataFilter"/> for the joint frequency chart view or <code>null</code> if there isn't an
        /// active filter or the defined active filter has been deleted.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// Use <see cref="ClearActiveDataFilter"/> if you want to use the default.
        /// </summary>
        /// <param name="input">A request to get the <see cref="DataFilter"/> for the given
        /// <see cref="JointFrequencyChartView"/></param>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input);

        /// <summary>
        /// Sets the active <see cref="DataFilter"/> for the joint frequency chart view.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// </summary>
        /// <param name="input">A request to set the <see cref="DataFilter"/> for the given <see cref="JointFrequencyChartView"/></param>
        Task SetActiveDataFilter(
            ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, ProtoReference<DataFilter>> input);

        /// <summary>
        /// Clears the active <see cref="DataFilter"/> for the joint frequency chart view. This allows the default
        /// <see cref="DataFilter"/> to be used.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted.
        /// Use this to get back to it after setting the active filter.
        /// </summary>
        /// <param name="input">A request to clear the <see cref="DataFilter"/> for the given
        /// <see cref="JointFrequencyChartView"/></param>
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input);
        
        /// <summary>
        /// Returns a list of Joint Frequency Chart View references for the given project.
        /// </summary>
        Task<List<ProtoReference<JointFrequencyChartView>>> GetJointFrequencyChartViewList(
            ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Creates a new Joint Frequency Chart View in the given project and then returns the reference for this new view.
        /// </summary>
        /// <param name="input">The project in which the new view should be added and the analysis settings that the
        /// new joint frequency chart should use.</param>
        Task<ValidatableResult<ProtoReference<JointFrequencyChartView>>> CreateJointFrequencyChartView(
            ProtoMemberFunction<ProtoReference<ProjStub>, JointFrequencyAnalysisSettings> input);

        /// <summary>
        /// Closes the Joint Frequency Chart View for the given view.
        /// </summary>
        /// <param name="input">The Joint Frequency Chart View to close.</param>
        Task CloseJointFrequencyChartView(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input);

        /// <summary>
        /// Sets whether the joint frequency chart for the given view should be weighted or not.
        /// </summary>
        /// <param name="input">The Joint Frequency Chart View and boolean that determines whether
        /// or not to weight chart. True, the charts are weighted. False, exclude entities with 0 weight and do not
        /// count entity weights in the plotted frequencies.</param>
        Task SetIsWeighted(ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, bool> input);
        
        /// <summary>
        /// Updates the analysis settings for the joint frequency chart.
        /// </summary>
        /// <param name="input">The Joint Frequency Chart View and the analysis settings to apply to the chart.</param>
        Task<ValidatableResult> UpdateJointFrequencyAnalysisSettings(
            ProtoMemberFunction<ProtoReference<JointFrequencyChartView>, JointFrequencyAnalysisSettings> input);

        /// <summary>
        /// Returns the analysis settings for the Joint Frequency Chart View.
        /// </summary>
        /// <param name="input">The Joint Frequency Chart View</param>
        Task<JointFrequencyAnalysisSettings> GetJointFrequencyAnalysisSettings(
            ProtoMemberFunction<ProtoReference<JointFrequencyChartView>> input);
    }
}
