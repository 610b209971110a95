/*
 * Command handlers for stereonet and rosette views: template managers for 3D stereonet and rosette
 * presets, weighting and pole/dip vector toggles, contour dialogs, user planes, set windows and
 * manual cluster analysis. Most handlers first resolve the active project and content view model
 * through avr and return quietly, before changing any state, when the view is of the wrong type.
 * Dialog-based handlers record an Operation on the operation manager and reset it to idle from a
 * callback: the dialog's Closing event, or a failed Added event. Adding a plane or set window
 * follows one sequence: a temporary entity in Add mode, its Added event, an edit dialog with a
 * case-insensitive name check, and on OK a persisted entity appended before the temporary geometry
 * is removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using Newtonsoft.Json;
using LORRAVIA.CommonCode;
using AppAPI;
using CircularWindow = DipsData.FeatureAnalysis.CircularWindow;
using CurvedWindow = DipsData.FeatureAnalysis.CurvedWindow;
using FreehandWindow = DipsData.FeatureAnalysis.FreehandWindow;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using eVectorMode = DipsAPI.eVectorMode;

namespace DipsProject
{
    public sealed partial class StereonetCommands : CommandList
    {
        /// <summary>
        /// The CommunityToolkit source generator turns this method into a command property whose
        /// CanExecute calls IsIdleState, so the handler can run only while that check passes.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void Stereonet3DTemplateManager()
        {
            // The project is resolved first because every delegate given to the dialog below
            // captures proj and works through its template provider.
            var proj = avr?.ActiveDocumentView?.Project as Project;
            if (proj is null)
                return;
            // Opens only when the 3D stereonet is the active view and the project has a provider.
            // Both checks come before SetOperation, so a rejected call leaves no operation open.
            if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet3DUCViewModel ||
                proj.Stereonet3DTemplatesProvider is null)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Stereonet 3D preset template manager"));
            // The dialog receives one delegate per action: the initial list, import, export,
            // remove and replace, plus the file extension. Each delegate casts model.Item back to
            // ProtoWithName<Stereonet3DPresetOptions>, which throws InvalidCastException if an
            // item has another type.
            var dialogVM = new TemplateListDialogVM(
                proj.Stereonet3DTemplatesProvider.Templates.Select(x => new NameItemModel<Stereonet3DPresetOptions>(x)),
                filename => new NameItemModel<Stereonet3DPresetOptions>(proj.Stereonet3DTemplatesProvider.ImportFromFile(filename)),
                (model, filename) => proj.Stereonet3DTemplatesProvider.ExportToFile((ProtoWithName<Stereonet3DPresetOptions>)model.Item, filename),
                model => proj.Stereonet3DTemplatesProvider.Remove((ProtoWithName<Stereonet3DPresetOptions>)model.Item),
                (model1, model2) => proj.Stereonet3DTemplatesProvider.Replace((ProtoWithName<Stereonet3DPresetOptions>)model1.Item, (ProtoWithName<Stereonet3DPresetOptions>)model2.Item),
                ".stereonet3dviewtemplate");
            // The operation set above ends only here, when the dialog closes, whatever the user
            // did inside it.
            dialogVM.Closing += (o, e) => avr?.OperationManager?.SetIdleState();
            dialogLauncher.ShowDialog(dialogVM, false, false);
        }

        /// <summary>
        /// Same flow as the 3D template manager, but built on the rosette view model and
        /// RosetteTemplatesProvider.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void RosetteTemplateManager()
        {
            var proj = avr?.ActiveDocumentView?.Project as Project;
            if (proj is null)
                return;
            // A rosette must be the active view and its provider must exist, or nothing is opened
            // and no operation is recorded.
            if (avr?.ActiveDocumentView.ContentViewModel is not DipsRosetteUCViewModel ||
                proj.RosetteTemplatesProvider is null)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Rosette preset template manager"));
            // The delegates mirror the 3D version with RosettePresetOptions casts; the last
            // argument is the extension string passed to the dialog.
            var dialogVM = new TemplateListDialogVM(
                proj.RosetteTemplatesProvider.Templates.Select(x => new NameItemModel<RosettePresetOptions>(x)),
                filename => new NameItemModel<RosettePresetOptions>(proj.RosetteTemplatesProvider.ImportFromFile(filename)),
                (model, filename) => proj.RosetteTemplatesProvider.ExportToFile((ProtoWithName<RosettePresetOptions>)model.Item, filename),
                model => proj.RosetteTemplatesProvider.Remove((ProtoWithName<RosettePresetOptions>)model.Item),
                (model1, model2) => proj.RosetteTemplatesProvider.Replace((ProtoWithName<RosettePresetOptions>)model1.Item, (ProtoWithName<RosettePresetOptions>)model2.Item),
                "rosetteviewtemplate");
            dialogVM.Closing += (o, e) => avr?.OperationManager?.SetIdleState();
            dialogLauncher.ShowDialog(dialogVM, false, false);
        }



        /// <summary>
        /// CanExecute check for ApplyWeighting. It is true only when idle and the active document
        /// view is a DipsDocumentViewModel whose content implements IAppliesWeighting. Any other
        /// view type makes the as-cast null, and the result is false.
        /// </summary>
        public bool AppliesWeighting()
        {
            if (!IsIdleState())
                return false;
            return (avr.ActiveDocumentView as DipsDocumentViewModel)?.ContentViewModel is IAppliesWeighting;
        }

        [RelayCommand(CanExecute = nameof(AppliesWeighting))]
        private void ApplyWeighting()
        {
            // Reads the content view model again at run time, because state may have changed since
            // CanExecute was evaluated.
            if (avr?.ActiveDocumentView?.ContentViewModel is not IAppliesWeighting appliesWeightingVM)
                return;
            // Flips the flag, so running the command twice restores the starting value.
            appliesWeightingVM.ApplyWeighting = !appliesWeightingVM.ApplyWeighting;
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void PoleVectorMode()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not IVectorModeSettings vectorModeSettings)
                return;
            // SetState builds the change for the view's vector mode and Do() applies it.
            // DipVectorMode below differs only in the eVectorMode value.
            vectorModeSettings.VectorMode.SetState(eVectorMode.Pole).Do();
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void DipVectorMode()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not IVectorModeSettings vectorModeSettings)
                return;
            vectorModeSettings.VectorMode.SetState(eVectorMode.Dip).Do();
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ContourOptions()
        {
            // The 2D stereonet is checked first. Any other view type, including a rosette, falls
            // through both branches and nothing runs.
            if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel cm_2D)
                cm_2D.contourEntity.EditContourOptionsCommand.Execute(null);
            else if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet3DUCViewModel cm_3D)
                cm_3D.contourEntity.EditContourOptionsCommand.Execute(null);
        }

        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void EditContours()
        {
            // Same dispatch as ContourOptions, but invokes the contour entity's edit-contours
            // command instead of its options command.
            if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel cm_2D)
                cm_2D.contourEntity.EditContoursCommand.Execute(null);
            else if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet3DUCViewModel cm_3D)
                cm_3D.contourEntity.EditContoursCommand.Execute(null);
        }

        [RelayCommand(CanExecute = nameof(CanAddUserPlane))]
        private void AddUserPlanes()
        {
            // Needs the concrete Project for colours, default names and the entity manager used
            // when the plane is saved.
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;
            object cVM = avr?.ActiveDocumentView?.ContentViewModel;
            UserPlaneManager userPlaneManager;
            // User planes can be added from a 2D stereonet or a rosette. Any other view returns
            // here, before SetOperation, so no operation is left unfinished.
            if (cVM is DipsStereonet2DUCViewModel s2dVM)
                userPlaneManager = s2dVM.UserPlaneManager;
            else if (cVM is DipsRosetteUCViewModel rVM)
                userPlaneManager = rVM.UserPlaneManager;
            else
                return;

            avr?.OperationManager?.SetOperation(new Operation("Add user plane"));

            // The temporary plane takes the project's user-plane colour, the next free default
            // name, and an initial orientation of trend 0, plunge 0.
            var tempUserPlaneInfo = new EntityManager.TempUserPlaneInfo(proj.EntityColorDisplayOptions.Value.UserPlane, proj.entityManager.GetNextUniqueDefaultUserPlaneName(),
                new DipsData.FeatureAnalysis.Plane(new TrendPlunge(TrendBearing.ANGLE_0, PlungeBearing.ANGLE_0)));
            var tempPlaneEntity = userPlaneManager.AddTempUserPlane(tempUserPlaneInfo);
            // Add mode marks the entity as awaiting placement; the Added callback below switches
            // modes once placement reports success or failure.
            tempPlaneEntity.EntityMode = eEntityMode.Add;

            // success is false when placement ends without a plane; that path removes the
            // temporary entity and resets the operation here.
            tempPlaneEntity.Added += success =>
            {
                if (!success)
                {
                    // remove the temporary entity if we close the dialog without having added the entity
                    userPlaneManager.RemoveTempUserPlane(tempPlaneEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                // Edit mode keeps the temporary geometry in step with the dialog while it is open.
                tempPlaneEntity.EntityMode = eEntityMode.Edit;

                // launch the edit window for the temporary item
                var dialogVM = new UserPlaneDialogVM(tempPlaneEntity, proj.ReportingOrientationConvention,
                    name => !proj.entityManager.UserPlanes.GetAllTrackedStates.Any(x =>
                        string.Equals(x.Value.Plane.ID, name, StringComparison.OrdinalIgnoreCase)));
                dialogVM.Closing += (o, e) =>
                {
                    // stop the geometry from updating on edit
                    tempPlaneEntity.EntityMode = eEntityMode.Idle;

                    // Only an accepted dialog persists anything. The dialog's colour, name and
                    // orientation are copied into a fresh PlaneEntityInfo, with Quantity and
                    // Weight fixed at 1.
                    if (dialogVM.DialogResult)
                    {
                        var entityInfo = ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo
                        {
                            Color = dialogVM.EntityColor,
                            Plane = new DipsAPI.Plane
                            {
                                ID = dialogVM.Name,
                                Pole = dialogVM.PlaneOrientation.Bearing.ToAPI(),
                                Quantity = 1,
                                Weight = 1,
                            }
                        });

                        // Append builds the change to the project's user-plane set and Do()
                        // applies it. The temporary entity is never stored itself.
                        proj.entityManager.UserPlanes.Append(entityInfo).Do();
                    }

                    // remove the temporary geometry
                    userPlaneManager.RemoveTempUserPlane(tempPlaneEntity);
                    dialogVM.Dispose();
                    // Last step on the success path; the Added callback's failure branch is the
                    // only other place this operation is ended.
                    avr?.OperationManager?.SetIdleState();
                };

                // show the dialog without locking the main window
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };

        }

        [RelayCommand(CanExecute = nameof(CanEditUserPlane))]
        private void EditUserPlane()
        {
            // Acts on the entity held in _selectedVisibilityObject; any other selection type
            // leaves the command without effect.
            if (_selectedVisibilityObject is not PlaneEntity planeEntity)
                return;
            planeEntity.EditPlaneCommand.Execute(null);
        }

        [RelayCommand(CanExecute = nameof(IsPlaneEntitySelected))]
        private void DeleteUserPlane()
        {
            if (_selectedVisibilityObject is not PlaneEntity planeEntity)
                return;

            // The plane removes itself from the set it is tracked in, and Do() applies that
            // removal.
            planeEntity.TrackableSetItem.RemoveSelf().Do();
        }

        [RelayCommand(CanExecute = nameof(CanAddManualSetWindow))]
        private void AddCurvedSetWindow()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;
            // Set windows are added only from a 2D stereonet, whose SetManager holds the temporary
            // windows.
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel haveSetEntities)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Add curved set window"));
            // The same default statistics settings go both to the temporary window and to the
            // dialog, so both start from identical options.
            var defaultOptions = proj.DefaultDataFactory.GetDefault<SetStatisticsSettings>();

            // The curved window starts with both orientations at trend 0, plunge 0. The dialog
            // works on this entity to set the real bounds.
            var tempSetWindowInfo = new EntityManager.TempSetWindowInfo(proj.EntityColorDisplayOptions.Value.SetColor, proj.entityManager.GetNextUniqueDefaultSetName(),
                new CurvedWindow(new TrendPlunge(0d, 0d), new TrendPlunge(0d, 0d)), defaultOptions);
            var tempSetWindowEntity = haveSetEntities.SetManager.AddTempSetWindow(tempSetWindowInfo);
            tempSetWindowEntity.EntityMode = eEntityMode.Add;

            tempSetWindowEntity.Added += success =>
            {
                if (!success)
                {
                    // remove the temporary entity if we close the dialog without having added the entity
                    haveSetEntities.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempSetWindowEntity.EntityMode = eEntityMode.Edit;

                // launch the edit window for the temporary item
                var dialogVM = new CurvedSetWindowDialogVM(tempSetWindowEntity, defaultOptions, proj.ReportingOrientationConvention,
                    name => !proj.entityManager.Sets.GetAllTrackedStates.Any(x =>
                        string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase)));
                dialogVM.Closing += (o, e) =>
                {
                    // stop the geometry from updating on edit
                    tempSetWindowEntity.EntityMode = eEntityMode.Idle;

                    // On OK the dialog's GetModel() supplies the window geometry and statistics
                    // settings for the new SetEntityInfo, along with its colour and name.
                    if (dialogVM.DialogResult)
                    {
                        var entityInfo = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                        {
                            Color = dialogVM.EntityColor,
                            ID = dialogVM.Name,
                            SetWindowEntityInfo = dialogVM.GetModel(),
                        });

                        proj.entityManager.Sets.Append(entityInfo).Do();
                    }

                    // remove the temporary geometry
                    haveSetEntities.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
                    dialogVM.Dispose();
                    avr?.OperationManager?.SetIdleState();
                };

                // show the dialog without locking the main window
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        [RelayCommand(CanExecute = nameof(CanAddManualSetWindow))]
        private void AddCircularSetWindow()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;
            // Same flow as AddCurvedSetWindow; only the window shape and the dialog type differ.
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonetCVM)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Add circular set window"));
            var defaultOptions = proj.DefaultDataFactory.GetDefault<SetStatisticsSettings>();

            var tempSetWindowInfo = new EntityManager.TempSetWindowInfo(proj.EntityColorDisplayOptions.Value.SetColor, proj.entityManager.GetNextUniqueDefaultSetName(),
                new CircularWindow(Math.PI / 2), defaultOptions);
            var tempSetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(tempSetWindowInfo);
            tempSetWindowEntity.EntityMode = eEntityMode.Add;

            tempSetWindowEntity.Added += success =>
            {
                if (!success)
                {
                    // remove the temporary entity if we close the dialog without having added the entity
                    stereonetCVM.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempSetWindowEntity.EntityMode = eEntityMode.Edit;

                // launch the edit window for the temporary item
                var dialogVM = new CircularSetWindowDialogVM(tempSetWindowEntity, defaultOptions, proj.ReportingOrientationConvention,
                    name => !proj.entityManager.Sets.GetAllTrackedStates.Any(x =>
                        string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase)));
                dialogVM.Closing += (o, e) =>
                {
                    // stop the geometry from updating on edit
                    tempSetWindowEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        var entityInfo = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                        {
                            Color = dialogVM.EntityColor,
                            ID = dialogVM.Name,
                            SetWindowEntityInfo = dialogVM.GetModel(),
                        });

                        proj.entityManager.Sets.Append(entityInfo).Do();
                    }

                    // remove the temporary geometry
                    stereonetCVM.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
                    dialogVM.Dispose();
                    avr?.OperationManager?.SetIdleState();
                };

                // show the dialog without locking the main window
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        [RelayCommand(CanExecute = nameof(CanAddManualSetWindow))]
        private void AddFreehandSetWindow()
        {
            // NOTE: when we launch the dialog for the set windows, it counts the number of sets in the document to
            // determine the name for the new sets. At this point we don't add the windows to the sets, so the number of sets
            // will not have changed...at least not without leaving this method.
            // So we can just use this to guarantee the unique set names get generated without adding the first window to
            // the project.

            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonetCVM)
                return;

            avr?.OperationManager?.SetOperation(new Operation("Add freehand set window"));
            var defaultOptions = proj.DefaultDataFactory.GetDefault<SetStatisticsSettings>();

            // Both names below are requested before either window joins the project's sets, which
            // is what the note above relies on.
            var tempSetWindowInfo = new EntityManager.TempSetWindowInfo(proj.EntityColorDisplayOptions.Value.SetColor, proj.entityManager.GetNextUniqueDefaultSetName(),
                new FreehandWindow(new List<TrendPlunge>(), false), defaultOptions);
            // Only the primary window is placed now; the secondary one waits until the primary is
            // accepted.
            var tempPrimarySetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(tempSetWindowInfo);
            tempPrimarySetWindowEntity.EntityMode = eEntityMode.Add;

            // The secondary info is built up front with its own default name, and its entity is
            // created inside the handler.
            var tempSecondarySetWindowInfo = new EntityManager.TempSetWindowInfo(proj.EntityColorDisplayOptions.Value.SetColor, proj.entityManager.GetNextUniqueDefaultSetName(),
                new FreehandWindow(new List<TrendPlunge>(), false), defaultOptions);

            // Declared as null first so the lambda can refer to itself and detach itself at the
            // end.
            Action<bool> handler = null;
            handler = success =>
            {
                if (!success)
                {
                    // remove the temporary entity if we close the dialog without having added the entity
                    stereonetCVM.SetManager.RemoveTempSetWindow(tempPrimarySetWindowEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                // add the second window on accepting the first
                var tempSecondarySetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(tempSecondarySetWindowInfo);

                // Unlike the curved and circular flows, both windows sit in Idle mode rather than
                // Edit mode while the dialog is open.
                tempPrimarySetWindowEntity.EntityMode = eEntityMode.Idle;
                tempSecondarySetWindowEntity.EntityMode = eEntityMode.Idle;

                // launch the edit window for the temporary item
                var dialogVM = new FreehandSetWindowDialogVM(tempPrimarySetWindowEntity, tempSecondarySetWindowEntity, defaultOptions, proj.ReportingOrientationConvention,
                    name => !proj.entityManager.Sets.GetAllTrackedStates.Any(x =>
                        string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase)));
                // Closing resets both windows, persists one set built from the dialog's combined
                // model on OK, and removes both temporary windows.
                dialogVM.Closing += (o, e) =>
                {
                    // stop the geometry from updating on edit
                    tempPrimarySetWindowEntity.EntityMode = eEntityMode.Idle;
                    tempSecondarySetWindowEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        var entityInfo = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                        {
                            Color = dialogVM.EntityColor,
                            ID = dialogVM.Name,
                            SetWindowEntityInfo = dialogVM.GetModel(),
                        });

                        proj.entityManager.Sets.Append(entityInfo).Do();
                    }

                    // remove the temporary geometry
                    stereonetCVM.SetManager.RemoveTempSetWindow(tempPrimarySetWindowEntity);
                    stereonetCVM.SetManager.RemoveTempSetWindow(tempSecondarySetWindowEntity);
                    avr?.OperationManager?.SetIdleState();
                };

                // show the dialog without locking the main window
                dialogLauncher.ShowDialog(dialogVM, false, false);

                // Detaching after the dialog opens makes the handler run once; a later Added event
                // on the primary window would not open another dialog.
                tempPrimarySetWindowEntity.Added -= handler;
            };
            tempPrimarySetWindowEntity.Added += handler;
        }

        [RelayCommand(CanExecute = nameof(CanManualClusterAnalysis))]
        private void ManualClusterAnalysis()
        {
            // Needs the concrete document view model, because StartClusterPlacementLoop takes it
            // along with the stereonet and the project.
            if (avr?.ActiveDocumentView is not DipsDocumentViewModel proj_doc)
                return;
            // ContentViewModel is read through the PaneViewModel cast before checking for a 2D
            // stereonet.
            if (((PaneViewModel)proj_doc).ContentViewModel is not DipsStereonet2DUCViewModel stereonetCVM)
                return;

            if (proj_doc.Project is not Project dipsProj)
                return;

            avr?.OperationManager?.SetOperation(
                new Operation("Add sets from cluster analysis"));

            // The dialog starts from the project's default cluster-analysis settings.
            var settings = dipsProj.DefaultDataFactory.GetDefault<ManualClusterAnalysisSettings>();
            var dialogVM = new ManualClusterAnalysisVM(settings);
            dialogVM.Closing += (o, e) =>
            {
                // On OK the settings from GetModel() go to StartClusterPlacementLoop, and the
                // return skips SetIdleState, leaving the operation active. Only the cancel path
                // resets to idle here.
                if (dialogVM.DialogResult)
                {
                    StartClusterPlacementLoop(proj_doc, stereonetCVM, dipsProj, dialogVM.GetModel());
                    return;
                }

                avr?.OperationManager?.SetIdleState();
            };

            // The first flag is true here, whereas every other dialog in this file is opened with
            // false, false.
            dialogLauncher.ShowDialog(dialogVM, true, false);

        }
    }
}
