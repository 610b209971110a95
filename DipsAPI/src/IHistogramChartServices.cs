using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// The HistogramChartServices service is intended to manage histogram charts.
    /// </summary>
    [Service]
    public interface IHistogramChartServices
    {
        /// <summary>
        /// Returns the active <see cref="DataFilter"/> for the histogram chart view or <code>null</code> if there isn't an active filter or the defined 
        /// active filter has been deleted.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// Use <see cref="ClearActiveDataFilter"/> if you want to use the default.
        /// </summary>
        /// <param name="input">A request to get the <see cref="DataFilter"/> for the given <see cref="HistogramChartView"/></param>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<HistogramChartView>> input);

        /// <summary>
        /// Sets the active <see cref="DataFilter"/> for the histogram chart view.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// </summary>
        /// <param name="input">A request to set the <see cref="DataFilter"/> for the given <see cref="HistogramChartView"/></param>
        Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<HistogramChartView>, ProtoReference<DataFilter>> input);

        /// <summary>
        /// Clears the active <see cref="DataFilter"/> for the histogram chart view. This allows the default <see cref="DataFilter"/> 
        /// to be used.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted.
        /// Use this to get back to it after setting the active filter.
        /// </summary>
        /// <param name="input">A request to clear the <see cref="DataFilter"/> for the given <see cref="HistogramChartView"/></param>
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<HistogramChartView>> input);
        
        /// <summary>
        /// Returns a list of <see cref="HistogramChartView"/> references for the given project.
        /// </summary>
        /// <param name="input">The project to get the list of <see cref="HistogramChartView"/> references from.
        /// </param>
        Task<List<ProtoReference<HistogramChartView>>> GetHistogramChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input);
        
        /// <summary>
        /// Creates a new Histogram Chart View in the project and returns the reference to the new view.
        /// </summary>
        /// <param name="input">The project to add the histogram chart view to and the
        /// <see cref="HistogramPlotSettings"/> to use for the histogram plot.
        /// </param>
        Task<ValidatableResult<ProtoReference<HistogramChartView>>>
            CreateHistogramChartView(ProtoMemberFunction<ProtoReference<ProjStub>, HistogramPlotSettings> input);
        
        /// <summary>
        /// Closes the histogram chart view from the view and cleans up entities when need be.
        /// </summary>
        /// <param name="input">The histogram chart view to close.</param>
        Task CloseHistogramChartView(ProtoMemberFunction<ProtoReference<HistogramChartView>> input);

        /// <summary>
        /// Sets whether the charts for the histogram view should be weighted or not.
        /// </summary>
        /// <param name="input">The histogram chart view to update and the boolean that defines whether
        /// or not to weight the chart. True, the charts are weighted. False, exclude entities with 0 weight and do not
        /// count entity weights in the plotted frequencies.</param>
        Task SetIsWeighted(ProtoMemberFunction<ProtoReference<HistogramChartView>, bool> input);
        
        /// <summary>
        /// Updates the histogram plot settings for the histogram chart view.
        /// </summary>
        /// <param name="input">The histogram chart view to update with the new HistogramPlotSettings.</param>
        Task<ValidatableResult>
            UpdateHistogramPlotSettings(ProtoMemberFunction<ProtoReference<HistogramChartView>, HistogramPlotSettings> input);

        /// <summary>
        /// Gets the plot settings for a histogram chart view
        /// </summary>
        /// <param name="input">The histogram chart view of interest.</param>
        Task<HistogramPlotSettings> GetHistogramPlotSettings(ProtoMemberFunction<ProtoReference<HistogramChartView>> input);
    }
}
