/*
 * Builds and tears down document tabs for 2D stereonet, 3D stereonet, rosette,
 * qualitative/quantitative chart and joint spacing chart views. Each Create method reads the
 * view's active filter state, builds a DipsDocumentViewModel keyed by the view's ID, derives
 * dynamic values from the engine's compute run for that filter, gathers the view's settable states
 * and wraps them in a content view model. It then adds the document to the workspace, makes it the
 * active tab and records it in docMap. Closing a tab removes the tracked item from its set. The
 * Remove methods use docMap to dispose the content model, unregister the view and close the
 * document.
 */
using System;
using System.Collections.Generic;
using LORRAVIA.CommonCode;
using DipsProject;
using DipsAPI;
using DipsComputeFlow.Data;
using AppAPI;

namespace DipsWorkspaceContext
{
    public partial class ProjectViewManager
    {
        /// <summary>
        /// Builds the 2D stereonet document: filter-driven compute results plus every per-view
        /// display and visibility state are handed to DipsStereonet2DUCViewModel, and the document
        /// is registered, activated and mapped.
        /// </summary>
        private void CreateStereonet2DView(ITrackableSetItem<Stereonet2DView> newStereonet2D)
        {
            // The filter state is shared by the document view model and every dynamic value below,
            // so changing the filter re-derives poles, intersections, sets and folds from that
            // filter's compute run.
            SettableState<ProtoReference<DataFilter>> fv = GetActiveFilterState(newStereonet2D);
            // The view-state key is the view's ID with hyphens removed, e.g. an ID of "a1-b2"
            // gives "ViewStateID_a1b2"; each view keeps its own key because its ID is used.
            DipsDocumentViewModel docVM = new(
                toTrack,
                newStereonet2D.Value.ViewName,
                DipsIconLibraryMap.PresetPole.Name,
                fv,
                "ViewStateID_" + newStereonet2D.GetProtoReference().ID.ID.Replace("-", ""));

            //State dependencies
            DynamicValue<IPolesProvider> polesProviderDV = DynamicValue.Bind(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).GetPolesProviderDV());
            // Poles use Bind because GetPolesProviderDV already returns a dynamic value, so Bind
            // flattens it to one level; the results below are plain values on the compute run, so
            // Map is enough.
            DynamicValue<ComputeIntersections> intersectionsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Intersections);
            DynamicValue<ComputeSets> setsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Sets);
            DynamicValue<ComputeFolds> foldsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Folds);

            // Each getter reads a state stored on this view item, so toggles and settings belong
            // to this view alone and are not shared with other stereonets.
            SettableState<bool> poleEntityVisibility = GetPoleEntityVisibilityState(newStereonet2D);
            SettableState<bool> intersectionEntityVisibility = GetIntersectionEntityVisibilityState(newStereonet2D);
            SettableState<bool> contourEntityVisibility = GetContourEntityVisibilityState(newStereonet2D);
            SettableState<bool> kinematicAnalysisVisibility = GetKinematicAnalysisVisibilityState(newStereonet2D);
            SettableState<bool> highlightCriticalVectors = GetHighlightCriticalVectorsState(newStereonet2D);
            SettableState<bool> stereonetOverlayVisibility = GetStereonetOverlayVisibilityState(newStereonet2D);
            SettableState<bool> userPlaneGroupVisibility = GetUserPlaneGroupVisibilityState(newStereonet2D);
            SettableState<bool> setWindowGroupVisibility = GetSetWindowGroupVisibilityState(newStereonet2D);
            SettableState<bool> meanSetPlaneGroupVisibility = GetMeanSetPlaneGroupVisibilityState(newStereonet2D);
            SettableState<bool> traverseGroupVisibility = GetTraverseGroupVisibilityState(newStereonet2D);
            SettableState<bool> toolsGroupVisibility = GetToolsGroupVisibilityState(newStereonet2D);
            SettableState<bool> textToolGroupVisibility = GetTextToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> arrowToolGroupVisibility = GetArrowToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> lineToolGroupVisibility = GetLineToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> polylineToolGroupVisibility = GetPolylineToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> polygonToolGroupVisibility = GetPolygonToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> rectangleToolGroupVisibility = GetRectangleToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> ellipseToolGroupVisibility = GetEllipseToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> foldWindowGroupVisibility = GetFoldWindowGroupVisibilityState(newStereonet2D);
            SettableState<bool> foldGroupVisibility = GetFoldGroupVisibilityState(newStereonet2D);
            SettableState<bool> trendLineToolGroupVisibility = GetTrendLineToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> coneToolGroupVisibility = GetConeToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> pitchGridToolGroupVisibility = GetPitchGridToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> measureAngleToolGroupVisibility = GetMeasureAngleToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> planeIntersectionCalculatorToolGroupVisibility = GetPlaneIntersectionCalculatorToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> lineIntersectionCalculatorToolGroupVisibility = GetLineIntersectionCalculatorToolGroupVisibilityState(newStereonet2D);
            SettableState<bool> showLegend = GetShowLegendState(newStereonet2D);
            // Vector mode, weighting, projection and the contour and intersection settings below
            // drive what the view computes and draws, as opposed to the visibility flags above,
            // which only show or hide groups.
            SettableState<eVectorMode> pVectorModeState = GetVectorModeState(newStereonet2D);
            SettableState<bool> isWeighted = GetIsWeightedState(newStereonet2D);
            SettableState<StereonetProjectionMode> projectionMode = GetProjectionModeState(newStereonet2D);
            SettableState<PoleEntityOptions> pPoleEntityOptionsState = GetPoleEntityOptionsState(newStereonet2D);
            SettableState<SymbolicSettings> symbolicSettings = GetSymbolicSettingsState(newStereonet2D);
            SettableState<VectorDensityContourSettings> pPoleVectorDensityContourSettingsState = GetPoleVectorDensityContourSettingsState(newStereonet2D);
            SettableState<VectorDensityContourSettings> intersectionVectorDensityContourSettings = GetIntersectionVectorDensityContourSettingsState(newStereonet2D);
            SettableState<QuantitativeContourSettings> quantitativeContourSettings = GetQuantitativeContourSettingsState(newStereonet2D);
            SettableState<eContourType> contourType = GetContourTypeState(newStereonet2D);
            SettableState<ContourOptions> poleContourOptions = GetPoleVectorContourOptionsState(newStereonet2D);
            SettableState<ContourOptions> interesectionContourOptions = GetIntersectionVectorContourOptionsState(newStereonet2D);
            SettableState<ContourOptions> quantitativeContourOptions = GetQuantitativeContourOptionsState(newStereonet2D);
            SettableState<eIntersectionType> pIntersectionTypeState = GetIntersectionTypeState(newStereonet2D);
            SettableState<SetVersusSet> pSetVersusSetState = GetSetVersusSetState(newStereonet2D);
            SettableState<KinematicAnalysisSettings> kinematicAnalysisSettings = GetKinematicAnalysisSettingsState(newStereonet2D);
            SettableState<StereonetOverlaySettings> pStereonetOverlaySettingsState = GetStereonetOverlaySettingsState(newStereonet2D);
            // Mean-plane and best-fit-plane visibility use GlobalPlaneEntityVisibility rather than
            // a bool, so they carry more than an on/off flag.
            SettableState<GlobalPlaneEntityVisibility> globalMeanPlaneEntityVisibility = GetGlobalMeanPlaneEntityVisibilityState(newStereonet2D);
            SettableState<GlobalPlaneEntityVisibility> globalBestFitPlaneEntityVisibility = GetGlobalBestFitPlaneEntityVisibilityState(newStereonet2D);


            // The view is registered with the 2D entity view manager before the content view model
            // is built; that same manager is then passed into the constructor.
            toTrack.stereonet2DEntityViewManager.AddStereonet2DView(newStereonet2D);
            // The argument order must match the constructor exactly; several neighbouring
            // parameters share the types SettableState<bool> and SettableState<ContourOptions>, so
            // swapping two of them still compiles but wires the wrong state.
            docVM.ContentViewModel = new DipsStereonet2DUCViewModel(
                newStereonet2D,
                polesProviderDV,
                intersectionsDV,
                setsDV,
                foldsDV,
                reportingConvention,
                toTrack.Stereonet2DDisplayOptions,
                toTrack.GeneralSymbolDisplayOptions,
                toTrack.KinematicDisplayOptions,
                toTrack.WeightingSettings,
                toTrack.entityManager,
                docVM.processedDataVM,
                pVectorModeState,
                isWeighted,
                projectionMode,
                pPoleEntityOptionsState,
                symbolicSettings,
                pPoleVectorDensityContourSettingsState,
                intersectionVectorDensityContourSettings,
                quantitativeContourSettings,
                contourType,
                poleContourOptions,
                interesectionContourOptions,
                quantitativeContourOptions,
                pIntersectionTypeState,
                pSetVersusSetState,
                kinematicAnalysisSettings,
                globalMeanPlaneEntityVisibility,
                globalBestFitPlaneEntityVisibility,
                pStereonetOverlaySettingsState,


                poleEntityVisibility,
                intersectionEntityVisibility,
                contourEntityVisibility,
                kinematicAnalysisVisibility,
                highlightCriticalVectors,
                stereonetOverlayVisibility,
                userPlaneGroupVisibility,
                setWindowGroupVisibility,
                meanSetPlaneGroupVisibility,
                foldWindowGroupVisibility,
                foldGroupVisibility,
                traverseGroupVisibility,
                toolsGroupVisibility,
                textToolGroupVisibility, arrowToolGroupVisibility, lineToolGroupVisibility, polylineToolGroupVisibility, polygonToolGroupVisibility,
                rectangleToolGroupVisibility, ellipseToolGroupVisibility, trendLineToolGroupVisibility, coneToolGroupVisibility, pitchGridToolGroupVisibility,
                measureAngleToolGroupVisibility, planeIntersectionCalculatorToolGroupVisibility, lineIntersectionCalculatorToolGroupVisibility,
                toTrack.stereonet2DEntityViewManager,
                ws.OperationManager,
                toTrack.UndoRedoManager,
                toTrack.AutogeneratedTextManager,
                showLegend
                );
            // Of the views here, only the 2D stereonet calls InitializeCoordination, and it does
            // so after ContentViewModel has been assigned.
            docVM.InitializeCoordination();
            // Adding the document and then setting it active opens the new view as the focused
            // tab.
            ws.DocumentViews.AddProjectView(toTrack, docVM);
            ws.ActiveDocumentView = docVM;
            // The docMap entry is what the Remove method later uses to find this document; Add
            // throws if the same item is already mapped.
            docMap.Add(newStereonet2D, docVM);

            // Closing the tab removes the tracked view item from its set through
            // RemoveSelf().Do(), rather than closing the document directly.
            docVM.CloseAction += _ => newStereonet2D.RemoveSelf().Do();
        }

        /// <summary>
        /// Does nothing when the item has no document in docMap. Otherwise it disposes the content
        /// model, unregisters the view from the 2D entity manager, drops the map entry and closes
        /// the tab, in that order.
        /// </summary>
        private void RemoveStereonet2DView(ITrackableSetItem<Stereonet2DView> stereonet2D)
        {
            if (docMap.TryGetValue(stereonet2D, out DipsDocumentViewModel? vm))
            {
                (vm.ContentViewModel as IDipsStereonet2DViewModel)?.Dispose();
                // Mirrors AddStereonet2DView in the create method so the entity manager stops
                // tracking this view.
                toTrack.stereonet2DEntityViewManager.RemoveStereonet2DView(stereonet2D);
                docMap.Remove(stereonet2D);
                // The document is closed last, after its content has been disposed and unmapped.
                ws.DocumentViews.CloseDocumentView(vm);
            }
        }

        /// <summary>
        /// Builds the 3D stereonet document in the same way as the 2D one, but with a smaller set
        /// of states and no tool groups, kinematic analysis or intersection calculators.
        /// </summary>
        private void CreateStereonet3DView(ITrackableSetItem<Stereonet3DView> newStereonet3D)
        {
            // In a DipsWorkspace, the view is skipped when CheckOpenGLSupport is null or reports
            // Supported false. Nothing is registered or mapped in that case, so a later
            // RemoveStereonet3DView finds no entry and does nothing. Other workspace types skip
            // the check.
            if (ws is DipsWorkspace dipsWorkspace && !(dipsWorkspace.CheckOpenGLSupport?.Invoke().Supported ?? false))
                return;

            // Same filter state and view-state key scheme as the 2D view, so both document kinds
            // key their saved state by their own ID.
            SettableState<ProtoReference<DataFilter>> fv = GetActiveFilterState(newStereonet3D);
            DipsDocumentViewModel docVM = new(
                toTrack,
                newStereonet3D.Value.ViewName,
                DipsIconLibraryMap.Preset3DStereonet.Name,
                fv,
                "ViewStateID_" + newStereonet3D.GetProtoReference().ID.ID.Replace("-", ""));

            //State dependencies
            DynamicValue<IPolesProvider> polesProviderDV = DynamicValue.Bind(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).GetPolesProviderDV());
            // As in the 2D view, poles use Bind to flatten a nested dynamic value, while
            // intersections, sets and folds are plain projections of the compute run.
            DynamicValue<ComputeIntersections> intersectionsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Intersections);
            DynamicValue<ComputeSets> setsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Sets);
            DynamicValue<ComputeFolds> foldsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Folds);

            // These per-view visibility states cover only the groups the 3D view shows; the
            // contour states are fetched inline in the constructor call below.
            SettableState<bool> poleEntityVisibility = GetPoleEntityVisibilityState(newStereonet3D);
            SettableState<bool> userPlaneGroupVisibility = GetUserPlaneGroupVisibilityState(newStereonet3D);
            SettableState<bool> setWindowGroupVisibility = GetSetWindowGroupVisibilityState(newStereonet3D);
            SettableState<bool> meanSetPlaneGroupVisibility = GetMeanSetPlaneGroupVisibilityState(newStereonet3D);
            SettableState<bool> traverseGroupVisibility = GetTraverseGroupVisibilityState(newStereonet3D);
            SettableState<bool> intersectionEntityVisibility = GetIntersectionEntityVisibilityState(newStereonet3D);
            SettableState<bool> foldWindowGroupVisibility = GetFoldWindowGroupVisibilityState(newStereonet3D);
            SettableState<bool> foldGroupVisibility = GetFoldGroupVisibilityState(newStereonet3D);
            SettableState<bool> pShowLegendState = GetShowLegendState(newStereonet3D);
            // Mean-plane and best-fit-plane visibility come from the same getters as the 2D view
            // but are read from this 3D view item, so the two views keep separate settings.
            SettableState<GlobalPlaneEntityVisibility> globalMeanPlaneEntityVisibility = GetGlobalMeanPlaneEntityVisibilityState(newStereonet3D);
            SettableState<GlobalPlaneEntityVisibility> globalBestFitPlaneEntityVisibility = GetGlobalBestFitPlaneEntityVisibilityState(newStereonet3D);
            SettableState<StereonetOverlaySettings> overlaySettings = GetStereonetOverlaySettingsState(newStereonet3D);
            SettableState<bool> stereonetOverlayVisibility = GetStereonetOverlayVisibilityState(newStereonet3D);


            SettableState<bool> isWeighted = GetIsWeightedState(newStereonet3D);
            SettableState<PoleEntityOptions> pPoleEntityOptionsState = GetPoleEntityOptionsState(newStereonet3D);
            SettableState<SymbolicSettings> pSymbolicSettings = GetSymbolicSettingsState(newStereonet3D);
            SettableState<eIntersectionType> pIntersectionTypeState = GetIntersectionTypeState(newStereonet3D);
            SettableState<SetVersusSet> pSetVersusSetState = GetSetVersusSetState(newStereonet3D);

            // Registration with the 3D entity view manager happens before the content view model
            // is built, which then receives that manager.
            toTrack.stereonet3DEntityViewManager.AddStereonet3DView(newStereonet3D);
            // Contour, vector-mode and contour-visibility states are read directly from the view
            // item as arguments. The argument order must match the constructor, since many
            // parameters share a type.
            docVM.ContentViewModel = new DipsStereonet3DUCViewModel(
                newStereonet3D,
                polesProviderDV,
                intersectionsDV,
                setsDV,
                foldsDV,
                reportingConvention,
                toTrack.Stereonet3DDisplayOptions,
                toTrack.GeneralSymbolDisplayOptions,
                toTrack.WeightingSettings,
                toTrack.entityManager,
                isWeighted,
                pPoleEntityOptionsState,
                pSymbolicSettings,
                pIntersectionTypeState,
                pSetVersusSetState,
                poleEntityVisibility,
                intersectionEntityVisibility,
                GetVectorModeState(newStereonet3D),
                GetPoleVectorDensityContourSettingsState(newStereonet3D),
                GetIntersectionVectorDensityContourSettingsState(newStereonet3D),
                GetQuantitativeContourSettingsState(newStereonet3D),
                GetContourTypeState(newStereonet3D),
                GetPoleVectorContourOptionsState(newStereonet3D),
                GetIntersectionVectorContourOptionsState(newStereonet3D),
                GetQuantitativeContourOptionsState(newStereonet3D),
                GetContourEntityVisibilityState(newStereonet3D),
                docVM.processedDataVM,
                userPlaneGroupVisibility,
                setWindowGroupVisibility,
                meanSetPlaneGroupVisibility,
                traverseGroupVisibility,
                foldWindowGroupVisibility,
                foldGroupVisibility,
                globalMeanPlaneEntityVisibility,
                globalBestFitPlaneEntityVisibility,
                overlaySettings,
                stereonetOverlayVisibility,
                toTrack.stereonet3DEntityViewManager,
                ws.OperationManager,
                toTrack.UndoRedoManager,
                pShowLegendState);

            // Unlike the 2D view, no InitializeCoordination call is made here before the document
            // is added and activated.
            ws.DocumentViews.AddProjectView(toTrack, docVM);
            ws.ActiveDocumentView = docVM;
            docMap.Add(newStereonet3D, docVM);

            // Closing the tab removes the 3D view item from its tracked set.
            docVM.CloseAction += _ => newStereonet3D.RemoveSelf().Do();
        }

        /// <summary>
        /// Same teardown as the 2D view, using the 3D view model interface and the 3D entity view
        /// manager; does nothing when the item is not in docMap.
        /// </summary>
        private void RemoveStereonet3DView(ITrackableSetItem<Stereonet3DView> stereonet3D)
        {
            if (docMap.TryGetValue(stereonet3D, out DipsDocumentViewModel? vm))
            {
                (vm.ContentViewModel as IDipsStereonet3DViewModel)?.Dispose();
                // Unregisters from the 3D entity manager, matching the AddStereonet3DView call
                // made during creation.
                toTrack.stereonet3DEntityViewManager.RemoveStereonet3DView(stereonet3D);
                docMap.Remove(stereonet3D);
                ws.DocumentViews.CloseDocumentView(vm);
            }
        }

        /// <summary>
        /// Builds the rosette document from rosette settings, the filter-driven poles provider,
        /// projection mode and the annotation tool visibility states.
        /// </summary>
        private void CreateRosetteView(ITrackableSetItem<RosetteView> newRosette)
        {
            SettableState<ProtoReference<DataFilter>> fv = GetActiveFilterState(newRosette);
            // Uses the same key format as the other views: the view ID with hyphens removed,
            // prefixed with "ViewStateID_".
            DipsDocumentViewModel docVM = new(
                toTrack,
                newRosette.Value.ViewName, DipsIconLibraryMap.PresetRosette.Name,
                fv, "ViewStateID_" + newRosette.GetProtoReference().ID.ID.Replace("-", ""));
            // Rosette settings and user plane visibility are stored per view item, like the
            // stereonet states.
            SettableState<RosetteSettings> pRosetteSettingsState = GetRosetteSettingsState(newRosette);
            SettableState<bool> userPlaneGroupVisibility = GetUserPlaneGroupVisibilityState(newRosette);

            //State dependencies
            DynamicValue<IPolesProvider> polesProviderDV = DynamicValue.Bind(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).GetPolesProviderDV());

            // Projection mode is read with the same getter as the stereonet views, but from the
            // rosette item. Only the text, arrow, line, polyline, polygon, rectangle, ellipse and
            // trend-line tool groups are gathered here.
            SettableState<StereonetProjectionMode> projectionMode = GetProjectionModeState(newRosette);
            SettableState<bool> toolsGroupVisibility = GetToolsGroupVisibilityState(newRosette);
            SettableState<bool> textToolGroupVisibility = GetTextToolGroupVisibilityState(newRosette);
            SettableState<bool> arrowToolGroupVisibility = GetArrowToolGroupVisibilityState(newRosette);
            SettableState<bool> lineToolGroupVisibility = GetLineToolGroupVisibilityState(newRosette);
            SettableState<bool> polylineToolGroupVisibility = GetPolylineToolGroupVisibilityState(newRosette);
            SettableState<bool> polygonToolGroupVisibility = GetPolygonToolGroupVisibilityState(newRosette);
            SettableState<bool> rectangleToolGroupVisibility = GetRectangleToolGroupVisibilityState(newRosette);
            SettableState<bool> ellipseToolGroupVisibility = GetEllipseToolGroupVisibilityState(newRosette);
            SettableState<bool> trendLineToolGroupVisibility = GetTrendLineToolGroupVisibilityState(newRosette);
            SettableState<bool> pShowLegendState = GetShowLegendState(newRosette);

            // Registered with the rosette entity view manager before construction; the view model
            // receives that manager.
            toTrack.rosetteEntityViewManager.AddRosetteView(newRosette);
            // Rosettes use only the poles provider from the compute run; intersections, sets and
            // folds are not passed in.
            docVM.ContentViewModel = new DipsRosetteUCViewModel(
                newRosette,
                pRosetteSettingsState,
                toTrack.entityManager,
                reportingConvention,
                toTrack.RosettePlotDisplayOptions,
                polesProviderDV, projectionMode, userPlaneGroupVisibility, toolsGroupVisibility, textToolGroupVisibility, arrowToolGroupVisibility, lineToolGroupVisibility,
                polylineToolGroupVisibility, polygonToolGroupVisibility, rectangleToolGroupVisibility, ellipseToolGroupVisibility, trendLineToolGroupVisibility,
                toTrack.rosetteEntityViewManager,
                ws.OperationManager,
                toTrack.UndoRedoManager,
                toTrack.AutogeneratedTextManager,
                pShowLegendState);

            // The rosette tab is opened, focused and mapped in the same order as the stereonet
            // tabs.
            ws.DocumentViews.AddProjectView(toTrack, docVM);
            ws.ActiveDocumentView = docVM;
            docMap.Add(newRosette, docVM);

            // Closing the tab removes the rosette item from its tracked set.
            docVM.CloseAction += _ => newRosette.RemoveSelf().Do();
        }

        /// <summary>
        /// Rosette teardown: does nothing when the item is unmapped, otherwise it disposes,
        /// unregisters, unmaps and closes the tab.
        /// </summary>
        private void RemoveRosetteView(ITrackableSetItem<RosetteView> rosette)
        {
            // The content model is cast to the concrete DipsRosetteUCViewModel rather than an
            // interface before Dispose is called; if the cast fails, disposal is skipped.
            if (docMap.TryGetValue(rosette, out DipsDocumentViewModel? docVM))
            {
                (docVM.ContentViewModel as DipsRosetteUCViewModel)?.Dispose();
                // Matches AddRosetteView so the rosette entity manager stops tracking this view.
                toTrack.rosetteEntityViewManager.RemoveRosetteView(rosette);
                docMap.Remove(rosette);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Builds the qualitative/quantitative chart document. Its content model is built only from
        /// the processed data and this chart's settings and chart type; no entity view manager is
        /// involved.
        /// </summary>
        private void CreateQualitativeQuantitativeAnalysisChartView(ITrackableSetItem<QualitativeQuantitativeChartView> newChart)
        {
            // The filter state reaches the chart only through the document view model, whose
            // processedDataVM is passed to the chart.
            SettableState<ProtoReference<DataFilter>> fv = GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new(
                toTrack,
                newChart.Value.ViewName, DipsIconLibraryMap.ChartQualitativeQuantitative.Name,
                fv, "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));
            // Settings and chart type are stored on this chart item, so each chart keeps its own
            // choices.
            SettableState<QualitativeQuantitativeAnalysisSettings> chartSettings = GetQualitativeQuantitativeSettingsState(newChart);
            SettableState<eQualitativeQuantitativeChartType> chartType = GetQualitativeQuantitativeChartTypeState(newChart);

            // The chart reads processedDataVM from the document view model, so the document must
            // be constructed first.
            docVM.ContentViewModel = new DipsQualitativeQuantitativeAnalysisChartUCViewModel(docVM.processedDataVM, chartSettings, chartType);
            ws.DocumentViews.AddProjectView(toTrack, docVM);
            ws.ActiveDocumentView = docVM;
            docMap.Add(newChart, docVM);

            // Closing the chart tab removes the chart item from its tracked set.
            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }

        /// <summary>
        /// Chart teardown disposes any IDisposable content, drops the map entry and closes the tab.
        /// No entity manager is involved, because none was registered at creation.
        /// </summary>
        private void RemoveQualitativeQuantitativeAnalysisChartView(ITrackableSetItem<QualitativeQuantitativeChartView> chart)
        {
            // Does nothing when the chart has no mapped document.
            if (docMap.TryGetValue(chart, out DipsDocumentViewModel? docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Builds the joint spacing chart document from processed data, the project's sets and
        /// orientation data sets, filter-driven compute sets, a bias threshold and this chart's
        /// settings.
        /// </summary>
        private void CreateJointSpacingAnalysisChartView(ITrackableSetItem<JointSpacingChartView> newChart)
        {
            SettableState<ProtoReference<DataFilter>> fv = GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new(
                toTrack,
                newChart.Value.ViewName, DipsIconLibraryMap.JointSpacing.Name,
                fv, "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            //State dependencies
            DynamicValue<ComputeSets> setsDV = DynamicValue.Map(fv, filter => toTrack.dipsEngine.GetComputeRun(filter).Sets);
            // The bias threshold comes straight from the engine's minimum bias angle dynamic
            // value, not from this chart or its filter, so it is shared by every chart that reads
            // it.
            DynamicValue<double> biasThreshold = toTrack.dipsEngine.minimumBiasAngleDV;
            // Joint spacing settings are stored on this chart item.
            SettableState<JointSpacingAnalysisSettings> chartSettings = GetJointSpacingSettingsState(newChart);

            // The engine itself is also passed in, alongside the filtered sets and the
            // project-wide entity collections.
            docVM.ContentViewModel = new DipsJointSpacingChartUCViewModel(docVM.processedDataVM, toTrack.entityManager.Sets, toTrack.entityManager.OrientationDataSets, setsDV, biasThreshold, chartSettings, toTrack.dipsEngine);
            // As with the other views, the tab is added, made active and mapped so that later
            // removal can find it.
            ws.DocumentViews.AddProjectView(toTrack, docVM);
            ws.ActiveDocumentView = docVM;
            docMap.Add(newChart, docVM);

            // Closing the tab removes the joint spacing chart item from its tracked set.
            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }
    }
}
