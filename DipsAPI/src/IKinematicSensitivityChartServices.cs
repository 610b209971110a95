using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// The KinematicSensitivityChartServices service is intended to manage Kinematic Sensitivity Charts.
    /// </summary>
    [Service]
    public interface IKinematicSensitivityChartServices
    {
        /// <summary>
        /// Returns the active <see cref="DataFilter"/> for the Kinematic Sensitivity chart view or <code>null</code> if there isn't an active filter or the defined 
        /// active filter has been deleted.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// Use <see cref="ClearActiveDataFilter"/> if you want to use the default.
        /// </summary>
        /// <param name="input">A request to get the <see cref="DataFilter"/> for the given <see cref="KinematicSensitivityChartView"/></param>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input);

        /// <summary>
        /// Sets the active <see cref="DataFilter"/> for the Kinematic Sensitivity chart view.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted. 
        /// </summary>
        /// <param name="input">A request to set the <see cref="DataFilter"/> for the given <see cref="KinematicSensitivityChartView"/></param>
        Task SetActiveDataFilter(
            ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, ProtoReference<DataFilter>> input);

        /// <summary>
        /// Clears the active <see cref="DataFilter"/> for the Kinematic Sensitivity chart view. This allows the default <see cref="DataFilter"/> 
        /// to be used.<p/>
        /// NOTE: Every new view will have a default <see cref="DataFilter"/>. The default filter cannot be deleted.
        /// Use this to get back to it after setting the active filter.
        /// </summary>
        /// <param name="input">A request to clear the <see cref="DataFilter"/> for the given <see cref="KinematicSensitivityChartView"/></param>
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input);
        
        /// <summary>
        /// Returns a list of Kinematic Sensitivity Chart View references for the given project.
        /// </summary>
        Task<List<ProtoReference<KinematicSensitivityChartView>>> GetKinematicSensitivityChartViewList(
            ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Creates a new Kinematic Sensitivity Chart View in the project and returns the reference to this new view.
        /// </summary>
        /// <param name="input">The project to add the Kinematic Sensitivity Chart View to and the <see cref="KinematicSensitivitySettings"/>
        /// to use when creating the new view.</param>
        Task<ValidatableResult<ProtoReference<KinematicSensitivityChartView>>> CreateKinematicSensitivityChartView(
            ProtoMemberFunction<ProtoReference<ProjStub>, KinematicSensitivitySettings> input);

        /// <summary>
        /// Closes the Kinematic Sensitivity Chart View for the given view.
        /// </summary>
        /// <param name="input">The Kinematic Sensitivity Chart View to close.</param>
        Task CloseKinematicSensitivityChartView(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input);

        /// <summary>
        /// Sets whether the Kinematic Sensitivity chart for the given view should be weighted or not.
        /// </summary>
        /// <param name="input">The Kinematic Sensitivity Chart View and boolean that determines whether
        /// or not to weight chart. True, the charts are weighted. False, exclude entities with 0 weight and do not
        /// count entity weights in the plotted frequencies.</param>
        Task SetIsWeighted(ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, bool> input);
        
        /// <summary>
        /// Updates the sensitivity settings for the Kinematic Sensitivity chart.
        /// </summary>
        /// <param name="input">The Kinematic Sensitivity Chart View and the sensitivity settings to apply to the chart.</param>
        Task<ValidatableResult> UpdateKinematicSensitivitySettings(
            ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>, KinematicSensitivitySettings> input);

        /// <summary>
        /// Returns the sensitivity settings for the Kinematic Sensitivity Chart View.
        /// </summary>
        /// <param name="input">The Kinematic Sensitivity Chart View.</param>
        Task<KinematicSensitivitySettings> GetKinematicSensitivitySettings(
            ProtoMemberFunction<ProtoReference<KinematicSensitivityChartView>> input);
    }
}
