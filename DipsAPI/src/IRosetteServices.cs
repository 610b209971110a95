/*
 * Declares the gRPC contract for rosette views: listing, creating and closing them for a project
 * stub, setting their data filter, display options and settings, and managing annotation tools of
 * eight kinds. Every method is asynchronous and takes one ProtoMemberFunction input whose first
 * type argument is the reference the call acts on; the two-argument form also carries a value such
 * as a bool, settings or tool info. The list and create calls return RosetteView references, which
 * the view-level methods then take. The tool list and add calls return tool references, which the
 * delete, update and visibility calls take. SetRosetteSettings, SetProjectionMode and each add and
 * update call return a ValidatableResult; the other setters return a bare Task.
 */
using AppAPI;
using LDViewport;
using ProtoBuf;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DipsAPI
{
    /// <summary>
    /// The [Service] attribute exposes the interface through protobuf-net.Grpc code-first, so each
    /// method becomes an RPC whose input and output types must be serializable by protobuf-net.
    /// </summary>
    [Service]
    public interface IRosetteServices
    {
        /// <summary>
        /// Starts from a project stub reference and yields one reference per rosette view; these
        /// references are the handles the view-level methods below expect.
        /// </summary>
        Task<List<ProtoReference<RosetteView>>> GetRosetteViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input);
        /// <summary>
        /// Returns a bare reference rather than a ValidatableResult, unlike CreateScatterChartView,
        /// and takes nothing beyond the project stub.
        /// </summary>
        Task<ProtoReference<RosetteView>> CreateRosetteView(ProtoMemberFunction<ProtoReference<ProjStub>> input);
        /// <summary>
        /// Takes a view reference obtained from the list or create call and returns no result.
        /// </summary>
        Task CloseRosetteView(ProtoMemberFunction<ProtoReference<RosetteView>> input);

        /// <summary>
        /// The filter calls form a get, set and clear trio keyed by the view; the set call pairs
        /// the view with a DataFilter reference, while clear needs only the view.
        /// </summary>
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<RosetteView>, ProtoReference<DataFilter>> input);
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<RosetteView>> input);

        /// <summary>
        /// Both toggles pair the view with a bool and return no result.
        /// </summary>
        Task SetLegendVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetIsWeighted(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);

        /// <summary>
        /// Unlike the bool toggles, settings and projection mode come back as a ValidatableResult,
        /// so the caller gets a result to inspect.
        /// </summary>
        Task<ValidatableResult> SetRosetteSettings(ProtoMemberFunction<ProtoReference<RosetteView>, RosetteSettings> input);
        Task<ValidatableResult> SetProjectionMode(ProtoMemberFunction<ProtoReference<RosetteView>, StereonetProjectionMode> input);

        /// <summary>
        /// This is the group-level switch for user planes; single entries are toggled through the
        /// PlaneEntityVisibility references from GetUserPlaneEntityVisibilityList.
        /// </summary>
        Task SetUserPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);

        /// <summary>
        /// The first switch is named for tools in general; each one after it names one tool kind,
        /// one for each of the eight tool families declared below.
        /// </summary>
        Task SetToolsEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetTextToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetArrowToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetPolylineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetPolygonToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetRectangleToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetEllipseToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);
        Task SetTrendLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input);


        /// <summary>
        /// Returns one reference per user plane entry of the view; these feed
        /// SetRosetteUserPlaneEntityVisibility, which takes the entry rather than the view.
        /// </summary>
        Task<List<ProtoReference<PlaneEntityVisibility>>> GetUserPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task SetRosetteUserPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, bool> input);

        /// <summary>
        /// Each tool family follows the same five-call pattern: list and add take the view, while
        /// delete, update and visibility take a tool reference returned by list or add.
        /// </summary>
        Task<List<ProtoReference<TextToolEntityInfo>>> GetRosetteTextToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        /// <summary>
        /// The ValidatableResult wraps the new tool's reference, which is the handle the later
        /// delete, update and visibility calls need.
        /// </summary>
        Task<ValidatableResult<ProtoReference<TextToolEntityInfo>>> AddRosetteTextTool(ProtoMemberFunction<ProtoReference<RosetteView>, TextToolEntityInfo> input);
        Task DeleteRosetteTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>> input);
        /// <summary>
        /// Update pairs the existing tool reference with a whole TextToolEntityInfo value and
        /// reports through a ValidatableResult with no payload.
        /// </summary>
        Task<ValidatableResult> UpdateRosetteTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, TextToolEntityInfo> input);
        Task SetRosetteTextToolVisibility(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, bool> input);

        /// <summary>
        /// Arrow tools have the same shape as text tools, with each call typed to
        /// ArrowToolEntityInfo.
        /// </summary>
        Task<List<ProtoReference<ArrowToolEntityInfo>>> GetRosetteArrowToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<ArrowToolEntityInfo>>> AddRosetteArrowTool(ProtoMemberFunction<ProtoReference<RosetteView>, ArrowToolEntityInfo> input);
        Task DeleteRosetteArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosetteArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, ArrowToolEntityInfo> input);
        Task SetRosetteArrowToolVisibility(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, bool> input);

        /// <summary>
        /// The line, polyline, polygon, rectangle and ellipse families repeat the text-tool pattern
        /// and change only the info type.
        /// </summary>
        Task<List<ProtoReference<LineToolEntityInfo>>> GetRosetteLineToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<LineToolEntityInfo>>> AddRosetteLineTool(ProtoMemberFunction<ProtoReference<RosetteView>, LineToolEntityInfo> input);
        Task DeleteRosetteLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosetteLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, LineToolEntityInfo> input);
        Task SetRosetteLineToolVisibility(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, bool> input);

        Task<List<ProtoReference<PolylineToolEntityInfo>>> GetRosettePolylineToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<PolylineToolEntityInfo>>> AddRosettePolylineTool(ProtoMemberFunction<ProtoReference<RosetteView>, PolylineToolEntityInfo> input);
        Task DeleteRosettePolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosettePolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, PolylineToolEntityInfo> input);
        Task SetRosettePolylineToolVisibility(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, bool> input);

        Task<List<ProtoReference<PolygonToolEntityInfo>>> GetRosettePolygonToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<PolygonToolEntityInfo>>> AddRosettePolygonTool(ProtoMemberFunction<ProtoReference<RosetteView>, PolygonToolEntityInfo> input);
        Task DeleteRosettePolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosettePolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, PolygonToolEntityInfo> input);
        Task SetRosettePolygonToolVisibility(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, bool> input);

        Task<List<ProtoReference<RectangleToolEntityInfo>>> GetRosetteRectangleToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<RectangleToolEntityInfo>>> AddRosetteRectangleTool(ProtoMemberFunction<ProtoReference<RosetteView>, RectangleToolEntityInfo> input);
        Task DeleteRosetteRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosetteRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, RectangleToolEntityInfo> input);
        Task SetRosetteRectangleToolVisibility(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, bool> input);

        Task<List<ProtoReference<EllipseToolEntityInfo>>> GetRosetteEllipseToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<EllipseToolEntityInfo>>> AddRosetteEllipseTool(ProtoMemberFunction<ProtoReference<RosetteView>, EllipseToolEntityInfo> input);
        Task DeleteRosetteEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosetteEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, EllipseToolEntityInfo> input);
        Task SetRosetteEllipseToolVisibility(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, bool> input);

        /// <summary>
        /// Trend-line tools complete the eight families that match the per-kind group switches
        /// above.
        /// </summary>
        Task<List<ProtoReference<TrendLineToolEntityInfo>>> GetRosetteTrendLineToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input);
        Task<ValidatableResult<ProtoReference<TrendLineToolEntityInfo>>> AddRosetteTrendLineTool(ProtoMemberFunction<ProtoReference<RosetteView>, TrendLineToolEntityInfo> input);
        Task DeleteRosetteTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>> input);
        Task<ValidatableResult> UpdateRosetteTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, TrendLineToolEntityInfo> input);
        /// <summary>
        /// This toggles one trend-line tool and is separate from
        /// SetTrendLineToolEntityGroupVisibility, which is keyed by the view.
        /// </summary>
        Task SetRosetteTrendLineToolVisibility(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, bool> input);
    }
}
