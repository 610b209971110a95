/*
 * Exposes settable, per-view state for display and analysis options of 2D and 3D stereonet,
 * rosette, rock mass and chart views. Every method takes a tracked view item, passes it to one
 * sub-state field of this class through GetSettableSubState, and returns the resulting
 * SettableState with no other logic. Callers read or change a view's option through that returned
 * object. Many methods share a name and differ only in the view type of their parameter, so C#
 * overload resolution on the argument's static type decides which field is used. No call order is
 * imposed; each accessor stands alone.
 */
using LORRAVIA.CommonCode;
using AppAPI;
using DipsAPI;

namespace DipsWorkspaceContext
{
    public partial class ProjectViewManager
    {


        /// <summary>
        /// Returns the set-window visibility flag for the given 2D stereonet view. The 2D field
        /// here has no suffix, while the Stereonet3DView overload further down reads
        /// setWindowIsVisibleSubState_3D. The two flags are therefore separate, and toggling one
        /// through these accessors leaves the other unchanged.
        /// </summary>
        public SettableState<bool> GetSetWindowGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return setWindowIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Mean set plane visibility for a 2D view. Like the set-window flag, the 2D field is
        /// unsuffixed and the 3D overload uses its own _3D field.
        /// </summary>
        public SettableState<bool> GetMeanSetPlaneGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return meanSetPlaneIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// The 2D stereonet user-plane flag lives in a _Stereonet2D field. The RosetteView and
        /// Stereonet3DView overloads read userPlanesIsVisibleSubState_Rosette and _3D, so user
        /// planes can be shown in one kind of view and hidden in another.
        /// </summary>
        public SettableState<bool> GetUserPlaneGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return userPlanesIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Traverse group visibility for a 2D view, held apart from the 3D traverse flag.
        /// </summary>
        public SettableState<bool> GetTraverseGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return traverseIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Fold-window visibility comes from foldWindowIsVisibleSubState. It is a different field
        /// from the one used by GetFoldGroupVisibilityState below, so the two fold-related groups
        /// are switched independently.
        /// </summary>
        public SettableState<bool> GetFoldWindowGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return foldWindowIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Despite the shorter method name, this returns bestFitFoldPlaneIsVisibleSubState. Code
        /// that wants to hide fold planes must call this method, not the fold-window one above.
        /// </summary>
        public SettableState<bool> GetFoldGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return bestFitFoldPlaneIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// The drawing-tool accessors from here through the plane intersection calculator each map
        /// one tool type to its own _Stereonet2D field. The group-level
        /// toolsIsVisibleSubState_Stereonet2D, returned by GetToolsGroupVisibilityState, is yet
        /// another field, and these accessors do not link it to the per-tool flags.
        /// </summary>
        public SettableState<bool> GetTextToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return textToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Arrow tool visibility for a 2D view. The rosette overload uses
        /// arrowToolIsVisibleSubState_Rosette instead.
        /// </summary>
        public SettableState<bool> GetArrowToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return arrowToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Line tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetLineToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return lineToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Polyline tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetPolylineToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return polylineToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Polygon tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetPolygonToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return polygonToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Rectangle tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetRectangleToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return rectangleToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Ellipse tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetEllipseToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return ellipseToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Cone tool visibility for 2D stereonet views, with its own _Stereonet2D field.
        /// </summary>
        public SettableState<bool> GetConeToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return coneToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Trend line tool visibility for 2D views. A separate _Rosette field backs the rosette
        /// overload of the same name.
        /// </summary>
        public SettableState<bool> GetTrendLineToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return trendLineToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Pitch grid tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetPitchGridToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return pitchGridToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Measure-angle tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetMeasureAngleToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return measureAngleToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Line intersection calculator tool visibility for 2D stereonet views. It is distinct from
        /// the plane intersection calculator flag that follows.
        /// </summary>
        public SettableState<bool> GetLineIntersectionCalculatorToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return lineIntersectionCalculatorToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Plane intersection calculator tool visibility for 2D stereonet views.
        /// </summary>
        public SettableState<bool> GetPlaneIntersectionCalculatorToolGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return planeIntersectionCalculatorToolIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Unlike the boolean flags, the state type here is GlobalPlaneEntityVisibility, so the
        /// caller gets whatever value that type holds rather than a simple on/off. The 3D overload
        /// reads globalMeanPlaneEntityVisibilitySubState_3D.
        /// </summary>
        public SettableState<GlobalPlaneEntityVisibility> GetGlobalMeanPlaneEntityVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return globalMeanPlaneEntityVisibilitySubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Best-fit plane counterpart of the global mean plane state, also typed
        /// GlobalPlaneEntityVisibility and kept per view type.
        /// </summary>
        public SettableState<GlobalPlaneEntityVisibility> GetGlobalBestFitPlaneEntityVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return globalBestFitPlaneEntityVisibilitySubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Overlay visibility and overlay settings are two fields. Hiding the overlay through this
        /// state does not write to the StereonetOverlaySettings returned by the next method.
        /// </summary>
        public SettableState<bool> GetStereonetOverlayVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return stereonetOverlayIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Overlay settings for a 2D view. They are read independently of the visibility flag
        /// above.
        /// </summary>
        public SettableState<StereonetOverlaySettings> GetStereonetOverlaySettingsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return stereonetOverlaySettingsSubState.GetSettableSubState(view);
        }


