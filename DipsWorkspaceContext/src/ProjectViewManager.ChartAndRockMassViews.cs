/*
 * Creates and tears down the document views for tracked chart items and rock mass view items. Each
 * Create method builds a DipsDocumentViewModel from the item's view name, an icon and a filter
 * state taken for that item. It then attaches a content view model fed by that document's
 * processed data and the item's own settings state, adds the document to the workspace, makes it
 * active and records it in docMap. Each Remove method looks the item up in docMap and, if found,
 * disposes the content view model, drops the mapping and closes the document. Closing a document
 * from the UI hands removal back to the tracked item through CloseAction.
 */
namespace DipsWorkspaceContext
{
    using System;
    using LORRAVIA.CommonCode;
    using DipsAPI;
    using DipsProject;
    using DipsProject.ViewModels;
    using LORRAVIA.IconLibrary;

    public partial class ProjectViewManager
    {
        /// <summary>
        /// An item with no entry in docMap is ignored. When the item is found, the content view
        /// model is disposed only if it implements IDisposable, then the mapping is dropped and the
        /// document view is closed.
        /// </summary>
        private void RemoveJointSpacingAnalysisChartView(ITrackableSetItem<JointSpacingChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        private void CreateJointFrequencyAnalysisChartView(ITrackableSetItem<JointFrequencyChartView> newChart)
        {
            // Each DocumentViewModel needs its own SettableState instances

            var filter = this.GetActiveFilterState(newChart);
            // The view state key is the item's proto ID with hyphens stripped: an ID of "a1-b2-c3"
            // gives "ViewStateID_a1b2c3", so each chart ID yields its own key.
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                this.toTrack,
                newChart.Value.ViewName,
                DipsIconLibraryMap.JointFrequency.Name,
                filter,
                "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            // Settings state is taken per chart item, like the filter, so two frequency charts can
            // hold different settings.
            var jointSetSettings = this.GetJointFrequencySettingsState(newChart);

            // The content view model reads docVM.processedDataVM, which the document built with
            // this chart's filter state, so the chart shows data filtered for this view alone.
            docVM.ContentViewModel = new DipsJointFrequencyChartUCViewModel(
                docVM.processedDataVM,
                this.toTrack.UnitsVM,
                this.toTrack.entityManager.OrientationDataSets,
                jointSetSettings,
                this.toTrack.dipsEngine);

            ws.DocumentViews.AddProjectView(toTrack, docVM);

            // The view is made active and then mapped; the matching Remove method can only tear
            // down views registered in docMap here.
            ws.ActiveDocumentView = docVM;
            this.docMap.Add(newChart, docVM);

            // Closing the document asks the tracked item to remove itself instead of closing the
            // view directly, so the document view is left for the Remove method to dispose, unmap
            // and close.
            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }

        private void RemoveJointFrequencyAnalysisChartView(ITrackableSetItem<JointFrequencyChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Same steps as the joint frequency chart, differing only in the icon, the settings state
        /// and the content view model type.
        /// </summary>
        private void CreateRQDAnalysisChartView(ITrackableSetItem<RQDAnalysisChartView> newChart)
        {
            // Each DocumentViewModel needs its own SettableState instances

            var filter = this.GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                this.toTrack,
                newChart.Value.ViewName,
                DipsIconLibraryMap.RQDAnalysis.Name,
                filter,
                "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            var rqdSettings = this.GetRQDSettingsState(newChart);

            docVM.ContentViewModel = new DipsRQDChartUCViewModel(
                docVM.processedDataVM,
                this.toTrack.UnitsVM,
                this.toTrack.entityManager.OrientationDataSets,
                rqdSettings,
                this.toTrack.dipsEngine);

            ws.DocumentViews.AddProjectView(toTrack, docVM);

            ws.ActiveDocumentView = docVM;
            this.docMap.Add(newChart, docVM);

            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }
        private void RemoveRQDAnalysisChartView(ITrackableSetItem<RQDAnalysisChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Histogram, cumulative and scatter content view models take only processed data and their
        /// settings state, without units, orientation data sets or the engine.
        /// </summary>
        private void CreateHistogramChartView(ITrackableSetItem<HistogramChartView> newChart)
        {
            // Each DocumentViewModel needs its own SettableState instances

            var filter = this.GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                this.toTrack,
                newChart.Value.ViewName,
                IconLibraryMap.GraphChart.Name,
                filter,
                "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            var histogramSettings = this.GetHistogramSettingsState(newChart);

            docVM.ContentViewModel = new DipsHistogramChartUCViewModel(
                docVM.processedDataVM,
                histogramSettings);

            ws.DocumentViews.AddProjectView(toTrack, docVM);

            ws.ActiveDocumentView = docVM;
            this.docMap.Add(newChart, docVM);

            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }

        private void RemoveHistogramChartView(ITrackableSetItem<HistogramChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Same pattern as the histogram view, with the cumulative icon, settings state and content
        /// view model.
        /// </summary>
        private void CreateCumulativeChartView(ITrackableSetItem<CumulativeChartView> newChart)
        {
            // Each DocumentViewModel needs its own SettableState instances

            var filter = this.GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                this.toTrack,
                newChart.Value.ViewName,
                IconLibraryMap.GraphCumulative.Name,
                filter,
                "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            var cumulativeSettings = this.GetCumulativeSettingsState(newChart);

            docVM.ContentViewModel = new DipsCumulativeChartUCViewModel(
                docVM.processedDataVM,
                cumulativeSettings);

            ws.DocumentViews.AddProjectView(toTrack, docVM);

            ws.ActiveDocumentView = docVM;
            this.docMap.Add(newChart, docVM);

            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }

        private void RemoveCumulativeChartView(ITrackableSetItem<CumulativeChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Same pattern as the histogram view, with the scatter icon, settings state and content
        /// view model.
        /// </summary>
        private void CreateScatterChartView(ITrackableSetItem<ScatterChartView> newChart)
        {
            // Each DocumentViewModel needs its own SettableState instances

            var filter = this.GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                this.toTrack,
                newChart.Value.ViewName,
                IconLibraryMap.GraphScatter.Name,
                filter,
                "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            var scatterSettings = this.GetScatterSettingsState(newChart);

            docVM.ContentViewModel = new DipsScatterChartUCViewModel(
                docVM.processedDataVM,
                scatterSettings);

            ws.DocumentViews.AddProjectView(toTrack, docVM);

            ws.ActiveDocumentView = docVM;
            this.docMap.Add(newChart, docVM);

            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }

        private void RemoveScatterChartView(ITrackableSetItem<ScatterChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        private void CreateKinematicSensitivityChartView(ITrackableSetItem<KinematicSensitivityChartView> newChart)
        {
            // Each DocumentViewModel needs its own SettableState instances

            var filter = this.GetActiveFilterState(newChart);
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                this.toTrack,
                newChart.Value.ViewName,
                DipsIconLibraryMap.KinematicSensitivity.Name,
                filter,
                "ViewStateID_" + newChart.GetProtoReference().ID.ID.Replace("-", ""));

            var settings = this.GetKinematicSensitivitySettingsState(newChart);

            // Intersections are derived from the filter state: the value comes from the engine's
            // compute run for the current filter, so the chart's intersections follow this view's
            // filter rather than a shared one.
            var intersections = DynamicValue.Map(filter,
                filter => this.toTrack.dipsEngine.GetComputeRun(filter).Intersections);

            docVM.ContentViewModel = new DipsKinematicSensitivityChartUCViewModel(
                docVM.processedDataVM,
                toTrack.entityManager.Sets,
                intersections,
                settings);

            ws.DocumentViews.AddProjectView(toTrack, docVM);

            ws.ActiveDocumentView = docVM;
            this.docMap.Add(newChart, docVM);

            docVM.CloseAction += _ => newChart.RemoveSelf().Do();
        }

        private void RemoveKinematicSensitivityChartView(ITrackableSetItem<KinematicSensitivityChartView> chart)
        {
            if (this.docMap.TryGetValue(chart, out var docVM))
            {
                (docVM.ContentViewModel as IDisposable)?.Dispose();
                docMap.Remove(chart);
                ws.DocumentViews.CloseDocumentView(docVM);
            }
        }

        /// <summary>
        /// Unlike the charts, the filter and every display setting come from rock mass sub-state
        /// sources keyed by this view item, and the view state key uses the "RockMassViewStateID_"
        /// prefix.
        /// </summary>
        private void CreateRockMassView(ITrackableSetItem<RockMassView> newRockMassView)
        {
            // Each DocumentViewModel needs its own SettableState instances

            // Domain filter
            var filter = activeFilterSubState_RockMass.GetSettableSubState(newRockMassView);

            // Set up the document view
            DipsDocumentViewModel docVM = new DipsDocumentViewModel(
                 this.toTrack,
                 newRockMassView.Value.ViewName,
                 DipsIconLibraryMap.RockMass.Name,
                 filter,
                 "RockMassViewStateID_" + newRockMassView.GetProtoReference().ID.ID.Replace("-", ""));

            // Substates
            var traverseIsVisibleSettableState = traverseIsVisibleSubState_RockMass.GetSettableSubState(newRockMassView);
            // Each display option gets its own settable sub-state for this view item, so toggling
            // visibility, color, transparency or legend in one rock mass view leaves other rock
            // mass views unchanged.
            var dfnRootGroupVisibilitySettableState = dfnRootGroupVisibilitySubState_RockMass.GetSettableSubState(newRockMassView);
            var polePlanesVisibleSettableState = polePlanesVisibleSubState_RockMass.GetSettableSubState(newRockMassView);
            var polePlanesColorSettableState = polePlanesColorSubState_RockMass.GetSettableSubState(newRockMassView);
            var polePlanesTransparencySettableState = polePlanesTransparencySubState_RockMass.GetSettableSubState(newRockMassView);
            var showLegendSettableState = showLegendSubState_RockMass.GetSettableSubState(newRockMassView);

            // The view item is registered with the rock mass view manager before the content view
            // model is built; RemoveRockMassView unregisters it.
            this.toTrack.rockMassViewManager.AddRockMassView(newRockMassView);

            // The content view model receives the project-wide weighting and display options
            // alongside the per-view sub-states, and also docVM itself.
            docVM.ContentViewModel = new RockMassUCViewModel(
                this.toTrack,
                docVM.processedDataVM,
                toTrack.entityManager,
                newRockMassView,
                traverseIsVisibleSettableState,
                dfnRootGroupVisibilitySettableState,
                polePlanesVisibleSettableState,
                polePlanesColorSettableState,
                polePlanesTransparencySettableState,
                toTrack.WeightingSettings,
                toTrack.GeneralSymbolDisplayOptions,
                toTrack.RockMassDisplayOptions,
                showLegendSettableState,
                docVM
            );

            // Here the mapping is recorded before the document is added and made active, and it is
            // written through the indexer rather than Add.
            docMap[newRockMassView] = docVM;
            ws.DocumentViews.AddProjectView(toTrack, docVM);
            ws.ActiveDocumentView = docVM;

            docVM.CloseAction += _ => newRockMassView.RemoveSelf().Do();

        }

        /// <summary>
        /// Disposes the content view model only when it is a RockMassUCViewModel. It then
        /// unregisters the item from the rock mass view manager before dropping the mapping and
        /// closing the document; an item with no entry in docMap is ignored.
        /// </summary>
        private void RemoveRockMassView(ITrackableSetItem<RockMassView> rockMassView)
        {
            if (this.docMap.TryGetValue(rockMassView, out var docVM))
            {
                // Dispose the RockMassUCViewModel
                if (docVM.ContentViewModel is RockMassUCViewModel view)
                    view.Dispose();

                this.toTrack.rockMassViewManager.RemoveRockMassView(rockMassView);
                this.docMap.Remove(rockMassView);
                this.ws.DocumentViews.CloseDocumentView(docVM);
            }
        }
    }
}
