/*
 * Implements the stereonet-related commands for sets, manual clustering, kinematic analysis,
 * folds, overlays, rosette options and pole selection. Most commands read the active document view
 * from avr, mark a named operation on its OperationManager, and then either launch a modeless
 * dialog or place a temporary entity. Changes are committed from the dialog's Closing event or the
 * entity's Added event through Do(), and the idle state is restored there. Manual clustering runs
 * from placement of temporary cluster centres, through building sets from those guesses, to adding
 * them to the project. The set and fold edit and delete commands act on whichever entity
 * _selectedVisibilityObject holds.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using BearingData = DipsData.BearingData;
using FreehandWindow = DipsData.FeatureAnalysis.FreehandWindow;

namespace DipsProject
{
    /// <summary>
    /// Class to handle commands related to the Stereonet plot
    /// </summary>
    public sealed partial class StereonetCommands : CommandList
    {
        /// <summary>
        /// Only sets up the temporary placement entity and its callback; the rest of the clustering
        /// work runs later, when the Added event fires. Every path through the callback removes the
        /// temporary entity and leaves the operation manager idle, either directly or through
        /// PerformFuzzyClusterAnalysis.
        /// </summary>
        private void StartClusterPlacementLoop(DipsDocumentViewModel dipsDocumentViewModel, DipsStereonet2DUCViewModel cvm, Project dipsProj,
            ManualClusterAnalysisSettings options)
        {
            // Putting the entity into placing and Add mode lets the user click cluster centres
            // onto the stereonet before the analysis runs.
            TempClusterCentersPlacementEntity tempClustersEntity = cvm.SetManager.AddTempClusters(options);
            tempClustersEntity.IsPlacing = true;
            tempClustersEntity.EntityMode = eEntityMode.Add;

            // The success flag is false when placement is abandoned, so nothing is computed in
            // that case.
            tempClustersEntity.Added += (success) =>
            {
                if (!success)
                {
                    // On cancel the entity is removed here and the callback returns early,
                    // skipping the removal at the end.
                    cvm.SetManager.RemoveTempClusters(tempClustersEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                if (tempClustersEntity.ClusterCenters.Count > 0)
                {
                    // Each placed centre becomes one initial guess, so three clicked centres give
                    // three guesses and overwrite any guesses already in options.
                    options.InitialGuesses = tempClustersEntity.ClusterCenters
                        .Select(tc => new TrendPlunge() { Trend = new(tc.Trend), Plunge = new(tc.Plunge) })
                        .ToList();

                    // This call restores the idle state on every one of its own paths, so no
                    // SetIdleState follows it here.
                    PerformFuzzyClusterAnalysis(dipsDocumentViewModel, cvm, dipsProj, options);
                }
                else
                {
                    avr?.OperationManager?.SetIdleState();
                }

                // The temporary centres are removed only after the analysis returns, so they stay
                // visible while the sets are built.
                cvm.SetManager.RemoveTempClusters(tempClustersEntity);
            };
        }

        /// <summary>
        /// Builds cluster sets from the poles of the whole document, using options.InitialGuesses
        /// as seeds, and adds them to the project. Each early exit shows a message where needed and
        /// returns the operation manager to idle.
        /// </summary>
        private void PerformFuzzyClusterAnalysis(
            DipsDocumentViewModel dipsDocumentViewModel,
            DipsStereonet2DUCViewModel cvm,
            Project dipsProj,
            ManualClusterAnalysisSettings options)
        {
            // With no seeds there is nothing to cluster, so the operation ends quietly without an
            // error message.
            if (!options.InitialGuesses.Any())
            {
                avr?.OperationManager?.SetIdleState();
                return;
            }

            // Get all poles from the document
            var allPoles = dipsDocumentViewModel.processedDataVM.GetAllPoles();
            // Cast<Pole> throws InvalidCastException if any returned item is not a Pole; a null
            // result from GetAllPoles is handled by the check below.
            var data = allPoles?.Cast<Pole>().ToList();

            if (data == null || data.Count == 0)
            {
                dialogLauncher.ShowErrorMessageBox("No Data", "No poles available for fuzzy clustering analysis.");
                avr?.OperationManager?.SetIdleState();
                return;
            }

            // The new sets are not in entityManager until AddManualClusterSetsToProject runs, so
            // names issued during this build are tracked here. Without this list, each call to the
            // name generator would see the same existing names and could return a duplicate
            // default name for every cluster.
            var pendingNames = new List<string>();
            var (clusterSets, error) = ClusterSetFactory.BuildManualClusterSets(
                data,
                options,
                () => {
                    var existingNames = dipsProj.entityManager.Sets.GetAllTrackedStates.Select(x => x.Value.ID)
                        .Concat(pendingNames);
                    var name = NameGenerationHelper.GetNextUniqueDefaultName("Set", existingNames);
                    pendingNames.Add(name);
                    return name;
                });

            // A non-null error means no sets are added; the message text comes from the factory.
            if (error != null)
            {
                dialogLauncher.ShowErrorMessageBox("Clustering Failed", error);
                avr?.OperationManager?.SetIdleState();
                return;
            }

            // Each built set is wrapped in its own ProtoReference so all of them can be added to
            // the entity manager in one call.
            var setEntities = clusterSets.Select(x => ProtoReference<SetEntityInfo>.Create(x)).ToList();
            ClusterSetFactory.AddManualClusterSetsToProject(dipsProj.entityManager, setEntities);

            avr?.OperationManager?.SetIdleState();
        }

        /// <summary>
        /// Forwards to the edit command of the selected set window, whether it is circular, curved
        /// or freehand; any other selection does nothing.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanEditSelectedSet))]
        private void EditSet()
        {
            if (_selectedVisibilityObject is CircularSetWindowEntity csw)
            {
                csw.EditSetCommand.Execute(null);
            }
            else if (_selectedVisibilityObject is CurvedSetWindowEntity cw)
            {
                cw.EditSetCommand.Execute(null);
            }
            else if (_selectedVisibilityObject is FreehandSetWindowEntity fsw)
            {
                fsw.EditSetCommand.Execute(null);
            }
        }

        /// <summary>
        /// Deletion is delegated to the selected window's own DeleteCommand, so each window type
        /// handles its own removal.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsSetEntitySelected))]
        private void DeleteSet()
        {
            if (_selectedVisibilityObject is CircularSetWindowEntity csw)
            {
                csw.DeleteCommand.Execute(null);
            }
            else if (_selectedVisibilityObject is CurvedSetWindowEntity cw)
            {
                cw.DeleteCommand.Execute(null);
            }
            else if (_selectedVisibilityObject is FreehandSetWindowEntity fsw)
            {
                fsw.DeleteCommand.Execute(null);
            }
        }

        [RelayCommand(CanExecute = nameof(CanDeleteAllSets))]
        private void DeleteAllSets()
        {
            if (avr?.ActiveDocumentView?.Project is not Project dipsProj)
                return;

            // Aggregate without a seed throws on an empty sequence, which is why the Any() check
            // comes first. The removals are chained in reverse tracked order into one action named
            // "Delete all sets" and run by a single Do() call.
            if (dipsProj.entityManager.Sets.GetAllTrackedStates.Any())
                dipsProj.entityManager.Sets.GetAllTrackedStates.Reverse().Select(item => item.RemoveSelf()).Aggregate((acc, next) => acc.Append(next)).Rename("Delete all sets").Do();
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void DeleteAllUserPlanes()
        {
            if (avr?.ActiveDocumentView?.Project is not Project dipsProj)
                return;

            // Uses the same combined-removal pattern as DeleteAllSets, applied to the user planes.
            if (dipsProj.entityManager.UserPlanes.GetAllTrackedStates.Any())
                dipsProj.entityManager.UserPlanes.GetAllTrackedStates.Reverse().Select(item => item.RemoveSelf()).Aggregate((acc, next) => acc.Append(next)).Rename("Delete all user planes").Do();
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void SlopeKinematicAnalysis()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonetCVM)
                return;

            // The kinematic analysis entity of the 2D stereonet owns the editing workflow, so this
            // command only triggers it.
            stereonetCVM.kinematicAnalysisEntity.EditKinematicAnalysisCommand.Execute(null);
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void SlopeKinematicSensitivity()
        {
            // Any content view model that implements IStereonetSettings qualifies, not only the 2D
            // stereonet.
            if (avr?.ActiveDocumentView?.ContentViewModel is not IStereonetSettings stereonetCVM)
                return;

            if (avr?.ActiveDocumentView?.Project is not Project dipsProj)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Kinematic sensitivity"));

            // The three nullable settings are read with .Value, which throws
            // InvalidOperationException if any of them is null. All current sets are passed in as
            // proto references, so the dialog can offer them as choices.
            var settingsVM = new KinematicSensitivityAnalysisDialogVM(
                KinematicSensitivityHelper.GetKinematicSensitivitySettingsFromKinematicAnalysisSettings(
                    stereonetCVM.KinematicAnalysisSettings!.Value,
                    stereonetCVM.IntersectionType!.Value,
                    stereonetCVM.SetVersusSet!.Value,
                    3d),
                dipsProj.entityManager.Sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());

            // The dialog is modeless, so the chart is added and idle is restored when it closes,
            // not after ShowDialog returns.
            settingsVM.Closing += (o, e) =>
            {
                // Idle is restored before the result is checked, so both cancel and OK end the
                // operation.
                avr?.OperationManager?.SetIdleState();
                if (settingsVM.DialogResult)
                {
                    var kinematicSensitivity = new KinematicSensitivityChartView()
                    {
                        ViewName = DipsDocumentViewModel.KINEMATIC_SENSITIVITY_CHART_VIEW_NAME,
                        KinematicSensitivitySettings = settingsVM.GetModel(),
                    };

                    // An accepted dialog appends a new chart view under the fixed kinematic
                    // sensitivity view name; existing chart views are left as they are.
                    dipsProj.KinematicSensitivityChartViews.Append(ProtoReference<KinematicSensitivityChartView>.Create(kinematicSensitivity)).Do();
                }
            };

            dialogLauncher.ShowDialog(settingsVM, waitForClose: false);
        }

        [RelayCommand(CanExecute = nameof(CanAddFold))]
        private void AddFoldAnalysis()
        {
            // Retrieve relevant core objects
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonetCVM)
                return;

            // The operation stays active through both placement and the dialog, and is cleared
            // only in the failure branch or in the dialog's Closing handler.
            avr?.OperationManager?.SetOperation(new Operation("Add freehand fold window"));

            // The primary window starts with an empty, non-closed point list that the user fills
            // in by drawing in Add mode.
            var tempPrimaryFoldWindowInfo = new EntityManager.TempFoldWindowInfo(proj.EntityColorDisplayOptions!.Value.Fold, proj.entityManager.GetNextUniqueDefaultFoldName(),
                new FreehandWindow(new List<BearingData.TrendPlunge>(), false));
            
            var tempPrimaryFoldWindowEntity = stereonetCVM.FoldManager.AddTempFoldWindow(tempPrimaryFoldWindowInfo);
            tempPrimaryFoldWindowEntity.EntityMode = eEntityMode.Add;

            // Create the secondary info once
            var tempSecondaryFoldWindowInfo = new EntityManager.TempFoldWindowInfo(proj.EntityColorDisplayOptions!.Value.Fold, proj.entityManager.GetNextUniqueDefaultFoldName(),
                new FreehandWindow(new List<BearingData.TrendPlunge>(), false));

            // Chained handler — fires when primary is placed
            Action<bool> handler = null;
            // The handler is held in a variable so that it can detach itself after the first
            // successful placement. Without that, a later Added event from the same entity would
            // open a second dialog.
            handler = (success) =>
            {
                if (!success)
                {
                    stereonetCVM.FoldManager.RemoveTempFoldWindow(tempPrimaryFoldWindowEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                // Primary placed — now add secondary
                var tempSecondaryFoldWindowEntity = stereonetCVM.FoldManager.AddTempFoldWindow(tempSecondaryFoldWindowInfo);

                // Set both to idle
                tempPrimaryFoldWindowEntity.EntityMode = eEntityMode.Idle;
                // Both windows are switched to Idle so no further drawing happens while the dialog
                // edits them.
                tempSecondaryFoldWindowEntity.EntityMode = eEntityMode.Idle;

                // The validator accepts a name only if no existing fold's ID matches it ignoring
                // case. For example, "fold 2" is rejected when "Fold 2" already exists.
                var dialogVM = new FreehandFoldWindowDialogVM(
                    tempPrimaryFoldWindowEntity, tempSecondaryFoldWindowEntity, proj.ReportingOrientationConvention,
                    (name) => !proj.entityManager.Folds.GetAllTrackedStates.Any(x =>
                    string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase)));

                dialogVM.Closing += (o, e) =>
                {
                    if (dialogVM.DialogResult)
                    {
                        // The fold is built from the dialog's name, colour and window model, and
                        // then appended through Do().
                        var foldAnalysis = ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo
                        {
                            ID = dialogVM.Name,
                            Color = dialogVM.EntityColor,
                            FoldWindowEntityInfo = dialogVM.GetModel(),
                        });

                        proj.entityManager.Folds.Append(foldAnalysis).Do();
                    }

                    // Both temporary windows are removed whether the dialog was accepted or
                    // cancelled.
                    stereonetCVM.FoldManager.RemoveTempFoldWindow(tempPrimaryFoldWindowEntity);
                    stereonetCVM.FoldManager.RemoveTempFoldWindow(tempSecondaryFoldWindowEntity);

                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, waitForClose: false);

                tempPrimaryFoldWindowEntity.Added -= handler;
            };

            tempPrimaryFoldWindowEntity.Added += handler;
        }

        [RelayCommand(CanExecute = nameof(CanEditSelectedFold))]
        private void EditFoldAnalysis()
        {
            // Only freehand fold windows can be edited from here; any other selection is ignored.
            if (_selectedVisibilityObject is FreehandFoldWindowEntity ffw)
            {
                ffw.EditFoldCommand.Execute(null);
            }
        }

        [RelayCommand(CanExecute = nameof(IsFoldEntitySelected))]
        private void DeleteFoldAnalysis()
        {
            if (_selectedVisibilityObject is FreehandFoldWindowEntity ffw)
            {
                ffw.DeleteCommand.Execute(null);
            }
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void StereonetOverlayOptions()
        {
            // Works for both the 2D and the 3D stereonet, because each view exposes its own
            // overlay entity.
            if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel cvm)
                cvm.stereonetOverlayEntity.EditOverlayCommand.Execute(null);
            else if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet3DUCViewModel cvm3d)
                cvm3d.stereonetOverlayEntity.EditOverlayCommand.Execute(null);
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void RosettePlotOptions()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsRosetteUCViewModel gcvm)
                return;

            if (avr?.ActiveDocumentView?.Project is not Project dipsProj)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Edit rosette options"));

            // settings is the rosette's state holder; the dialog receives a snapshot of its
            // current value.
            var settings = gcvm.settings;
            var settingsVM = new RosetteOptionsDialogVM(settings.Value);
            settingsVM.Closing += (o, e) =>
            {
                if (settingsVM.DialogResult)
                {
                    // The new model is written back through SetState(...).Do() only when the
                    // dialog is accepted.
                    settings.SetState(settingsVM.RosetteOptionsVM.GetModel()).Do();
                }

                avr?.OperationManager?.SetIdleState();
            };

            dialogLauncher.ShowDialog(settingsVM, waitForClose: false);
        }

        /// <summary>
        /// Pole selection can be toggled when the application is idle, or while the mode is already
        /// active on a 2D stereonet so that it can be switched off. For example, when busy with the
        /// mode on this returns true; when busy with the mode off, or with another view active, it
        /// returns false.
        /// </summary>
        public bool CanTogglePoleSelectionMode() => IsIdleState() || (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel dipsStereonetCVM
                ? false
                : dipsStereonetCVM.IsPoleSelectionModeActive);

        [RelayCommand(CanExecute = nameof(CanTogglePoleSelectionMode))]
        private void TogglePoleSelectionMode()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel cvm)
                return;

            // Only the flag is flipped here; reacting to the new mode is left to the view model.
            cvm.IsPoleSelectionModeActive = !cvm.IsPoleSelectionModeActive;
        }

        /// <summary>
        /// Returns the tool manager of the active 2D stereonet or rosette view, and throws
        /// InvalidOperationException for any other view or when no view is active, so callers must
        /// check the view type first.
        /// </summary>
        private ToolManager GetToolManagerFromActiveView()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel stereonetCVM)
                return stereonetCVM.ToolManager;
            else if (avr?.ActiveDocumentView?.ContentViewModel is DipsRosetteUCViewModel rosetteCVM)
                return rosetteCVM.ToolManager;

            throw new InvalidOperationException("No valid tool manager found for the current content view model.");
        }
    }
}