        /// <summary>
        /// Pole, intersection and contour visibility for 2D views use unsuffixed fields. Their
        /// Stereonet3DView overloads use poleIsVisibleSubState_3D, intersectionIsVisibleSubState_3D
        /// and contourIsVisibleSubState_3D.
        /// </summary>
        public SettableState<bool> GetPoleEntityVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return poleIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection entity visibility for a 2D view.
        /// </summary>
        public SettableState<bool> GetIntersectionEntityVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return intersectionIsVisibleSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Contour visibility for a 2D view. Which contour is drawn is a separate state, returned
        /// by GetContourTypeState.
        /// </summary>
        public SettableState<bool> GetContourEntityVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return contourIsVisibleSubState.GetSettableSubState(view);
        }



        /// <summary>
        /// Kinematic analysis visibility, highlight-critical-vectors and kinematic analysis
        /// settings all take a Stereonet2DView. They are backed by unsuffixed fields.
        /// </summary>
        public SettableState<bool> GetKinematicAnalysisVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return kinematicAnalysisIsVisibleSubState.GetSettableSubState(view);
        }
        /// <summary>
        /// Highlight-critical-vectors flag for a 2D view. It is stored apart from the kinematic
        /// analysis visibility flag, so each can be set without the other.
        /// </summary>
        public SettableState<bool> GetHighlightCriticalVectorsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return highlightCriticalVectorsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Group-level tools flag for 2D stereonet views, separate from every per-tool flag above.
        /// </summary>
        public SettableState<bool> GetToolsGroupVisibilityState(ITrackableSetItem<Stereonet2DView> view)
        {
            return toolsIsVisibleSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Legend flag for 2D stereonet views. The RosetteView, RockMassView and Stereonet3DView
        /// overloads each have their own showLegend field.
        /// </summary>
        public SettableState<bool> GetShowLegendState(ITrackableSetItem<Stereonet2DView> view)
        {
            return showLegendSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Vector mode for a 2D view, typed eVectorMode. The 3D overload reads
        /// vectorModeSubState_3D.
        /// </summary>
        public SettableState<eVectorMode> GetVectorModeState(ITrackableSetItem<Stereonet2DView> view)
        {
            return vectorModeSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Weighting flag for 2D views, kept apart from isWeightedSubState_3D.
        /// </summary>
        public SettableState<bool> GetIsWeightedState(ITrackableSetItem<Stereonet2DView> view)
        {
            return isWeightedSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Projection mode for 2D stereonets. The RosetteView overload returns the same
        /// StereonetProjectionMode type, but from projectionModeSubState_Rosette, so the two view
        /// kinds do not share a projection setting through these accessors.
        /// </summary>
        public SettableState<StereonetProjectionMode> GetProjectionModeState(ITrackableSetItem<Stereonet2DView> view)
        {
            return projectionModeSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Pole entity options for a 2D view, typed PoleEntityOptions.
        /// </summary>
        public SettableState<PoleEntityOptions> GetPoleEntityOptionsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return poleOptionsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Symbolic settings for a 2D view, held in a _Stereonet2D field.
        /// </summary>
        public SettableState<SymbolicSettings> GetSymbolicSettingsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return symbolicSettingsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Pole and intersection density contours each have their own VectorDensityContourSettings
        /// field. Changing pole contour settings therefore does not alter intersection contour
        /// settings.
        /// </summary>
        public SettableState<VectorDensityContourSettings> GetPoleVectorDensityContourSettingsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return poleVectorDensityContourSettingsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection density contour settings for a 2D view.
        /// </summary>
        public SettableState<VectorDensityContourSettings> GetIntersectionVectorDensityContourSettingsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return intersectionVectorDensityContourSettingsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Quantitative contours use a different settings type, QuantitativeContourSettings, from
        /// the vector density contours above.
        /// </summary>
        public SettableState<QuantitativeContourSettings> GetQuantitativeContourSettingsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return quantitativeContourSettingsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Selects among contour kinds through an eContourType value. The per-kind settings and
        /// options are stored in the other contour fields.
        /// </summary>
        public SettableState<eContourType> GetContourTypeState(ITrackableSetItem<Stereonet2DView> view)
        {
            return contourTypeSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// The name says PoleVectorContourOptions, but the field read is
        /// poleVectorDensityContourOptionsSubState_Stereonet2D. This ContourOptions state is held
        /// apart from the VectorDensityContourSettings returned by
        /// GetPoleVectorDensityContourSettingsState.
        /// </summary>
        public SettableState<ContourOptions> GetPoleVectorContourOptionsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return poleVectorDensityContourOptionsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection contour options for a 2D view, typed ContourOptions.
        /// </summary>
        public SettableState<ContourOptions> GetIntersectionVectorContourOptionsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return intersectionVectorDensityContourOptionsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Quantitative contour options for a 2D view, typed ContourOptions and distinct from
        /// QuantitativeContourSettings.
        /// </summary>
        public SettableState<ContourOptions> GetQuantitativeContourOptionsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return quantitativeContourOptionsSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection type for a 2D view, typed eIntersectionType.
        /// </summary>
        public SettableState<eIntersectionType> GetIntersectionTypeState(ITrackableSetItem<Stereonet2DView> view)
        {
            return intersectionTypeSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Set-versus-set selection for a 2D view. The 3D overload reads setVersusSetSubState_3D.
        /// </summary>
        public SettableState<SetVersusSet> GetSetVersusSetState(ITrackableSetItem<Stereonet2DView> view)
        {
            return setVersusSetSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Kinematic analysis settings for a 2D view, typed KinematicAnalysisSettings.
        /// </summary>
        public SettableState<KinematicAnalysisSettings> GetKinematicAnalysisSettingsState(ITrackableSetItem<Stereonet2DView> view)
        {
            return kinematicAnalysisSettingsSubState.GetSettableSubState(view);
        }






        /// <summary>
        /// The RosetteView overloads each read a _Rosette field. Even tools that share a name with
        /// a 2D stereonet tool keep separate flags for rosette views.
        /// </summary>
        public SettableState<bool> GetUserPlaneGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return userPlanesIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Group-level tools flag for rosette views.
        /// </summary>
        public SettableState<bool> GetToolsGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return toolsIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Text tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetTextToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return textToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Arrow tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetArrowToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return arrowToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Line tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetLineToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return lineToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Polyline tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetPolylineToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return polylineToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Polygon tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetPolygonToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return polygonToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Rectangle tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetRectangleToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return rectangleToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Ellipse tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetEllipseToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return ellipseToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }
        
        /// <summary>
        /// Trend line tool visibility for rosette views.
        /// </summary>
        public SettableState<bool> GetTrendLineToolGroupVisibilityState(ITrackableSetItem<RosetteView> view)
        {
            return trendLineToolIsVisibleSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Rosette-specific settings are a single RosetteSettings value per rosette view.
        /// </summary>
        public SettableState<RosetteSettings> GetRosetteSettingsState(ITrackableSetItem<RosetteView> view)
        {
            return rosetteSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Legend flag for rosette views.
        /// </summary>
        public SettableState<bool> GetShowLegendState(ITrackableSetItem<RosetteView> view)
        {
            return showLegendSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// Placed among the rosette accessors, this overload takes a RockMassView and reads
        /// showLegendSubState_RockMass. Passing a rock mass view item to GetShowLegendState
        /// resolves here.
        /// </summary>
        public SettableState<bool> GetShowLegendState(ITrackableSetItem<RockMassView> view)
        {
            return showLegendSubState_RockMass.GetSettableSubState(view);
        }

        /// <summary>
        /// Projection mode for rosette views, separate from the 2D stereonet projection mode.
        /// </summary>
        public SettableState<StereonetProjectionMode> GetProjectionModeState(ITrackableSetItem<RosetteView> view)
        {
            return projectionModeSubState_Rosette.GetSettableSubState(view);
        }





        /// <summary>
        /// The Stereonet3DView overloads mirror many 2D accessors. Each reads a field ending in
        /// _3D, so 2D and 3D views of the same data keep independent options.
        /// </summary>
        public SettableState<bool> GetPoleEntityVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return poleIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetIntersectionEntityVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return intersectionIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Contour visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetContourEntityVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return contourIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// User plane visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetUserPlaneGroupVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return userPlanesIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Set-window visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetSetWindowGroupVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return setWindowIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Mean set plane visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetMeanSetPlaneGroupVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return meanSetPlaneIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Traverse visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetTraverseGroupVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return traverseIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Fold-window visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetFoldWindowGroupVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return foldWindowIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// As in 2D, the fold group accessor reads the best-fit fold plane field, here
        /// bestFitFoldPlaneIsVisibleSubState_3D.
        /// </summary>
        public SettableState<bool> GetFoldGroupVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return bestFitFoldPlaneIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Global mean plane entity visibility for 3D views, typed GlobalPlaneEntityVisibility.
        /// </summary>
        public SettableState<GlobalPlaneEntityVisibility> GetGlobalMeanPlaneEntityVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return globalMeanPlaneEntityVisibilitySubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Global best-fit plane entity visibility for 3D views.
        /// </summary>
        public SettableState<GlobalPlaneEntityVisibility> GetGlobalBestFitPlaneEntityVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return globalBestFitPlaneEntityVisibilitySubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Overlay visibility for 3D views.
        /// </summary>
        public SettableState<bool> GetStereonetOverlayVisibilityState(ITrackableSetItem<Stereonet3DView> view)
        {
            return stereonetOverlayIsVisibleSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Overlay settings for 3D views, held apart from the 3D overlay visibility flag.
        /// </summary>
        public SettableState<StereonetOverlaySettings> GetStereonetOverlaySettingsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return stereonetOverlaySettingsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Weighting flag for 3D views.
        /// </summary>
        public SettableState<bool> GetIsWeightedState(ITrackableSetItem<Stereonet3DView> view)
        {
            return isWeightedSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Vector mode for 3D views.
        /// </summary>
        public SettableState<eVectorMode> GetVectorModeState(ITrackableSetItem<Stereonet3DView> view)
        {
            return vectorModeSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Pole options for 3D views.
        /// </summary>
        public SettableState<PoleEntityOptions> GetPoleEntityOptionsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return poleOptionsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Symbolic settings for 3D views.
        /// </summary>
        public SettableState<SymbolicSettings> GetSymbolicSettingsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return symbolicSettingsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection type for 3D views.
        /// </summary>
        public SettableState<eIntersectionType> GetIntersectionTypeState(ITrackableSetItem<Stereonet3DView> view)
        {
            return intersectionTypeSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Set-versus-set selection for 3D views.
        /// </summary>
        public SettableState<SetVersusSet> GetSetVersusSetState(ITrackableSetItem<Stereonet3DView> view)
        {
            return setVersusSetSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// The 3D contour accessors from here on split into density settings, quantitative
        /// settings, contour type and per-kind ContourOptions, just as the 2D ones do, but each
        /// reads a _3D field.
        /// </summary>
        public SettableState<VectorDensityContourSettings> GetPoleVectorDensityContourSettingsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return poleVectorDensityContourSettingsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection density contour settings for 3D views.
        /// </summary>
        public SettableState<VectorDensityContourSettings> GetIntersectionVectorDensityContourSettingsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return intersectionVectorDensityContourSettingsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Quantitative contour settings for 3D views.
        /// </summary>
        public SettableState<QuantitativeContourSettings> GetQuantitativeContourSettingsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return quantitativeContourSettingsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Contour type for 3D views.
        /// </summary>
        public SettableState<eContourType> GetContourTypeState(ITrackableSetItem<Stereonet3DView> view)
        {
            return contourTypeSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Pole contour options for 3D views, read from poleVectorDensityContourOptionsSubState_3D.
        /// </summary>
        public SettableState<ContourOptions> GetPoleVectorContourOptionsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return poleVectorDensityContourOptionsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Intersection contour options for 3D views.
        /// </summary>
        public SettableState<ContourOptions> GetIntersectionVectorContourOptionsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return intersectionVectorDensityContourOptionsSubState_3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Quantitative contour options for 3D views.
        /// </summary>
        public SettableState<ContourOptions> GetQuantitativeContourOptionsState(ITrackableSetItem<Stereonet3DView> view)
        {
            return quantitativeContourOptionsSubState_3D.GetSettableSubState(view);
        }


        /// <summary>
        /// Legend flag for 3D views.
        /// </summary>
        public SettableState<bool> GetShowLegendState(ITrackableSetItem<Stereonet3DView> view)
        {
            return showLegendSubState_3D.GetSettableSubState(view);
        }




        /// <summary>
        /// Each view type has its own active-filter field of type ProtoReference&lt;DataFilter&gt;.
        /// Choosing a filter for one view type does not affect another through these accessors. The
        /// 3D field is named with _Stereonet3D rather than _3D.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<Stereonet2DView> view)
        {
            return activeFilterSubState_Stereonet2D.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for 3D stereonet views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<Stereonet3DView> view)
        {
            return activeFilterSubState_Stereonet3D.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for rosette views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<RosetteView> view)
        {
            return activeFilterSubState_Rosette.GetSettableSubState(view);
        }

        /// <summary>
        /// The chart view types, qualitative-quantitative, histogram, cumulative, scatter, joint
        /// spacing, joint frequency, RQD analysis and kinematic sensitivity, each have a dedicated
        /// active-filter field.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<QualitativeQuantitativeChartView> view)
        {
            return activeFilterSubState_QualitativeQuantitative.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for histogram chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<HistogramChartView> view)
        {
            return activeFilterSubState_Histogram.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for cumulative chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<CumulativeChartView> view)
        {
            return activeFilterSubState_Cumulative.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for scatter chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<ScatterChartView> view)
        {
            return activeFilterSubState_Scatter.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for joint spacing chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<JointSpacingChartView> view)
        {
            return activeFilterSubState_JointSpacing.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for joint frequency chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<JointFrequencyChartView> view)
        {
            return activeFilterSubState_JointFrequency.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for RQD analysis chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<RQDAnalysisChartView> view)
        {
            return activeFilterSubState_RQDAnalysis.GetSettableSubState(view);
        }

        /// <summary>
        /// Active filter for kinematic sensitivity chart views.
        /// </summary>
        public SettableState<ProtoReference<DataFilter>> GetActiveFilterState(ITrackableSetItem<KinematicSensitivityChartView> view)
        {
            return activeFilterSubState_KinematicSensitivity.GetSettableSubState(view);
        }





        /// <summary>
        /// Chart-specific settings accessors. Each takes exactly one chart view type and returns a
        /// settings type specific to that chart.
        /// </summary>
        public SettableState<HistogramPlotSettings> GetHistogramSettingsState(ITrackableSetItem<HistogramChartView> view)
        {
            return histogramSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Cumulative plot settings for cumulative chart views.
        /// </summary>
        public SettableState<CumulativePlotSettings> GetCumulativeSettingsState(ITrackableSetItem<CumulativeChartView> view)
        {
            return cumulativeSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Scatter plot settings for scatter chart views.
        /// </summary>
        public SettableState<ScatterPlotSettings> GetScatterSettingsState(ITrackableSetItem<ScatterChartView> view)
        {
            return scatterSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Qualitative-quantitative analysis settings. The chart type is kept in a separate
        /// eQualitativeQuantitativeChartType state returned by the next method.
        /// </summary>
        public SettableState<QualitativeQuantitativeAnalysisSettings> GetQualitativeQuantitativeSettingsState(ITrackableSetItem<QualitativeQuantitativeChartView> view)
        {
            return qualQuantSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Chart type for qualitative-quantitative views, stored apart from that chart's settings.
        /// </summary>
        public SettableState<eQualitativeQuantitativeChartType> GetQualitativeQuantitativeChartTypeState(ITrackableSetItem<QualitativeQuantitativeChartView> view)
        {
            return qualQuantChartTypeSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Joint spacing analysis settings for joint spacing chart views.
        /// </summary>
        public SettableState<JointSpacingAnalysisSettings> GetJointSpacingSettingsState(ITrackableSetItem<JointSpacingChartView> view)
        {
            return jointSpacingSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Joint frequency analysis settings for joint frequency chart views.
        /// </summary>
        public SettableState<JointFrequencyAnalysisSettings> GetJointFrequencySettingsState(ITrackableSetItem<JointFrequencyChartView> view)
        {
            return jointFrequencySettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// RQD analysis settings for RQD analysis chart views.
        /// </summary>
        public SettableState<RQDAnalysisSettings> GetRQDSettingsState(ITrackableSetItem<RQDAnalysisChartView> view)
        {
            return rqdSettingsSubState.GetSettableSubState(view);
        }

        /// <summary>
        /// Kinematic sensitivity settings are separate from the stereonet KinematicAnalysisSettings
        /// state, so changes made in a sensitivity chart do not reach a 2D stereonet's kinematic
        /// analysis through these accessors.
        /// </summary>
        public SettableState<KinematicSensitivitySettings> GetKinematicSensitivitySettingsState(ITrackableSetItem<KinematicSensitivityChartView> view)
        {
            return kinematicSensitivitySettingsSubState.GetSettableSubState(view);
        }






    }
}
