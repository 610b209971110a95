using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// Service contract for qualitative quantitative chart views. List and create are addressed by
    /// project; filter, weighting, settings and close are addressed by the view reference. Every
    /// new view gets a default DataFilter that cannot be deleted. GetActiveDataFilter returns null
    /// both when no filter was set and when the set filter was later deleted, so a null result does
    /// not mean the view is unfiltered by the default; ClearActiveDataFilter is the way back to the
    /// default. SetIsWeighted false leaves out entities with 0 weight and ignores weights in the
    /// plotted frequencies. Create and update return a ValidatableResult, so
    /// QualitativeQuantitativeAnalysisSettings that fail validation come back as a failed result
    /// instead of an exception. Callers must check it before using the returned view reference. Get
    /// returns the settings currently held by the view, which makes it the starting point for a
    /// read-modify-update cycle.
    /// </summary>
    [Service]
    public interface IQualitativeQuantitativeChartServices
    {
        /// <summary>
        /// Returns the active <see cref="DataFilter"/> for the qualitative quantitative chart view or <code>null</code> if there isn't an active filter or the defined 
        /// active filter has been deleted.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// Use <see cref="ClearActiveDataFilter"/> if you want to use the default.
        /// </summary>
        /// <param name="input">A request to get the <see cref="DataFilter"/> for the given <see cref="QualitativeQuantitativeChartView"/></param>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input);

        /// <summary>
        /// Sets the active <see cref="DataFilter"/> for the qualitative quantitative chart view.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// </summary>
        /// <param name="input">A request to set the <see cref="DataFilter"/> for the given <see cref="QualitativeQuantitativeChartView"/></param>
        Task SetActiveDataFilter(
            ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>, ProtoReference<DataFilter>> input);

        /// <summary>
        /// Clears the active <see cref="DataFilter"/> for the qualitative quantitative chart view. This allows the default <see cref="DataFilter"/> 
        /// to be used.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted.
        /// Use this to get back to it after setting the active filter.
        /// </summary>
        /// <param name="input">A request to clear the <see cref="DataFilter"/> for the given <see cref="QualitativeQuantitativeChartView"/></param>
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input);
        
        /// <summary>
        /// Returns a list of Qualitative Quantitative Chart View references for the given project.
        /// </summary>
        Task<List<ProtoReference<QualitativeQuantitativeChartView>>> GetQualitativeQuantitativeChartViewList(
            ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Creates a new Qualitative Quantitative Chart View in the project and returns the reference to this new view.
        /// </summary>
        /// <param name="input">The project to add the Qualitative Quantitative Chart View to
        /// and the <see cref="QualitativeQuantitativeAnalysisSettings"/> needed to process this view.</param>
        Task<ValidatableResult<ProtoReference<QualitativeQuantitativeChartView>>> CreateQualitativeQuantitativeChartView(
            ProtoMemberFunction<ProtoReference<ProjStub>, QualitativeQuantitativeAnalysisSettings> input);

        /// <summary>
        /// Closes the Qualitative Quantitative Chart View for the given view.
        /// </summary>
        /// <param name="input">The Qualitative Quantitative Chart View to close.</param>
        Task CloseQualitativeQuantitativeChartView(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input);

        /// <summary>
        /// Sets whether the qualitative quantitative chart for the given view should be weighted or not.
        /// </summary>
        /// <param name="input">The Qualitative Quantitative Chart View and the boolean that determines whether
        /// or not to weight chart. True, the charts are weighted. False, exclude entities with 0 weight and do not
        /// count entity weights in the plotted frequencies.</param>
        Task SetIsWeighted(ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>, bool> input);
        
        /// <summary>
        /// Updates the analysis settings for the qualitative quantitative chart.
        /// </summary>
        /// <param name="input">The Qualitative Quantitative Chart View and the analysis settings to apply to the chart.</param>
        Task<ValidatableResult> UpdateQualitativeQuantitativeAnalysisSettings(
            ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>, QualitativeQuantitativeAnalysisSettings> input);

        /// <summary>
        /// Returns the analysis settings for the Qualitative Quantitative Chart View.
        /// </summary>
        /// <param name="input">The Qualitative Quantitative Chart View.</param>
        Task<QualitativeQuantitativeAnalysisSettings> GetQualitativeQuantitativeAnalysisSettings(
            ProtoMemberFunction<ProtoReference<QualitativeQuantitativeChartView>> input);
    }
}
