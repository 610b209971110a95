/*
 * Declares a code-first gRPC contract for 3D stereonet views; the [Service] attribute lets
 * protobuf-net.Grpc expose each method as a remote call. Each call takes a ProtoMemberFunction
 * that wraps a reference to the object it acts on, plus an argument where one is needed. Callers
 * first get a Stereonet3DView reference from a project reference and then pass it to the
 * view-level setters. The list getters return references to per-item visibility objects, and the
 * per-item setters at the end take those references.
 */
namespace DipsAPI;


using AppAPI;
using ProtoBuf.Grpc.Configuration;
using Vector3 = DipsAPI.CoreTypes.Vector3;

[Service]
public interface IStereonet3DServices
{
    #region Settings
    /// <summary>
    /// Returns references to the project's existing views. If the list is empty,
    /// CreateStereonet3DView is the only call in this interface that yields a view reference.
    /// </summary>
    Task<List<ProtoReference<Stereonet3DView>>> GetStereonet3DViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input);
    Task<ProtoReference<Stereonet3DView>> CreateStereonet3DView(ProtoMemberFunction<ProtoReference<ProjStub>> input);
    /// <summary>
    /// Takes only the view reference, which comes from one of the two calls above, and returns no
    /// value.
    /// </summary>
    Task CloseStereonet3DView(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    /// <summary>
    /// Returns a DataFilter reference. SetActiveDataFilter takes that kind of reference alongside
    /// the view, while ClearActiveDataFilter takes the view alone.
    /// </summary>
    Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);
    Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ProtoReference<DataFilter>> input);
    Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    /// <summary>
    /// Each visibility toggle here takes the view reference plus a bool and returns a bare Task,
    /// unlike the option setters, which return a ValidatableResult.
    /// </summary>
    Task SetPoleEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetIntersectionEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetContourEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetGlobalMeanPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetGlobalBestFitPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetStereonetOverlayEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    /// <summary>
    /// The group toggles take only the view and a bool. Single items in a group are toggled through
    /// the SetStereonet3D...Visibility calls further down, using references from the matching list
    /// getters.
    /// </summary>
    Task SetSetWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetMeanSetPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetUserPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetTraverseEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetFoldWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetBestFitFoldPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);

    /// <summary>
    /// Option setters take a structured options value and return a ValidatableResult, so the caller
    /// gets a result object and not just completion.
    /// </summary>
    Task<ValidatableResult> SetPoleEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, PoleEntityOptions> input);
    Task<ValidatableResult> SetIntersectionEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, IntersectionOptions> input);
    /// <summary>
    /// Takes one of the six eIntersectionType members and returns a bare Task.
    /// </summary>
    Task SetIntersectionType(ProtoMemberFunction<ProtoReference<Stereonet3DView>, eIntersectionType> input);
    Task<ValidatableResult> SetSetVersusSet(ProtoMemberFunction<ProtoReference<Stereonet3DView>, SetVersusSet> input);
    Task<ValidatableResult> SetContourEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourEntityVisibility> input);
    /// <summary>
    /// The mean and best-fit global plane setters share the GlobalPlaneEntityVisibility argument
    /// type, so the same options value can be passed to either.
    /// </summary>
    Task<ValidatableResult> SetGlobalMeanPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, GlobalPlaneEntityVisibility> input);
    Task<ValidatableResult> SetGlobalBestFitPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, GlobalPlaneEntityVisibility> input);
    Task<ValidatableResult> SetStereonetOverlayEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, StereonetOverlayEntityVisibility> input);

    Task SetLegendVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);

    Task SetIsWeighted(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input);
    Task SetVectorMode(ProtoMemberFunction<ProtoReference<Stereonet3DView>, eVectorMode> input);
    /// <summary>
    /// Pole and intersection contours share VectorDensityContourSettings, while quantitative
    /// contours take their own settings type. The three ContourOptions setters below all take the
    /// same ContourOptions type.
    /// </summary>
    Task<ValidatableResult> SetPoleVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet3DView>, VectorDensityContourSettings> input);
    Task<ValidatableResult> SetIntersectionVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet3DView>, VectorDensityContourSettings> input);
    Task<ValidatableResult> SetQuantitativeContourSettings(ProtoMemberFunction<ProtoReference<Stereonet3DView>, QuantitativeContourSettings> input);
    /// <summary>
    /// eContourType has one member for each of the three settings setters above: PoleVectorDensity,
    /// IntersectionVectorDensity and QuantitativeContour.
    /// </summary>
    Task SetContourType(ProtoMemberFunction<ProtoReference<Stereonet3DView>, eContourType> input);
    Task<ValidatableResult> SetPoleVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourOptions> input);
    Task<ValidatableResult> SetIntersectionVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourOptions> input);
    Task<ValidatableResult> SetQuantitativeContourOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourOptions> input);

    /// <summary>
    /// Each of the six list getters takes the view and returns references whose type matches the
    /// first argument of a per-item setter below. For example, SetWindowEntityVisibility references
    /// feed SetStereonet3DSetWindowEntityVisibility.
    /// </summary>
    Task<List<ProtoReference<SetWindowEntityVisibility>>>
        GetSetWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    Task<List<ProtoReference<SetEntityVisibility>>>
        GetMeanSetPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    Task<List<ProtoReference<PlaneEntityVisibility>>>
        GetUserPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    Task<List<ProtoReference<TraverseEntityVisibility>>>
        GetTraverseEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    Task<List<ProtoReference<FoldWindowEntityVisibility>>>
        GetFoldWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    Task<List<ProtoReference<FoldEntityVisibility>>>
        GetBestFitFoldPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input);

    /// <summary>
    /// Per-item calls take a reference from a list getter in place of the view. Visibility calls
    /// take a bool; option calls take an options value and return a ValidatableResult. Set windows
    /// and fold windows have only a visibility call.
    /// </summary>
    Task SetStereonet3DSetWindowEntityVisibility(ProtoMemberFunction<ProtoReference<SetWindowEntityVisibility>, bool> input);
    Task SetStereonet3DMeanSetPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, bool> input);
    Task<ValidatableResult> SetStereonet3DMeanSetPlaneEntityOptions(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, SetEntityOptions> input);
    Task SetStereonet3DUserPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, bool> input);
    Task<ValidatableResult> SetStereonet3DUserPlaneEntityOptions(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, UserPlaneEntityOptions> input);
    Task SetStereonet3DTraverseEntityVisibility(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, bool> input);
    Task<ValidatableResult> SetStereonet3DTraverseEntityOptions(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, TraverseEntityOptions> input);
    Task SetStereonet3DFoldWindowEntityVisibility(ProtoMemberFunction<ProtoReference<FoldWindowEntityVisibility>, bool> input);
    Task SetStereonet3DFoldEntityVisibility(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, bool> input);
    Task<ValidatableResult> SetStereonet3DFoldEntityOptions(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, FoldEntityOptions> input);

    #endregion Settings
}
