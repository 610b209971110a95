using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// Service contract for RQD analysis chart views. List and create take the project stub, and
    /// the other calls take the view reference. The contract has no SetIsWeighted call. Closing a
    /// view also removes the hidden entities tied to it, so a reference should not be used after
    /// CloseRQDAnalysisChartView. Every view has a default DataFilter that cannot be deleted. A
    /// null active filter means none is set or the set one was deleted. Create and update return a
    /// ValidatableResult, so invalid RQDAnalysisSettings come back as a failed result that callers
    /// must check.
    /// </summary>
    [Service]
    public interface IRQDAnalysisChartServices
    {
        /// <summary>
        /// Returns the active <see cref="DataFilter"/> for the RQD analysis chart view or <code>null</code> if there isn't an active filter or the defined 
        /// active filter has been deleted.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// Use <see cref="ClearActiveDataFilter"/> if you want to use the default.
        /// </summary>
        /// <param name="input">A request to get the <see cref="DataFilter"/> for the given
        /// <see cref="RQDAnalysisChartView"/></param>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input);

        /// <summary>
        /// Sets the active <see cref="DataFilter"/> for the RQD analysis chart view.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// </summary>
        /// <param name="input">A request to set the <see cref="DataFilter"/> for the given <see cref="RQDAnalysisChartView"/></param>
        Task SetActiveDataFilter(
            ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>, ProtoReference<DataFilter>> input);

        /// <summary>
        /// Clears the active <see cref="DataFilter"/> for the RQD analysis chart view. This allows the default
        /// <see cref="DataFilter"/> to be used.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted.
        /// Use this to get back to it after setting the active filter.
        /// </summary>
        /// <param name="input">A request to clear the <see cref="DataFilter"/> for the given
        /// <see cref="RQDAnalysisChartView"/></param>
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input);
        /// <summary>
        /// Returns a list of RQD Analysis Chart View references for the given project.
        /// </summary>
        Task<List<ProtoReference<RQDAnalysisChartView>>> GetRQDAnalysisChartViewList(
            ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Creates a new RQD Analysis Chart View in the project and returns a reference to the newly added RQD Analysis
        /// Chart View.
        /// </summary>
        Task<ValidatableResult<ProtoReference<RQDAnalysisChartView>>> CreateRQDAnalysisChartView(
            ProtoMemberFunction<ProtoReference<ProjStub>, RQDAnalysisSettings> input);

        /// <summary>
        /// Closes the RQD Analysis Chart View and removes any hidden entities that were associated with
        /// this view. This method is typically called when the view is closed in the front end.
        /// </summary>
        Task CloseRQDAnalysisChartView(ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input);

        /// <summary>
        /// Updates the analysis settings for the RQD Analysis Chart view.
        /// </summary>
        Task<ValidatableResult> UpdateRQDAnalysisSettings(
            ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>, RQDAnalysisSettings> input);

        /// <summary>
        /// Returns the analysis settings for the given RQD analysis chart.
        /// </summary>
        Task<RQDAnalysisSettings> GetRQDAnalysisSettings(
            ProtoMemberFunction<ProtoReference<RQDAnalysisChartView>> input);
    }
}
