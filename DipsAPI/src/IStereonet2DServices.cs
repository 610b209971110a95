/*
 * Declares the remote contract for driving 2D stereonet views in a Dips project. A client first
 * obtains a view reference from GetStereonet2DViewList or CreateStereonet2DView, both of which
 * take a project reference. That view reference then goes into the visibility, option and setting
 * calls, and into the list calls that return references to per-item entities and tools. Every call
 * wraps its arguments in a ProtoMemberFunction: the first type argument is the reference to the
 * object being acted on, and the second, when present, is the value to apply. Setters that take
 * structured options return a ValidatableResult, while boolean and enum setters return a bare
 * Task.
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
	/// The protobuf-net.Grpc Service attribute makes this interface a code-first gRPC contract. By
	/// default, each method name becomes the operation name clients call, so renaming or re-typing
	/// a method changes the wire contract rather than just the C# API.
	/// </summary>
	[Service]
	public interface IStereonet2DServices
	{
		#region Document Manipulation
		/// <summary>
		/// Returns references to the views of the given project, not the view data itself. Every
		/// other operation in this interface accepts these references, or ones obtained through
		/// them, as its target.
		/// </summary>
		Task<List<ProtoReference<Stereonet2DView>>> GetStereonet2DViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input);
		/// <summary>
		/// The returned reference is the handle for the new view. A caller must keep it, or fetch
		/// it again through GetStereonet2DViewList, to configure or close the view.
		/// </summary>
		Task<ProtoReference<Stereonet2DView>> CreateStereonet2DView(ProtoMemberFunction<ProtoReference<ProjStub>> input);
		/// <summary>
		/// Takes only the view reference and returns no value. Other calls that name this view are
		/// not guarded against its being closed by anything in this contract.
		/// </summary>
		Task CloseStereonet2DView(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		/// <summary>
		/// Reads the filter currently applied to the view as a reference, which can be passed back
		/// to SetActiveDataFilter on this or another view.
		/// </summary>
		Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		/// <summary>
		/// Two-argument form: the first reference selects the view and the second selects the data
		/// filter to make active on it.
		/// </summary>
		Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ProtoReference<DataFilter>> input);
		/// <summary>
		/// Removing the filter is its own operation rather than a Set call with a special argument,
		/// so callers switch between filtered and unfiltered state with these two calls.
		/// </summary>
		Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		/// <summary>
		/// The bool is the requested visibility. Like the other whole-entity toggles that follow,
		/// this returns no validation result, so there is no per-call outcome to inspect beyond the
		/// task completing.
		/// </summary>
		Task SetPoleEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetIntersectionEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetContourEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetKinematicAnalysisEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetGlobalMeanPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetGlobalBestFitPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetStereonetOverlayEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		/// <summary>
		/// Group toggles apply to a whole category on the view. Individual members of a group are
		/// reached through the list calls further down and shown or hidden one by one with the
		/// per-item setters taking their own references.
		/// </summary>
		Task SetSetWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetMeanSetPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetUserPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetTraverseEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetFoldWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetBestFitFoldPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		/// <summary>
		/// Switches the tools category as a whole; the per-kind tool groups below toggle one kind
		/// of annotation or calculator tool each.
		/// </summary>
		Task SetToolsEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetTextToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetArrowToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetPolylineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetPolygonToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetRectangleToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetEllipseToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetConeToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetTrendLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetPitchGridToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetMeasureAngleToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetLineIntersectionCalculatorToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetPlaneIntersectionCalculatorToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		/// <summary>
		/// Structured option setters return a ValidatableResult instead of a bare Task, so a caller
		/// should check it to learn whether the options were accepted for the view.
		/// </summary>
		Task<ValidatableResult> SetPoleEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PoleEntityOptions> input);
		/// <summary>
		/// Symbolic settings go through the same validated path as the entity options, so a
		/// rejected value is reported in the result rather than only as a failed call.
		/// </summary>
		Task<ValidatableResult> SetSymbolicSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, SymbolicSettings> input);
		/// <summary>
		/// Intersection display options are validated; the kind of intersection itself is set
		/// separately through SetIntersectionType as an enum with no validation result.
		/// </summary>
		Task<ValidatableResult> SetIntersectionEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, IntersectionOptions> input);
		Task SetIntersectionType(ProtoMemberFunction<ProtoReference<Stereonet2DView>, eIntersectionType> input);
		/// <summary>
		/// Set-versus-set configuration is a structured value and is therefore validated like the
		/// other option objects.
		/// </summary>
		Task<ValidatableResult> SetSetVersusSet(ProtoMemberFunction<ProtoReference<Stereonet2DView>, SetVersusSet> input);
		Task<ValidatableResult> SetContourEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourEntityVisibility> input);
		/// <summary>
		/// Pole and intersection density settings share the VectorDensityContourSettings type. The
		/// operation name, not the payload, decides which of the two the value is stored against.
		/// </summary>
		Task<ValidatableResult> SetPoleVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, VectorDensityContourSettings> input);
		Task<ValidatableResult> SetIntersectionVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, VectorDensityContourSettings> input);
		/// <summary>
		/// Quantitative contours take their own settings type, distinct from the vector density
		/// settings used for poles and intersections.
		/// </summary>
		Task<ValidatableResult> SetQuantitativeContourSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, QuantitativeContourSettings> input);
		/// <summary>
		/// Chooses the contour type through an enum; like other enum setters it returns no
		/// validation result.
		/// </summary>
		Task SetContourType(ProtoMemberFunction<ProtoReference<Stereonet2DView>, eContourType> input);
		/// <summary>
		/// The same ContourOptions type serves pole, intersection and quantitative contours, so a
		/// client can build one options value and apply it to any of the three operations.
		/// </summary>
		Task<ValidatableResult> SetPoleVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourOptions> input);
		Task<ValidatableResult> SetIntersectionVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourOptions> input);
		Task<ValidatableResult> SetQuantitativeContourOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourOptions> input);
		/// <summary>
		/// Kinematic analysis has a visibility-options object here and a separate settings object
		/// in the next call, each validated independently.
		/// </summary>
		Task<ValidatableResult> SetKinematicAnalysisEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, KinematicAnalysisEntityVisibility> input);
		Task<ValidatableResult> SetKinematicAnalysisSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, KinematicAnalysisSettings> input);
		/// <summary>
		/// Mean and best-fit global planes share the GlobalPlaneEntityVisibility payload type. As
		/// with the contour settings, the chosen operation decides which plane receives it.
		/// </summary>
		Task<ValidatableResult> SetGlobalMeanPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, GlobalPlaneEntityVisibility> input);
		Task<ValidatableResult> SetGlobalBestFitPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, GlobalPlaneEntityVisibility> input);
		Task<ValidatableResult> SetStereonetOverlayEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, StereonetOverlayEntityVisibility> input);
		/// <summary>
		/// View-wide flags and modes from here through SetProjectionMode are single values applied
		/// to the whole view, with no validation result returned.
		/// </summary>
		Task SetLegendVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetIsWeighted(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input);
		Task SetVectorMode(ProtoMemberFunction<ProtoReference<Stereonet2DView>, eVectorMode> input);
		Task SetProjectionMode(ProtoMemberFunction<ProtoReference<Stereonet2DView>, StereonetProjectionMode> input);
		/// <summary>
		/// Each list call returns references to the per-item visibility entries of one category in
		/// the view. These references are the targets for the per-item setters further down.
		/// </summary>
		Task<List<ProtoReference<SetWindowEntityVisibility>>> GetSetWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task<List<ProtoReference<SetEntityVisibility>>> GetMeanSetPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task<List<ProtoReference<PlaneEntityVisibility>>> GetUserPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task<List<ProtoReference<TraverseEntityVisibility>>> GetTraverseEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task<List<ProtoReference<FoldWindowEntityVisibility>>> GetFoldWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task<List<ProtoReference<FoldEntityVisibility>>> GetBestFitFoldPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		/// <summary>
		/// Per-item setters take the item reference rather than the view reference, so once the
		/// list has been fetched no view reference is needed to change one item.
		/// </summary>
		Task SetStereonet2DSetWindowEntityVisibility(ProtoMemberFunction<ProtoReference<SetWindowEntityVisibility>, bool> input);
		Task SetStereonet2DMeanSetPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, bool> input);
		/// <summary>
		/// Options for a single mean set plane are validated and returned as a ValidatableResult,
		/// unlike the plain visibility toggle above it.
		/// </summary>
		Task<ValidatableResult> SetStereonet2DMeanSetPlaneEntityOptions(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, SetEntityOptions> input);
		Task SetStereonet2DUserPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, bool> input);
		/// <summary>
		/// User plane items use their own UserPlaneEntityOptions payload, validated per item.
		/// </summary>
		Task<ValidatableResult> SetStereonet2DUserPlaneEntityOptions(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, UserPlaneEntityOptions> input);
		Task SetStereonet2DTraverseEntityVisibility(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, bool> input);
		/// <summary>
		/// Traverse items accept TraverseEntityOptions through the same validated per-item path.
		/// </summary>
		Task<ValidatableResult> SetStereonet2DTraverseEntityOptions(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, TraverseEntityOptions> input);
		/// <summary>
		/// Fold windows have only a visibility toggle here, while fold entities get both visibility
		/// and validated options.
		/// </summary>
		Task SetStereonet2DFoldWindowEntityVisibility(ProtoMemberFunction<ProtoReference<FoldWindowEntityVisibility>, bool> input);
		Task SetStereonet2DFoldEntityVisibility(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, bool> input);
		Task<ValidatableResult> SetStereonet2DFoldEntityOptions(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, FoldEntityOptions> input);
		/// <summary>
		/// Adding a tool returns a ValidatableResult that carries the reference to the new tool.
		/// That reference is what Delete, Update and the per-tool visibility call expect. The same
		/// add, delete, update, list and visibility pattern repeats for each tool kind below.
		/// </summary>
		Task<ValidatableResult<ProtoReference<TextToolEntityInfo>>> AddStereonet2DTextTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, TextToolEntityInfo> input);
		/// <summary>
		/// Deletion takes only the tool reference and reports no result value.
		/// </summary>
		Task DeleteStereonet2DTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>> input);
		/// <summary>
		/// Update takes the tool's reference plus a full info object of the same type used when
		/// adding it, and the change is validated like the add.
		/// </summary>
		Task<ValidatableResult> UpdateStereonet2DTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, TextToolEntityInfo> input);
		/// <summary>
		/// Lists the references to all text tools on the view, which is how references are
		/// recovered after the one returned by Add is lost.
		/// </summary>
		Task<List<ProtoReference<TextToolEntityInfo>>> GetStereonet2DTextToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		/// <summary>
		/// Hides or shows one tool. The kind-wide toggle SetTextToolEntityGroupVisibility acts on
		/// all text tools of the view at once.
		/// </summary>
		Task SetStereonet2DTextToolVisibility(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, bool> input);
		Task<ValidatableResult<ProtoReference<ArrowToolEntityInfo>>> AddStereonet2DArrowTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ArrowToolEntityInfo> input);
		Task DeleteStereonet2DArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, ArrowToolEntityInfo> input);
		Task<List<ProtoReference<ArrowToolEntityInfo>>> GetStereonet2DArrowToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DArrowToolVisibility(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, bool> input);
		/// <summary>
		/// Line tools follow the same add, delete, update, list and visibility pattern as text and
		/// arrow tools, each keyed by its own info type.
		/// </summary>
		Task<ValidatableResult<ProtoReference<LineToolEntityInfo>>> AddStereonet2DLineTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, LineToolEntityInfo> input);
		Task DeleteStereonet2DLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, LineToolEntityInfo> input);
		Task<List<ProtoReference<LineToolEntityInfo>>> GetStereonet2DLineToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DLineToolVisibility(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, bool> input);
		Task<ValidatableResult<ProtoReference<PolylineToolEntityInfo>>> AddStereonet2DPolylineTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PolylineToolEntityInfo> input);
		Task DeleteStereonet2DPolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DPolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, PolylineToolEntityInfo> input);
		Task<List<ProtoReference<PolylineToolEntityInfo>>> GetStereonet2DPolylineToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DPolylineToolVisibility(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, bool> input);
		/// <summary>
		/// Polygon tools use PolygonToolEntityInfo for both Add and Update, so the object passed to
		/// Update replaces the values given on Add.
		/// </summary>
		Task<ValidatableResult<ProtoReference<PolygonToolEntityInfo>>> AddStereonet2DPolygonTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PolygonToolEntityInfo> input);
		Task DeleteStereonet2DPolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DPolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, PolygonToolEntityInfo> input);
		Task<List<ProtoReference<PolygonToolEntityInfo>>> GetStereonet2DPolygonToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DPolygonToolVisibility(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, bool> input);
		Task<ValidatableResult<ProtoReference<RectangleToolEntityInfo>>> AddStereonet2DRectangleTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, RectangleToolEntityInfo> input);
		Task DeleteStereonet2DRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, RectangleToolEntityInfo> input);
		Task<List<ProtoReference<RectangleToolEntityInfo>>> GetStereonet2DRectangleToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DRectangleToolVisibility(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, bool> input);
		/// <summary>
		/// Ellipse tool operations mirror the rectangle ones; only the info type differs.
		/// </summary>
		Task<ValidatableResult<ProtoReference<EllipseToolEntityInfo>>> AddStereonet2DEllipseTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, EllipseToolEntityInfo> input);
		Task DeleteStereonet2DEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, EllipseToolEntityInfo> input);
		Task<List<ProtoReference<EllipseToolEntityInfo>>> GetStereonet2DEllipseToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DEllipseToolVisibility(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, bool> input);
		/// <summary>
		/// Cone tool references come from Add or GetStereonet2DConeToolList and are the only target
		/// the cone delete, update and visibility calls accept.
		/// </summary>
		Task<ValidatableResult<ProtoReference<ConeToolEntityInfo>>> AddStereonet2DConeTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ConeToolEntityInfo> input);
		Task DeleteStereonet2DConeTool(ProtoMemberFunction<ProtoReference<ConeToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DConeTool(ProtoMemberFunction<ProtoReference<ConeToolEntityInfo>, ConeToolEntityInfo> input);
		Task<List<ProtoReference<ConeToolEntityInfo>>> GetStereonet2DConeToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DConeToolVisibility(ProtoMemberFunction<ProtoReference<ConeToolEntityInfo>, bool> input);
		Task<ValidatableResult<ProtoReference<TrendLineToolEntityInfo>>> AddStereonet2DTrendLineTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, TrendLineToolEntityInfo> input);
		Task DeleteStereonet2DTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, TrendLineToolEntityInfo> input);
		Task<List<ProtoReference<TrendLineToolEntityInfo>>> GetStereonet2DTrendLineToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DTrendLineToolVisibility(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, bool> input);
		/// <summary>
		/// Pitch grid tools are added per view and then managed through the references this call
		/// returns.
		/// </summary>
		Task<ValidatableResult<ProtoReference<PitchGridToolEntityInfo>>> AddStereonet2DPitchGridTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PitchGridToolEntityInfo> input);
		Task DeleteStereonet2DPitchGridTool(ProtoMemberFunction<ProtoReference<PitchGridToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DPitchGridTool(ProtoMemberFunction<ProtoReference<PitchGridToolEntityInfo>, PitchGridToolEntityInfo> input);
		Task<List<ProtoReference<PitchGridToolEntityInfo>>> GetStereonet2DPitchGridToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DPitchGridToolVisibility(ProtoMemberFunction<ProtoReference<PitchGridToolEntityInfo>, bool> input);
		/// <summary>
		/// Measure angle tools follow the same per-view add, delete, update, list and visibility
		/// pattern.
		/// </summary>
		Task<ValidatableResult<ProtoReference<MeasureAngleToolEntityInfo>>> AddStereonet2DMeasureAngleTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, MeasureAngleToolEntityInfo> input);
		Task DeleteStereonet2DMeasureAngleTool(ProtoMemberFunction<ProtoReference<MeasureAngleToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DMeasureAngleTool(ProtoMemberFunction<ProtoReference<MeasureAngleToolEntityInfo>, MeasureAngleToolEntityInfo> input);
		Task<List<ProtoReference<MeasureAngleToolEntityInfo>>> GetStereonet2DMeasureAngleToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DMeasureAngleToolVisibility(ProtoMemberFunction<ProtoReference<MeasureAngleToolEntityInfo>, bool> input);
		/// <summary>
		/// Calculator tools are added and managed like the drawing tools. The line-intersection
		/// calculator carries its own info type for add and update.
		/// </summary>
		Task<ValidatableResult<ProtoReference<LineIntersectionCalculatorToolEntityInfo>>> AddStereonet2DLineIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, LineIntersectionCalculatorToolEntityInfo> input);
		Task DeleteStereonet2DLineIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<LineIntersectionCalculatorToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DLineIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<LineIntersectionCalculatorToolEntityInfo>, LineIntersectionCalculatorToolEntityInfo> input);
		Task<List<ProtoReference<LineIntersectionCalculatorToolEntityInfo>>> GetStereonet2DLineIntersectionCalculatorToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		Task SetStereonet2DLineIntersectionCalculatorToolVisibility(ProtoMemberFunction<ProtoReference<LineIntersectionCalculatorToolEntityInfo>, bool> input);
		/// <summary>
		/// The plane-intersection calculator uses a separate info type from the line-intersection
		/// one, so references to the two kinds cannot be swapped between their operations.
		/// </summary>
		Task<ValidatableResult<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>>> AddStereonet2DPlaneIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PlaneIntersectionCalculatorToolEntityInfo> input);
		Task DeleteStereonet2DPlaneIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>> input);
		Task<ValidatableResult> UpdateStereonet2DPlaneIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>, PlaneIntersectionCalculatorToolEntityInfo> input);
		Task<List<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>>> GetStereonet2DPlaneIntersectionCalculatorToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input);
		/// <summary>
		/// Per-tool visibility for plane-intersection calculators. The matching kind-wide switch is
		/// SetPlaneIntersectionCalculatorToolEntityGroupVisibility on the view.
		/// </summary>
		Task SetStereonet2DPlaneIntersectionCalculatorToolVisibility(ProtoMemberFunction<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>, bool> input);
		#endregion
	}
}
