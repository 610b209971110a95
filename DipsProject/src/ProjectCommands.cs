/*
 * Builds the project-level ribbon commands and runs each one against the Project of the active
 * document view. CreateCommands registers every generated relay command under a lookup key with
 * its labels and icon. CreateCommands and the constructor also subscribe to messenger messages
 * that open the orientation data or DFN wizards and refresh command enabled states. Many commands
 * follow one pattern: check for an active Project, mark an operation as running so idle-gated
 * commands disable, show a dialog, and on confirmation apply the change as an undoable transaction
 * with Do(), returning to idle when the dialog closes. Several commands instead write a temporary
 * Dips9 file and ask for it to be opened in a new process, leaving the current project unchanged.
 * The Baecher DFN wizards open without blocking, switch to the project's Rock Mass document and
 * hold it active until they close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAPI;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.DipsModel;
using CommonCode = LORRAVIA.CommonCode;
using FluentValidation.Internal;
using LORRAVIA.IconLibrary;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.ViewModels.BaecherDFNWizard;
using LORRAVIA.CommonCode_WPF;
using Microsoft.Win32.SafeHandles;
using DipsProject.ImportCSV;
using System.Collections.ObjectModel;
using System.IO;
using DipsProject.ImportRSLog;
using System.Runtime.InteropServices;
using System.Threading;
using LORRAVIA.CommonCode;

namespace DipsProject
{
    // This class houses the commands for the project.
    public sealed partial class ProjectCommands: CommonCode.CommandList
    {
        /// <summary>
        /// Opens every dialog, message box and file dialog these commands show. It is set once in
        /// the constructor and used by every command.
        /// </summary>
        private  CommonCode.IDialogLauncher     dialogLauncher;
        /// <summary>
        /// The object last reported by ActivePropertiesViewModelChangedMessage, or null when that
        /// object is not an IVisibilityObject. TryGetSelectedDfnEntityForEdit reads it to decide
        /// which DFN the edit and export commands act on.
        /// </summary>
        private CommonCode.IVisibilityObject? _selectedVisibilityObject;

        /// <summary>
        /// Fills the lookup with one UICommandModel per command, then subscribes to the messages
        /// that open the orientation data and DFN wizards. The messenger throws if the same
        /// recipient registers twice for one message type, so this method is expected to run once
        /// per instance.
        /// </summary>
        public override void CreateCommands(Dictionary<string, CommonCode.IUICommandModel> lookup)
        {
            // The CommunityToolkit source generator names each command property by adding
            // "Command" to the method name, so the [RelayCommand] method Undo becomes UndoCommand.
            // Undo and Redo also carry the shortcut gesture text from UndoRedoShortcuts.
            CommonCode.CommandManager.AddCommandToLookup("UndoCommand",
                new UICommandModel("UndoCommand", "Undo", "Undo last operation", "Undo last operation", IconLibraryMap.EditUndo.Name, UndoCommand)
                { InputGestureText = UndoRedoShortcuts.UndoGestureText}, lookup);
            
            CommonCode.CommandManager.AddCommandToLookup("RedoCommand",
                new UICommandModel("RedoCommand", "Redo", "Redo last undone operation", "Redo last undone operation", IconLibraryMap.EditRedo.Name, RedoCommand)
                { InputGestureText = UndoRedoShortcuts.RedoGestureText}, lookup);

            CommonCode.CommandManager.AddCommandToLookup("ProjectSummaryCommand", 
                new UICommandModel("ProjectSummary", "Project Summary", "Change project summary", "Change project summary",
                    IconLibraryMap.FileProjectSummary.Name, ProjectSummaryCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ReportGeneratorCommand", 
                new UICommandModel("ReportGenerator", "Report Generator", "Open report generator", "Open report generator",
                    IconLibraryMap.FileReportGenerator.Name, ReportGeneratorCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ImportCSVCommand",
                new UICommandModel("ImportCSVCommand", "Import CSV", "Import CSV", "Import CSV",
                    IconLibraryMap.FileImport.Name, ImportCSVCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ImportRSLogCommand",
                new UICommandModel("ImportRSLogCommand", "Import RSLog", "Import RSLog", "Import RSLog",
                    IconLibraryMap.RSLogImport.Name, ImportRSLogCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ProjectSettingsCommand",
                new UICommandModel("ProjectSettings", "Project Settings", "Change project settings", "Change project settings",
                    IconLibraryMap.FileProjectSettings.Name, ProjectSettingsCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("FilterOptionsCommand",
                new UICommandModel("FilterOptions", "Filter Data", "Edit filters", "Edit filters",
                    IconLibraryMap.ToolFilter.Name, FilterOptionsCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ClearFiltersCommand",
                new UICommandModel("ClearFilters", "Clear Filters", "Clear filters", "Clear filters",
                    IconLibraryMap.EditCancel.Name, ClearFiltersCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("OrientationDataCommand",
                new UICommandModel("OrientationData", "Orientation Data", "Orientation data", "Orientation data",
                    DipsIconLibraryMap.Traverses.Name, OrientationDataCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("SyntheticJointsCommand",
                new UICommandModel("SyntheticJoints", "Synthetic Joints", "Create synthetic joints", "Create synthetic joints",
                    IconLibraryMap.JointStatistics.Name, SyntheticJointsCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("RotateDataCommand",
                new UICommandModel("RotateData", "Rotate Data", "Rotate data", "Rotate data",
                    DipsIconLibraryMap.RotateData.Name, RotateDataCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ChartQualitativeQuantitativeCommand",
                new UICommandModel("ChartQualitativeQuantitative", "Chart Qualitative/Quantitative", "Create qualitative or quantitative chart", "Create qualitative or quantitative chart",
                    DipsIconLibraryMap.ChartQualitativeQuantitative.Name, ChartQualitativeQuantitativeCommand), lookup);

            // The three jointing commands are enabled by CanRQD, CanJointSpacing and
            // CanJointFrequency instead of idle state alone, so they stay disabled until the
            // project has traverses with distance data.
            CommonCode.CommandManager.AddCommandToLookup("Jointing_RQDCommand",
                new UICommandModel("Jointing_RQD", "RQD", "Create an RQD chart", "RQD chart",
                    DipsIconLibraryMap.RQDAnalysis.Name, Jointing_RQDCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("Jointing_SpacingCommand",
                new UICommandModel("Jointing_Spacing", "Spacing", "Create a jointing spacing chart", "Create a jointing spacing chart",
                    DipsIconLibraryMap.JointSpacing.Name, Jointing_SpacingCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("Jointing_FrequencyCommand",
                new UICommandModel("Jointing_Frequency", "Frequency", "Create a jointing frequency", "Create a jointing frequency chart",
                    DipsIconLibraryMap.JointFrequency.Name, Jointing_FrequencyCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("Statistics_HistogramCommand",
                new UICommandModel("Statistics_Histogram", "Histogram", "Create a histogram chart", "Create a histogram chart",
                    IconLibraryMap.GraphChart.Name, Statistics_HistogramCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("Statistics_CumulativeCommand",
                new UICommandModel("Statistics_Cumulative", "Cumulative", "Create a cumulative chart", "Create a cumulative chart",
                    IconLibraryMap.GraphCumulative.Name, Statistics_CumulativeCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("Statistics_ScatterCommand",
                new UICommandModel("Statistics_Scatter", "Scatter", "Create a scatter chart", "Create a scatter chart",
                    IconLibraryMap.GraphScatter.Name, Statistics_ScatterCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("WeightingOptionsCommand",
                new UICommandModel("WeightingOptions", "Weighting Options", "Define weighting options", "Define weighting options",
                    DipsIconLibraryMap.WeightingOptions.Name, WeightingOptionsCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ImportShapeMetriXCommand",
                new UICommandModel("ImportShapeMetriXCommand", "Import ShapeMetriX File", "Import a ShapeMetriX file", "Import a ShapeMetriX file",
                    IconLibraryMap.ShapeMetriXImport.Name, ImportShapeMetriXCommand), lookup);

            CommonCode.CommandManager.AddCommandToLookup("ExportProcessedDataCommand",
                new UICommandModel("ExportProcessedDataCommand", "Export Processed Pole Data", "Export Processed Pole Data", "Export Processed Pole Data",
                    IconLibraryMap.FileExport.Name, ExportProcessedDataCommand), lookup);

            // The four DFN commands that follow are enabled by their own Can methods, which depend
            // on the current selection or on the project's DFN templates. The constructor's
            // message handlers re-query them when either changes.
            CommonCode.CommandManager.AddCommandToLookup("AddBaecherDFNCommand",
                new UICommandModel("AddBaecherDFNCommand", "Add Baecher DFN", "Add Baecher DFN", "Add Baecher DFN",
                    DipsIconLibraryMap.BaecherDfnAdd.Name, AddBaecherDFNCommand), lookup);
            CommonCode.CommandManager.AddCommandToLookup("EditBaecherDFNCommand",
                new UICommandModel("EditBaecherDFNCommand", "Edit DFN", "Edit DFN", "Edit the selected DFN",
                    DipsIconLibraryMap.BaecherDfnEdit.Name, EditBaecherDFNCommand), lookup);
            CommonCode.CommandManager.AddCommandToLookup("ExportBaecherDFNCommand",
                new UICommandModel("ExportBaecherDFNCommand", "Export DFN", "Export DFN", "Export the selected DFN",
                    DipsIconLibraryMap.BaecherDfnExport.Name, ExportBaecherDFNCommand), lookup);
            // Shares its label with ExportBaecherDFNCommand. That command exports only the
            // selected DFN, while this one passes no item and exports all DFNs.
            CommonCode.CommandManager.AddCommandToLookup("ExportDfnGeometryCommand",
                new UICommandModel("ExportDfnGeometryCommand", "Export DFN", "Export DFN", "Export all DFNs",
                    IconLibraryMap.FileExport.Name, ExportDfnGeometryCommand), lookup);
            CommonCode.CommandManager.AddCommandToLookup("UpdateDfnsCommand",
                new UICommandModel("UpdateDfnsCommand", "Update DFNs", "Update DFNs",
                    "Regenerate all DFNs that are out of sync with model data", DipsIconLibraryMap.BaecherDfnUpdate.Name,
                    UpdateDfnsCommand), lookup);

            // Another view asks for a specific traverse to be edited. The message value is passed
            // as focusTraverseID, so the orientation data dialog opens with the data set of that
            // name selected.
            WeakReferenceMessenger.Default.Register<EditTraverseRequestMessage>(this, (r, m) =>
            {
                OrientationData(m.Value);
            });
            // When a SynchronizationContext exists, OpenDfnWizard is queued with Post and runs
            // after the sender's Send call has returned, not inside it. Without a context it runs
            // at once on the current thread.
            WeakReferenceMessenger.Default.Register<OpenDfnWizardMessage>(this, (_, _) =>
            {
                var ctx = SynchronizationContext.Current;
                if (ctx is not null)
                {
                    ctx.Post(_ => OpenDfnWizard(), null);
                }
                else
                {
                    OpenDfnWizard();
                }
            });

            WeakReferenceMessenger.Default.Register<OpenDfnWizardEditMessage>(this, (_, m) =>
            {
                var ctx = SynchronizationContext.Current;
                // The entity is copied into a local before posting, so the deferred call uses the
                // entity from this message.
                var entity = m.Entity;
                if (ctx is not null)
                {
                    ctx.Post(_ => OpenEditDfnWizard(entity), null);
                }
                else
                {
                    OpenEditDfnWizard(entity);
                }
            });
        }

        /// <summary>
        /// avr goes to the base CommandList and supplies the active document view and the operation
        /// manager used throughout. These registrations keep command enabled states in step with
        /// selection, DFN and active-view changes.
        /// </summary>
        public ProjectCommands(CommonCode.IActiveOpViewRetriever avr, CommonCode.IDialogLauncher dialogLauncher) : base(avr)
        {
            this.dialogLauncher = dialogLauncher;
            // Each time the properties panel switches to another object, the stored selection and
            // the enabled states of the edit and export DFN commands are updated.
            WeakReferenceMessenger.Default.Register<ActivePropertiesViewModelChangedMessage>(this, (r, m) =>
            {
                OnActivePropertiesViewModelChangedMessage(m);
            });

            // Lets other code force the DFN ribbon commands to re-evaluate CanExecute, for example
            // after DFN templates are added or their sync status changes.
            WeakReferenceMessenger.Default.Register<InvalidateDfnRibbonCommandsMessage>(this, (_, _) =>
            {
                AddBaecherDFNCommand.NotifyCanExecuteChanged();
                EditBaecherDFNCommand.NotifyCanExecuteChanged();
                UpdateDfnsCommand.NotifyCanExecuteChanged();
                ExportDfnGeometryCommand.NotifyCanExecuteChanged();
            });

            // Export-all depends on the active document's project having DFN templates, so it is
            // re-queried whenever the active document changes. OpenDfnWizard and OpenEditDfnWizard
            // also send this message after saving.
            WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this, (_, _) =>
            {
                ExportDfnGeometryCommand.NotifyCanExecuteChanged();
            });
        }

        private void OnActivePropertiesViewModelChangedMessage(ActivePropertiesViewModelChangedMessage m)
        {
            // The `as` cast gives null for anything that is not an IVisibilityObject, which clears
            // the selection. Edit and export then report they cannot run until a DFN is selected
            // again.
            _selectedVisibilityObject = m.Value as CommonCode.IVisibilityObject;
            EditBaecherDFNCommand.NotifyCanExecuteChanged();
            ExportBaecherDFNCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Undo needs both an idle operation manager and an active Project whose undo manager has
        /// something to undo. A missing workspace or document gives false.
        /// </summary>
        private bool CanUndo()
        {
            if (IsIdleState() && avr?.ActiveDocumentView?.Project is Project project) return project.UndoRedoManager.CanUndo();
            return false;
        }
        [RelayCommand(CanExecute = nameof(CanUndo))]
        private void Undo()
        {
            // Execute checks for the project again because CanExecute may be stale by the time the
            // command runs.
            if (avr?.ActiveDocumentView?.Project is not Project project) return;
            project.UndoRedoManager.UndoAction();
        }

        private bool CanRedo()
        {
            if (IsIdleState() && avr?.ActiveDocumentView?.Project is Project project) return project.UndoRedoManager.CanRedo();
            return false;
        }
        [RelayCommand(CanExecute = nameof(CanRedo))]
        private void Redo()
        {
            if (avr?.ActiveDocumentView?.Project is not Project project) return;
            project.UndoRedoManager.RedoAction();
        }

        /// <summary>
        /// Opens the summary editor on the current summary, with the default summary available for
        /// reset. Accepting records one undoable state change. Cancelling leaves the project
        /// unchanged.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ProjectSummary()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            // Starting an operation makes IsIdleState false, which disables every idle-gated
            // command while the dialog is open. The Closing handler below sets idle again on both
            // OK and Cancel.
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Edit project summary"));
            ProjectSummaryDialogVM dialogVM = new ProjectSummaryDialogVM(proj.ProjectSummary.Value, proj.DefaultProjectSummary);
            dialogVM.Closing += (o, e) =>
                                {
                                    if (dialogVM.DialogResult)
                                    {
                                        proj.ProjectSummary.SetState(dialogVM.ToAPIClass()).Do();
                                    }
                                    avr?.OperationManager?.SetIdleState();
                                };
            // The second argument is waitForClose, as the named form used by the DFN wizards
            // shows. Passing true blocks until the dialog closes, and Closing has run by the time
            // this returns.
            dialogLauncher.ShowDialog(dialogVM, true);
        }

        [RelayCommand]
        private void ReportGenerator()
        {
            WeakReferenceMessenger.Default.Send(new ReportGeneratorMessage());
        }

        /// <summary>
        /// Edits the reporting unit convention, the orientation convention and automatic cluster
        /// analysis. Accepting may also delete every set, and all of it is applied as a single
        /// undoable step.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ProjectSettings(object? a)
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Edit project settings"));
            // True when the project has at least one tracked set. The dialog receives this so it
            // knows whether sets exist before offering to delete them.
            bool hasMeasurements = proj.entityManager.Sets.
                                GetAllTrackedStates.Any();

            ProjectSettingsDialogVM dialogVM = new ProjectSettingsDialogVM(
                                                 proj.ProjectSettings,
                                                 proj.DefaultProjectSettings,
                                                 hasMeasurements);
            dialogVM.Closing += (o, e) =>
                                {
                                    if (dialogVM.DialogResult)
                                    {
                                        // Append chains the three SetState transactions into one,
                                        // so nothing is applied until Do() runs at the end.
                                        var convUnitTransaction = proj.ReportingUnitConvention.SetState(dialogVM.SelectedUnitSystem.enumValue)
                                                                      .Append(proj.ReportingOrientationConvention.SetState(dialogVM.SelectedOrientationConvention.enumValue))
                                                                      .Append(proj.UseAutomaticClusterAnalysis.SetState(dialogVM.UseAutomaticClusterAnalysis));

                                        // The Any() check matters: Aggregate without a seed throws
                                        // on an empty sequence, so with no sets the removal
                                        // transaction is not built at all.
                                        if (dialogVM.ShouldDeleteSetsOnModeChange && proj.entityManager.Sets.GetAllTrackedStates.Any())
                                        {
                                            // Removal runs over the sets in reverse tracked order.
                                            // For sets A, B and C this chains C.RemoveSelf(), then
                                            // B, then A into one transaction, which is appended
                                            // after the convention changes.
                                            var clearSetsTransaction = proj.entityManager.Sets.GetAllTrackedStates.Reverse()
                                                                           .Select(item => item.RemoveSelf())
                                                                           .Aggregate((acc, next) => acc.Append(next));
                                            convUnitTransaction = convUnitTransaction.Append(clearSetsTransaction);
                                        }
                                        // Rename gives the combined transaction one name, so a
                                        // single undo reverts the convention changes and any set
                                        // deletions together.
                                        convUnitTransaction.Rename("Edit project settings").Do();
                                    }
                                    avr?.OperationManager?.SetIdleState();
                                };
            dialogLauncher.ShowDialog(dialogVM, true);
        }

        /// <summary>
        /// Opens the filter editor on a working copy of the project's data filters. Confirming
        /// commits all edits as one action. The dialog can also open the currently filtered poles
        /// in a new process.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void FilterOptions(object? a)
        {
            if (avr?.ActiveDocumentView?.Project is Project dipsProject)
            {
                if (avr?.ActiveDocumentView is DipsDocumentViewModel dvm)
                {
                    var dataProvider = dvm.processedDataVM;
                    if (dataProvider is not null)
                    {
                        // The operation is only started once the project, the view and its data
                        // are known to exist; the dialog's Closing handler ends it.
                        avr?.OperationManager?.SetOperation(new CommonCode.Operation("Edit filters"));
                        // Each column of the processed data grid becomes a filterable field. The
                        // header without units is the display name and FieldName identifies the
                        // column.
                        List<FilterableData> filterableColumns = dataProvider.GetColumns().Select(x => new FilterableData(x.HeaderNoUnit, x.FieldName)).ToList();
                        // The helper edits DataFilterVM copies of the tracked DataFilters. The
                        // lambdas convert model to VM and VM to model. The last lambda hooks each
                        // VM's PropertyChanged to the helper's change callback, so any property
                        // edit marks that filter as changed.
                        TrackedSetEditHelper<DataFilter, DataFilterVM> editSetHelper =
                            new TrackedSetEditHelper<DataFilter, DataFilterVM>(
                                dipsProject.dataFilterManager.DataFilters,
                                x => new DataFilterVM(x),
                                x => x.GetModel(),
                                (odsvm, a) =>
                                {
                                    odsvm.PropertyChanged += (o, e) =>
                                    {
                                        a();
                                    };
                                });
                        // Given a filter VM, the first callback returns the names of views that
                        // use that filter. It returns an empty list when the helper has no tracked
                        // model for the VM.
                        var vm = new FilteringUCVM(editSetHelper, filterableColumns, dataProvider, vm => 
                        {
                            if(editSetHelper.TryGetModelFromVM(vm, out ITrackableSetItem<DataFilter> item))
                            {
                                return dipsProject.GetViewsUsingFilter(item.GetProtoReference());
                            }
                            return new List<string>();
                        }, 
                        filterString =>
                        {
                            // The second callback runs when the dialog asks to open filtered data.
                            // It applies filterString to the processed data and the project's
                            // orientation data sets, then materializes the result.
                            var localPoles = ProcessedDataHelper.GetFilteredData(dataProvider, filterString, dipsProject.entityManager.OrientationDataSets.GetAllTrackedStates.Select(x => x.Value)).ToList();
                            
                            // Only the conventions, the weighting settings and the filtered data
                            // are filled in. The filtered result takes the same argument slot that
                            // SyntheticJoints and RotateData fill with orientation data sets.
                            // Every other part of the project data is left null.
                            var localProjData = new ProjectData(
                            new ProjectSettings()
                            {
                                ReportingOrientationConvention = dipsProject.ReportingOrientationConvention.Value,
                                ReportingUnitConvention = dipsProject.ReportingUnitConvention.Value,
                            },
                            null,
                            dipsProject.WeightingSettings.Value,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            localPoles,
                            null,
                            null,
                            null,
                            null,
                            null);

                            // The temporary file is written first and then its path is sent in
                            // OpenNewProcessMessage. The new process reads the file, so the write
                            // must finish before the message goes out.
                            var fpath = Persister.GetTemporaryDips9FilePath("FilteredData");
                            Dips9File.WriteFile(localProjData, fpath);
                            WeakReferenceMessenger.Default.Send(new OpenNewProcessMessage(true, fpath));
                        });
                        // BuildAction can return null, and the null-conditional call then applies
                        // nothing. Idle is restored whether the dialog was accepted or not.
                        vm.Closing += (o, e) =>
                                    {
                                        if (vm.DialogResult)
                                        {
                                            var act = editSetHelper.BuildAction();
                                            act?.Do();
                                        }
                                        avr?.OperationManager?.SetIdleState();
                                    };
                        dialogLauncher.ShowDialog(vm, true);
                    }
                }  
            }
        }

        /// <summary>
        /// Removes the filter applied to the active document's processed data. This neither starts
        /// an operation nor records an undo step. The project's saved DataFilters are not changed.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ClearFilters(object? param)
        {
            if (avr?.ActiveDocumentView?.Project is Project)
            {
                if (avr?.ActiveDocumentView is DipsDocumentViewModel dvm)
                {
                    var dataProvider = dvm.processedDataVM;
                    if (dataProvider is not null)
                    {
                        // AppliedFilter is set only when the document has processed data.
                        // Otherwise the command does nothing.
                        dataProvider.AppliedFilter = null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the orientation data set editor. When called from EditTraverseRequestMessage,
        /// focusTraverseID names the data set to select first. Accepted edits are committed as one
        /// action through the edit helper.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void OrientationData(string? focusTraverseID = null)
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            if (avr?.ActiveDocumentView?.Project is not Project project) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Edit orientation data"));

            // The variable is declared before it is assigned because the VM factory lambda reads
            // it through `() => editSetHelper!`. A lambda cannot use a variable inside that
            // variable's own initializer, and by the time any VM calls the lambda the helper
            // exists.
            TrackedSetEditHelper<OrientationDataSet, OrientationDataSetVM>? editSetHelper = null;
            editSetHelper = new TrackedSetEditHelper<OrientationDataSet, OrientationDataSetVM>(
                                                            proj.entityManager.OrientationDataSets,
                                                            x => new OrientationDataSetVM(x, () => editSetHelper!),
                                                            x => (OrientationDataSet)x.GetModel(),
                                                            (odsvm, a) =>
                                                            {
                                                                // VMs report their first edit through this event,
                                                                // and the helper's callback is attached to it so the
                                                                // helper knows which data sets changed.
                                                                odsvm.AtFirstIWasUnEditedButIHaveSinceBecomeEditedAndWouldLikeFolksToKnowAboutThatFact += a;
                                                            });
            // The factory lambda creates a fresh default OrientationDataSet from the project's
            // defaults each time the dialog adds a new data set.
            OrientationDataDialogVM dialogVM = new OrientationDataDialogVM(editSetHelper, () => project.DefaultDataFactory.GetDefault<OrientationDataSet>());
            // The match is by Name and takes the first equal name. If no data set has that name,
            // the dialog keeps its own initial selection.
            if (focusTraverseID is not null)
            {
                var match = dialogVM.orientationDataSets.FirstOrDefault(ds => ds.Name == focusTraverseID);
                if (match is not null)
                {
                    dialogVM.SelectedDataSet = match;
                }
            }
            dialogVM.Closing += (o, e) =>
                                {
                                    if (dialogVM.DialogResult)
                                    {
                                        var action = editSetHelper.BuildAction();
                                        action?.Do();
                                    }
                                    avr?.OperationManager?.SetIdleState();
                                };

            dialogLauncher.ShowDialog(dialogVM, true);
        }

        #region Import

        /// <summary>
        /// Runs the CSV import wizard, then imports traverse, survey and discontinuity data from
        /// its pages into the project. It shows a summary and can save the wizard settings as a
        /// named template.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ImportCSV()
        {
            var project = avr?.ActiveDocumentView?.Project as Project;
            var unitsVM = project?.UnitsVM;
            // These checks come before SetOperation, so an early return leaves the operation
            // manager as it was and needs no idle reset.
            if (project == null || unitsVM == null) return;

            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Import CSV"));

            var wizardConfig = ImportCSVWizardFactory.CreateWizard(project, unitsVM, dialogLauncher);

            const string wizardTitle = "Import CSV";
            var wizardDialogVM = new WizardUCVM(wizardTitle, wizardConfig.WizardPages)
            {
                SelectedItem = wizardConfig.SettingsVM,
                DialogWidth = 900.0,
                DialogHeight = 900.0
            };

            // This call blocks until the wizard closes. DidFinish on the discontinuities page then
            // tells whether the wizard was completed or cancelled.
            dialogLauncher.ShowDialog(wizardDialogVM, true);

            if (wizardConfig.DiscontinuitiesVM.DidFinish)
            {
                // ImportTraverseData creates the list of imported traverses. The survey and
                // discontinuity steps then fill that same list, so this order must be kept. Saving
                // to the project comes only after all three steps.
                var importedDataList = ImportCSVDataProcessor.ImportTraverseData(project, wizardConfig.TraverseVM, wizardConfig.SettingsVM, wizardConfig.DiscontinuitiesVM);
                ImportCSVDataProcessor.ImportSurveyData(wizardConfig.SettingsVM, wizardConfig.SurveyVM, importedDataList);
                ImportCSVDataProcessor.ImportDiscontinuityData(wizardConfig.DiscontinuitiesVM, importedDataList);

                OrientationDataSetPersistenceHelper.SaveToProject(project, importedDataList);

                var numTraverses = importedDataList.Count;
                // The counts for the summary come from the filled list. For example, two traverses
                // with 10 and 5 survey entries and 3 and 4 discontinuities give 2 traverses, 15
                // poles and 7 planes.
                var numPoles = importedDataList.Sum(t => t.SurveyList.Count);
                var numPlanes = importedDataList.Sum(t => t.DiscontinuityList.Count);

                // When the project has no template provider, the dialog gets an empty list of
                // template names, and the Add call below is skipped.
                var availableTemplates = project.CSVTemplatesProvider?.Templates.Select(t => t.Name) ?? Enumerable.Empty<string>();
                var summaryDialogVM = new ImportSummaryDialogVM(numTraverses, numPoles, numPlanes, availableTemplates);
                dialogLauncher.ShowDialog(summaryDialogVM, true);

                // A template is saved only when the user chose to save one and entered a name that
                // is not blank. It is rebuilt from all four wizard pages and stored under that
                // name.
                if (summaryDialogVM.IsSavingTemplate && !string.IsNullOrWhiteSpace(summaryDialogVM.NewTemplateName))
                {
                    var template = ImportCSVTemplateBuilder.BuildTemplate(wizardConfig.SettingsVM, wizardConfig.TraverseVM, wizardConfig.SurveyVM, wizardConfig.DiscontinuitiesVM);
                    var templateWithName = new ProtoWithName<ImportCSVTemplate>
                    {
                        Name = summaryDialogVM.NewTemplateName,
                        Member = template
                    };

                    project.CSVTemplatesProvider?.Add(templateWithName);
                }
            }

            // Reached on both finish and cancel, so the operation started above always ends here
            // when no exception occurs.
            avr?.OperationManager?.SetIdleState();
        }

        /// <summary>
        /// Runs a three-page wizard: choose the source, then a project, then test holes. The
        /// selected test holes become orientation data sets, which are validated and imported.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ImportRSLog()
        {
            if (avr?.ActiveDocumentView?.Project is not Project project) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Import RSLog"));

            var importMethodVM = new ImportRSLogImportMethodVM();
            var projectSelectionVM = new ImportRSLogProjectSelectionVM();
            var testHoleSelectionVM = new ImportRSLogTestHoleSelectionVM();

            // The project list is loaded from an RSLog account when one is chosen, using the
            // server and login from the first page, and otherwise from the file named there. The
            // Update call's result is returned to the page that raised the event.
            importMethodVM.OnLoadProjects += () =>
                                            {
                                                if (importMethodVM.ImportFromRSLogAccount)
                                                {
                                                    return projectSelectionVM.UpdateProjectListFromWeb(importMethodVM.CustomServer, importMethodVM.Login);
                                                }
                                                else
                                                {
                                                    return projectSelectionVM.UpdateProjectListFromFile(importMethodVM.Filename);
                                                }
                                            };
            // Test holes are loaded for the selected project from the same source choice as the
            // project list, so both callbacks read importMethodVM when they run, not when they are
            // created.
            projectSelectionVM.OnLoadTestHoles += () =>
                                                {
                                                    if (importMethodVM.ImportFromRSLogAccount)
                                                    {
                                                        return testHoleSelectionVM.UpdateTestHoleListFromWeb(importMethodVM.CustomServer, importMethodVM.Login, projectSelectionVM.SelectedProject);
                                                    }
                                                    else
                                                    {
                                                        return testHoleSelectionVM.UpdateTestHoleListFromFile(importMethodVM.Filename, projectSelectionVM.SelectedProject);
                                                    }
                                                };

            var importRSLogWizardVM = new WizardUCVM("Import RSLog",
                                                     new ObservableCollection<IWizardPageBase>()
                                                     {
                                                         importMethodVM, projectSelectionVM, testHoleSelectionVM
                                                     })
            {
                DialogWidth = 900,
                DialogHeight = 700
            };

            // Blocks until the wizard closes. DidFinish on the last page tells whether the user
            // completed it.
            dialogLauncher.ShowDialog(importRSLogWizardVM, true);

            // CreateOrientationDataSets returns false when it produces nothing to import, and an
            // error box is shown in that case.
            if (testHoleSelectionVM.DidFinish)
            {
                if (testHoleSelectionVM.CreateOrientationDataSets(out var createdOrientationDataSets))
                {
                    DipsProject.Validators.OrientationDataSetImportHelper.ImportOrientationDataSetsWithValidationErrorMessage("Import RSLog", createdOrientationDataSets, project.entityManager, dialogLauncher);
                }
                else
                {
                    dialogLauncher.ShowErrorMessageBox("Import RSLog", "No test holes were imported.");
                }       
            }
            avr?.OperationManager?.SetIdleState();
        }

        #endregion

        /// <summary>
        /// Configures synthetic joint generation. The dialog can open the generated data in a new
        /// process for preview. On OK, one generated orientation data set is added to the project.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void SyntheticJoints()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Create synthetic joints"));
            // The dialog starts from the project's default synthetic joint settings. This callback
            // writes a temporary file whose only content is the data set generated from the given
            // settings, and opens it in a new process without touching the project.
            SyntheticJointsDialogVM dialogVM = new SyntheticJointsDialogVM(proj.DefaultDataFactory.GetDefault<SyntheticJointsSettings>(), settings => {
                                                                                                                                                List<ProtoReference<OrientationDataSet>> od = new List<ProtoReference<OrientationDataSet>>();
                                                                                                                                                od.Add(ProtoReference<OrientationDataSet>.Create(SyntheticJointsHelpers.GetOrientationData(proj.ReportingUnitConvention.Value, settings)));
                                                                                                                                                ProjectData projectData = new ProjectData(null, null, null, null, null, null,
                                                                                                                                                                                          null, null, null, null, null, null, null, null, null,
                                                                                                                                                                                          null, null, null, od, null, null, null, null, null
                                                                                                                                                                                          );
                                                                                                                                                var fpath = Persister.GetTemporaryDips9FilePath("SyntheticJoints");
                                                                                                                                                Dips9File.WriteFile(projectData, fpath);
                                                                                                                                                WeakReferenceMessenger.Default.Send(new OpenNewProcessMessage(true, fpath));
            });
            // On OK the orientation data is generated again from the dialog's final settings. It
            // is not reused from any preview.
            dialogVM.Closing += (o, e) => {
                                                                                                                                                                                                  if (dialogVM.DialogResult)
                                                                                                                                                                                                  {
                                                                                                                                                                                                      var od = SyntheticJointsHelpers.GetOrientationData(proj.ReportingUnitConvention.Value, dialogVM.SyntheticJointsVM.GetModel());
                                                                                                                                                                                                      // The generated name is made unique against the
                                                                                                                                                                                                      // names of all existing data sets before the set is
                                                                                                                                                                                                      // added, so repeated runs do not collide.
                                                                                                                                                                                                      od.Name = NameGenerationHelper.GenerateUniqueImportName(od.Name, proj.entityManager.OrientationDataSets.GetAllTrackedStates.Select(x => x.Value.Name));
                                                                                                                                                                                                      // Append(...).Do() adds the new data set as one
                                                                                                                                                                                                      // undoable step.
                                                                                                                                                                                                      proj.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(od)).Do();
                                                                                                                                                                                                  }
                                                                                                                                                                                                  avr?.OperationManager?.SetIdleState();
                                                                                                                                                                                              };
            dialogLauncher.ShowDialog(dialogVM, true);
        }

        /// <summary>
        /// Rotates pole data, and optionally user planes, about an axis. The result goes into a
        /// temporary file opened in a new process, and the current project is not changed.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void RotateData()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            if (avr?.ActiveDocumentView is not DipsDocumentViewModel dvm) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Rotate data"));

            // The dialog is given the default rotation settings plus references to every set and
            // user plane, which back its checklists.
            RotateDataDialogVM dialogVM = new RotateDataDialogVM(
                        proj.DefaultDataFactory.GetDefault<RotateDataSettings>(), 
                        proj.entityManager.Sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(),
                        proj.entityManager.UserPlanes.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
            dialogVM.Closing += (o, e) =>
                                {
                                    if (dialogVM.DialogResult)
                                    {
                                        // The axis trend and plunge, the clockwise angle and the
                                        // two scope flags are read from the dialog into a new
                                        // settings object. They are not applied to the defaults
                                        // passed in.
                                        var rotateSettings = new RotateDataSettings()
                                        {
                                            RotationAxis = new TrendPlunge()
                                            {
                                                Trend = dialogVM.RotationAxisTrendAngleVM.GetModel(),
                                                Plunge = dialogVM.RotationAxisPlungeAngleVM.GetModel()
                                            },
                                            CWRotationAngle = dialogVM.CWRotationAngleVM.GetModel(),
                                            RotateSets = dialogVM.IsRotateSetPoleDataSelected,
                                            RotateUserPlanes =  dialogVM.IsRotateUserPlanesSelected,
                                        };
                                        var rotatedOrientationData = new List<ProtoReference<OrientationDataSet>>();
                                        // With all pole data selected, every processed pole is
                                        // rotated. Otherwise only the checked sets are rotated,
                                        // each looked up from its reference in the engine's set
                                        // table.
                                        if (dialogVM.IsRotateAllPoleDataSelected)
                                        {
                                            rotatedOrientationData.Add(
                                                ProcessedDataHelper.GetRotatedOrientationData(
                                                    proj.ReportingUnitConvention.Value, 
                                                    rotateSettings,
                                                    dvm.processedDataVM));
                                        }
                                        else
                                        {
                                            rotatedOrientationData.Add(
                                                ProcessedDataHelper.GetRotatedOrientationDataFromSets(
                                                    proj.ReportingUnitConvention.Value, 
                                                    rotateSettings,
                                                    dvm.processedDataVM,
                                                    dialogVM.SetChecklist.Where(x => x.IsChecked).Select(x => proj.dipsEngine.ProtoRef2SetCV[x.Item].Value).ToList()));
                                        }

                                        // User planes are rotated only when that option is chosen,
                                        // and only the checked ones. Otherwise the user planes
                                        // argument of the file data stays null.
                                        var rotatedUserPlanes = dialogVM.IsRotateUserPlanesSelected ? 
                                            ProcessedDataHelper.GetRotatedUserPlanes(
                                                rotateSettings, 
                                                dialogVM.UserPlaneChecklist.Where(x => x.IsChecked).Select(x => proj.dipsEngine.ProtoRef2UserPlaneCV[x.Item].Value).ToList(),
                                                proj.DefaultDataFactory) : null;

                                        // Same layout as in FilterOptions: conventions and
                                        // weighting from the project, rotated data sets in the
                                        // orientation data slot, and rotated user planes two
                                        // places after it.
                                        var projData = new ProjectData(
                                        new ProjectSettings()
                                        {
                                            ReportingOrientationConvention = proj.ReportingOrientationConvention.Value,
                                            ReportingUnitConvention = proj.ReportingUnitConvention.Value,
                                        },
                                        null,
                                        proj.WeightingSettings.Value,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        rotatedOrientationData,
                                        null,
                                        rotatedUserPlanes,
                                        null,
                                        null,
                                        null);

                                        var fpath = Persister.GetTemporaryDips9FilePath("RotatedData");
                                        Dips9File.WriteFile(projData, fpath);
                                        WeakReferenceMessenger.Default.Send(new OpenNewProcessMessage(true, fpath));
                                    }
                                    avr?.OperationManager?.SetIdleState();
                                };

            dialogLauncher.ShowDialog(dialogVM, true);
        }

        /// <summary>
        /// Opens the qualitative/quantitative chart dialog on all processed poles, starting as a
        /// bar chart. On OK the chart is added to the project as a new view. No operation is
        /// started here.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ChartQualitativeQuantitative()
        {
            // Returns without doing anything unless the active document is a DipsDocumentViewModel
            // with processed data and a Project.
            if ((avr?.ActiveDocumentView as DipsDocumentViewModel)?.processedDataVM is not {} processedDataVM) return;
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            QualitativeQuantitativeAnalysisChartDialogVM dialogVM = new QualitativeQuantitativeAnalysisChartDialogVM(proj.DefaultDataFactory.GetDefault<QualitativeQuantitativeAnalysisSettings>(), eQualitativeQuantitativeChartType.Bar,
                                                                                                                      processedDataVM, processedDataVM.GetAllPoles());
            dialogLauncher.ShowDialog(dialogVM, true);
            // ShowDialog blocked until close, so DialogResult is final here and no Closing handler
            // is needed.
            if (dialogVM.DialogResult)
            {
                var settings = dialogVM.QualQuantVM.GetModel();
                // The new view gets a fixed view name constant, the chosen settings and the chart
                // type. It is added with one undoable Append.
                proj.QualitativeQuantitativeChartViews.Append(
                    ProtoReference<QualitativeQuantitativeChartView>.Create(
                        new QualitativeQuantitativeChartView()
                        {
                            ViewName = DipsDocumentViewModel.QUALITATIVE_QUANTITATIVE_CHART_VIEW_NAME,
                            QualitativeQuantitativeAnalysisSettings = settings, 
                            ChartType = dialogVM.SelectedChartType.enumValue  
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Same flow as the qualitative/quantitative chart, with default histogram settings and a
        /// histogram view appended on OK.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void Statistics_Histogram()
        {
            if ((avr?.ActiveDocumentView as DipsDocumentViewModel)?.processedDataVM is not { } processedDataVM) return;
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            HistogramPlotDialogVM dialogVM = new HistogramPlotDialogVM(proj.DefaultDataFactory.GetDefault<HistogramPlotSettings>(), processedDataVM);
            dialogLauncher.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                proj.HistogramChartViews.Append(
                    ProtoReference<HistogramChartView>.Create(
                        new HistogramChartView()
                        {
                            ViewName = DipsDocumentViewModel.HISTOGRAM_CHART_VIEW_NAME, 
                            HistogramPlotSettings = dialogVM.HistogramPlotVM.GetModel(),
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Same flow, with a cumulative plot dialog and view.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void Statistics_Cumulative()
        {            
            if ((avr?.ActiveDocumentView as DipsDocumentViewModel)?.processedDataVM is not { } processedDataVM) return;
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;    
            CumulativePlotDialogVM dialogVM = new CumulativePlotDialogVM(proj.DefaultDataFactory.GetDefault<CumulativePlotSettings>(), processedDataVM);
            dialogLauncher.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                proj.CumulativeChartViews.Append(
                    ProtoReference<CumulativeChartView>.Create(
                        new CumulativeChartView()
                        {
                            ViewName = DipsDocumentViewModel.CUMULATIVE_CHART_VIEW_NAME, 
                            CumulativePlotSettings = dialogVM.CumulativePlotVM.GetModel()
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Same flow, with a scatter plot dialog and view. Here the settings come from the dialog
        /// VM's own GetModel.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void Statistics_Scatter()
        {
            if ((avr?.ActiveDocumentView as DipsDocumentViewModel)?.processedDataVM is not { } processedDataVM) return;
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            ScatterPlotDialogVM dialogVM = new ScatterPlotDialogVM(proj.DefaultDataFactory.GetDefault<ScatterPlotSettings>(), processedDataVM);
            dialogLauncher.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                proj.ScatterChartViews.Append(
                    ProtoReference<ScatterChartView>.Create(
                        new ScatterChartView()
                        {
                            ViewName = DipsDocumentViewModel.SCATTER_CHART_VIEW_NAME, 
                            ScatterPlotSettings = dialogVM.GetModel()
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Spacing needs idle state, an active project, at least one set from the engine, and at
        /// least one traverse with distance data. Any() stops at the first item, so neither list is
        /// fully built.
        /// </summary>
        public bool CanJointSpacing()
        {
            if (!IsIdleState())
            {
                return false;
            }
            if (avr?.ActiveDocumentView?.Project is not Project proj)
            {
                return false;
            }
            return proj.dipsEngine.GetSetList().Any()
                   && GetTraversesWithDistance(proj).Any();
        }

        /// <summary>
        /// RQD, like frequency below, needs only idle state and one traverse with distance data.
        /// Sets are not required.
        /// </summary>
        public bool CanRQD()
        {
            if (!IsIdleState())
            {
                return false;
            }
            if (avr?.ActiveDocumentView?.Project is not Project proj)
            {
                return false;
            }
            return GetTraversesWithDistance(proj).Any();
        }

        public bool CanJointFrequency()
        {
            if (!IsIdleState())
            {
                return false;
            }
            if (avr?.ActiveDocumentView?.Project is not Project proj)
            {
                return false;
            }
            return GetTraversesWithDistance(proj).Any();
        }

        /// <summary>
        /// Lazy query: each enumeration re-reads SetsWithDistance. Callers that need a stable list
        /// call ToList().
        /// </summary>
        private IEnumerable<ProtoReference<OrientationDataSet>> GetTraversesWithDistance(Project proj)
        {
            return proj.entityManager.OrientationDataSets.SetsWithDistance.Select(x => x.GetProtoReference());
        }

        /// <summary>
        /// Shows the RQD dialog for traverses with distance data and adds an RQD chart view on OK.
        /// The Closing handler resets the operation manager to idle.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRQD))]
        private void Jointing_RQD()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            var traversesWithDistance = GetTraversesWithDistance(proj);
            RQDAnalysisDialogVM dialogVM = new RQDAnalysisDialogVM(proj.DefaultDataFactory.GetDefault<RQDAnalysisSettings>(), traversesWithDistance.ToList(), proj.UnitsVM);
            dialogVM.Closing += (o, e) =>
                                {
                                    avr?.OperationManager?.SetIdleState();
                                };
            // Blocks until close. The Closing handler has already run when DialogResult is checked
            // below.
            dialogLauncher.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                proj.RQDAnalysisChartViews.Append(
                    ProtoReference<RQDAnalysisChartView>.Create(
                        new RQDAnalysisChartView()
                        {
                            ViewName = DipsDocumentViewModel.RQD_CHART_VIEW_NAME, 
                            RQDAnalysisSettings = dialogVM.RQDAnalysisVM.GetModel()
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Shows the joint spacing dialog and adds a spacing chart view on OK.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanJointSpacing))]
        private void Jointing_Spacing()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            var traversesWithDistance = GetTraversesWithDistance(proj);
            var settings = proj.DefaultDataFactory.GetDefault<JointSpacingAnalysisSettings>();
            // The default settings are pointed at the first tracked set. With no tracked sets the
            // reference is null.
            settings.Set = proj.entityManager.Sets.GetAllTrackedStates.FirstOrDefault()?.GetProtoReference();
            JointSpacingAnalysisDialogVM dialogVM = new JointSpacingAnalysisDialogVM(settings, proj.entityManager.Sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(), traversesWithDistance.ToList());
            dialogVM.Closing += (o, e) =>
                                {
                                    avr?.OperationManager?.SetIdleState();
                                };
            dialogLauncher.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                proj.JointSpacingChartViews.Append(
                    ProtoReference<JointSpacingChartView>.Create(
                        new JointSpacingChartView()
                        {
                            ViewName = DipsDocumentViewModel.JOINT_SPACING_CHART_VIEW_NAME, 
                            JointSpacingAnalysisSettings = dialogVM.JointSpacingAnalysisVM.GetModel()
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Shows the joint frequency dialog for traverses with distance data and adds a frequency
        /// chart view on OK.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanJointFrequency))]
        private void Jointing_Frequency()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            var traversesWithDistance = GetTraversesWithDistance(proj);
            JointFrequencyAnalysisDialogVM dialogVM = new JointFrequencyAnalysisDialogVM(proj.DefaultDataFactory.GetDefault<JointFrequencyAnalysisSettings>(), traversesWithDistance.ToList(), proj.UnitsVM);
            dialogVM.Closing += (o, e) =>
                                {
                                    avr?.OperationManager?.SetIdleState();
                                };
            dialogLauncher.ShowDialog(dialogVM, true);
            if (dialogVM.DialogResult)
            {
                proj.JointFrequencyChartViews.Append(
                    ProtoReference<JointFrequencyChartView>.Create(
                        new JointFrequencyChartView()
                        {
                            ViewName = DipsDocumentViewModel.JOINT_FREQUENCY_CHART_VIEW_NAME, 
                            JointFrequencyAnalysisSettings = dialogVM.JointFrequencyAnalysisVM.GetModel()
                        }))
                    .Do();
            }
        }

        /// <summary>
        /// Edits the project's weighting settings. Accepting records them as one undoable change
        /// and then recomputes the project.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void WeightingOptions()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Edit weighting options"));
            var model = proj.WeightingSettings.Value;
            WeightingOptionsDialogVM dialogVM = new WeightingOptionsDialogVM(model);
            dialogVM.Closing += (o, e) =>
                                {
                                    if (dialogVM.DialogResult)
                                    {
                                        // The new settings are committed first and recomputation
                                        // runs afterwards, so RunCompute sees them. The project is
                                        // read again through avr, and if no Project is active at
                                        // close, no recomputation happens.
                                        proj.WeightingSettings.SetState(dialogVM.Model).Do();
                                        (avr?.ActiveDocumentView?.Project as Project)?.RunCompute();
                                    }
                                    avr?.OperationManager?.SetIdleState();
                                };

            dialogLauncher.ShowDialog(dialogVM, true);
        }

        /// <summary>
        /// Lets the user pick ShapeMetriX .3gdps files. Each file is read into one orientation data
        /// set with a unique name, and the whole batch is validated and imported together.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ImportShapeMetriX(object? param)
        {
            if (avr?.ActiveDocumentView?.Project is not Project project)
            {
                return;
            }
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Import ShapeMetriX file(s)"));
            // Returns false when the dialog is cancelled. The operation is then simply ended
            // below.
            if (this.dialogLauncher.ShowOpenFileDialog(out var filenames, "ShapeMetriX Dips File|*.3gdps", true))
            {
                var existingOdsNames = project.entityManager.OrientationDataSets.GetAllTrackedStates.Select(x => x.Value.Name).ToList();
                var odsList = new List<OrientationDataSet>(filenames.Count);
                // Each file's orientation data is read in the unit convention stored in that same
                // file's project settings, so files in different units can be imported together.
                foreach (var filename in filenames)
                {
                    var dataReader = new ShapeMetriXDipsFileReader(filename);
                    dataReader.LoadFile();
                    var ods = ShapeMetriXDipsFile.ReadOrientationData(ShapeMetriXDipsFile.ReadProjectSettings(dataReader).ReportingUnitConvention, dataReader);
                    // Each new name is added to existingOdsNames after it is chosen, so two files
                    // with the same data set name, or one matching an existing set, still get
                    // distinct names within one import.
                    ods.Name = NameGenerationHelper.GenerateUniqueImportName(ods.Name, existingOdsNames);
                    odsList.Add(ods);
                    existingOdsNames.Add(ods.Name);
                }
                DipsProject.Validators.OrientationDataSetImportHelper.ImportOrientationDataSetsWithValidationErrorMessage("Import ShapeMetriX", odsList, project.entityManager, dialogLauncher);
            }
            avr?.OperationManager?.SetIdleState();
        }

        /// <summary>
        /// Opens the export dialog on every unfiltered processed pole with the pole grid's columns.
        /// The default file name is the project title plus "-ProcessedPoleData.csv", so a project
        /// titled Pit suggests Pit-ProcessedPoleData.csv.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsIdleState))]
        private void ExportProcessedData(object? param)
        {
            if (avr?.ActiveDocumentView?.Project is not Project project) return;
            avr?.OperationManager?.SetOperation(new CommonCode.Operation("Export Processed Pole Data"));
            // All columns are offered. The second column list holds only those that are
            // BaseColumnVM and visible, which the dialog receives separately.
            ExportProcessedPolesDialogVM dialogVM = new ExportProcessedPolesDialogVM(
                    project.dipsEngine.unfilteredPolesProviderCV.Value.GetAllPoles(),
                    project.PoleDataGridProcessedDataVM.ColumnsViewModel.Columns,
                    project.PoleDataGridProcessedDataVM.ColumnsViewModel.Columns.Where(x => x is BaseColumnVM vm && vm.IsVisible),
                    project.Title + "-ProcessedPoleData.csv", dialogLauncher);
            dialogLauncher.ShowDialog(dialogVM, true);
            avr?.OperationManager?.SetIdleState();
        }

        /// <summary>
        /// Opens the DFN wizard for a new DFN, the same path OpenDfnWizardMessage takes.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddBaecherDFN))]
        private void AddBaecherDFN(object? param) 
        {
            OpenDfnWizard();
        }

        private bool CanAddBaecherDFN()
        {
            return IsIdleState();
        }

        /// <summary>
        /// Returns a DFN only while the active content is the Rock Mass view. A selected DFN
        /// template is returned as is, a selected DFN set template gives its parent DFN, and any
        /// other selection gives null.
        /// </summary>
        private DFNRealizationTemplateEntity? TryGetSelectedDfnEntityForEdit()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not RockMassUCViewModel)
            {
                return null;
            }
            var item = _selectedVisibilityObject switch
            {
                DFNRealizationTemplateEntity set => set,
                DFNSetRealizationTemplateEntity set => set.ParentDfn,
                _ => null
            };
            return item;
        }

        /// <summary>
        /// Editing needs idle state, a DFN found by TryGetSelectedDfnEntityForEdit, and that DFN
        /// not being dirty.
        /// </summary>
        private bool CanEditBaecherDFN()
        {
            if (IsIdleState())
            {
                var dfn = TryGetSelectedDfnEntityForEdit();
                if (dfn != null)
                {
                    return !dfn.IsDirty;
                }
            }
            return false;
        }

        [RelayCommand(CanExecute = nameof(CanEditBaecherDFN))]
        private void EditBaecherDFN(object? param) 
        {            
            var selectedItem = TryGetSelectedDfnEntityForEdit();
            if (selectedItem == null)
            {
                return; 
            }
            
            OpenEditDfnWizard(selectedItem);
        }

        /// <summary>
        /// Export of one DFN needs idle state and a DFN resolved from the current selection. Dirty
        /// state is not checked here.
        /// </summary>
        private bool CanExportBaecherDFN()
        {
            return IsIdleState() && TryGetSelectedDfnEntityForEdit() != null;
        }

        /// <summary>
        /// Exports the geometry of the DFN resolved from the current selection.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExportBaecherDFN))]
        private void ExportBaecherDFN(object? param)
        {
            // TryNotifyBlocked returns true when the DFN export feature is unavailable, and the
            // command stops before any other check.
            if (FeatureGateUi.TryNotifyBlocked(dialogLauncher, "Export DFN", DipsFeatureGateFeatures.DfnExport)) return;
            if (TryGetSelectedDfnEntityForEdit() is not { } set)
            {
                return;
            }
            
            if (avr?.ActiveDocumentView?.Project is not Project proj)
            {
                return; 
            }
            
            ExportDfnGeometryDialogVM exportVM = new ExportDfnGeometryDialogVM(proj, set.TrackableSetItem, false);
            dialogLauncher.ShowDialog(exportVM, true);
        }


        /// <summary>
        /// Exporting all DFNs needs idle state and at least one DFN template in the active project.
        /// </summary>
        private bool CanExportDfnGeometry()
        {
            if (IsIdleState())
            {
                if (avr?.ActiveDocumentView?.Project is Project proj)
                {
                    return proj.DFNSetRealizationTemplates.GetAllTrackedStates.Any();
                }
            }

            return false;
        }

        [RelayCommand(CanExecute = nameof(CanExportDfnGeometry))]
        private void ExportDfnGeometry(object? param)
        {
            if (FeatureGateUi.TryNotifyBlocked(dialogLauncher, "Export DFN", DipsFeatureGateFeatures.DfnExport)) return;
            if (avr?.ActiveDocumentView?.Project is not Project proj)
            {
                return; 
            }
            
            // A null item with true is the export-all form. ExportBaecherDFN passes its single
            // item with false.
            ExportDfnGeometryDialogVM exportVM = new ExportDfnGeometryDialogVM(proj, null, true);
            dialogLauncher.ShowDialog(exportVM, true);
        }

        /// <summary>
        /// Prepares a Baecher DFN wizard session: activates the project's Rock Mass document,
        /// creating it if needed, so the wizard can be kept in that document while it is open.
        /// </summary>
        /// <returns>True if operation can proceed. False otherwise. If false, no cleanup is needed.</returns>
        private bool TryBeginDfnWizardRockMassSession(
            string operationName,
            out Project? proj,
            out RockMassUCViewModel? selectedRockMassView,
            out Workspace? workspace,
            out DipsDocumentViewModel? lockedRockMassDocView)
        {
            // Every out value is cleared first, so each false return leaves all four null. Callers
            // only use them after a true result.
            proj = null;
            selectedRockMassView = null;
            workspace = null;
            lockedRockMassDocView = null;

            if (avr?.ActiveDocumentView?.Project is not Project p)
            {
                return false;
            }
            if (avr?.ActiveDocumentView is not DipsDocumentViewModel current)
            {
                return false;
            }
            proj = p;

            // The operation starts only after the project and document checks pass. Each later
            // failure resets idle before returning false, which is why callers need no cleanup on
            // false.
            avr?.OperationManager?.SetOperation(new Operation(operationName));

            // The Rock Mass lookup and activation need the concrete Workspace. Any other retriever
            // ends the session with the same error as a missing Rock Mass.
            if (avr is not Workspace ws)
            {
                dialogLauncher.ShowErrorMessageBox("Error", "Cannot open Baecher DFN wizard without a Rock Mass.");
                avr?.OperationManager?.SetIdleState();
                return false;
            }
            workspace = ws;

            // The first document for this project whose content is a Rock Mass view is used.
            IDocumentViewModel? rmDoc = ws.DocumentViews.GetViewsForProject(proj).FirstOrDefault(d => d.ContentViewModel is RockMassUCViewModel);
            if (rmDoc is null)
            {
                // The messenger calls handlers synchronously inside Send. A handler that creates
                // the view therefore makes it findable by the second search on the next line.
                WeakReferenceMessenger.Default.Send(new CreateRockMassViewMessage(proj));
                rmDoc = ws.DocumentViews.GetViewsForProject(proj).FirstOrDefault(d => d.ContentViewModel is RockMassUCViewModel);
            }
            // This pattern checks for null and extracts the Rock Mass view model in one step. If
            // the view still does not exist after the create request, the session fails.
            if (rmDoc is not { ContentViewModel: RockMassUCViewModel rmVM })
            {
                dialogLauncher.ShowErrorMessageBox("Error", "Cannot open Baecher DFN wizard without a Rock Mass.");
                avr?.OperationManager?.SetIdleState();
                return false;
            }

            lockedRockMassDocView = rmDoc as DipsDocumentViewModel;
            selectedRockMassView = rmVM;

            // Switching to the Rock Mass document happens last, after every check has passed.
            ws.ActiveDocumentView = rmDoc;
            return true;
        }

        /// <summary>
        /// Keeps the Rock Mass document active while a wizard runs. It returns the action that
        /// removes the handler, and each wizard calls that action when it closes.
        /// </summary>
        private Action CreateDfnWizardWorkspaceLock(Workspace workspace, DipsDocumentViewModel lockedRockMassDocView)
        {
            EventHandler<IDocumentViewModel> enforceRockMassActive = (_, activeDoc) =>
            {
                // The lock only acts while an operation is running. When idle, or when there is no
                // operation manager, the comparison with false lets every switch through.
                if (avr?.OperationManager?.isIdleState != false)
                {
                    return;
                }
                // Switching back raises ActiveDocumentViewChanged again with the locked document.
                // ReferenceEquals is then true, so the handler does not keep re-entering.
                if (!ReferenceEquals(activeDoc, lockedRockMassDocView))
                {
                    workspace.ActiveDocumentView = lockedRockMassDocView;
                }
            };
            workspace.ActiveDocumentViewChanged += enforceRockMassActive;
            return () =>
            {
                workspace.ActiveDocumentViewChanged -= enforceRockMassActive;
            };
        }

        /// <summary>
        /// Opens the non-blocking Baecher DFN wizard for a new DFN. It passes through the feature
        /// gate and the Rock Mass session, and locks the active document until the wizard closes.
        /// </summary>
        private void OpenDfnWizard()
        {
            if (FeatureGateUi.TryNotifyBlocked(dialogLauncher, "Add Baecher DFN", DipsFeatureGateFeatures.DfnWizards))
            {
                return;
            }

            if (!TryBeginDfnWizardRockMassSession("Add Baecher DFN", out var proj, out var rockMassVM, out var workspace, out var lockedRockMassDocView))
            {
                return;
            }

            // A null existing DFN means create mode. The edit path passes the current DFN here
            // instead.
            DFNBaecherWizardVM dialogVM = new DFNBaecherWizardVM(proj!, null, rockMassVM);
            var unlockWorkspace = CreateDfnWizardWorkspaceLock(workspace!, lockedRockMassDocView!);
            // The lock is released first so the later steps are not affected by it. On OK the
            // wizard's cached DFN is appended as one undoable step, and ActiveDocumentViewChanged
            // is sent so listeners, such as the export-all command state, refresh. Idle is
            // restored on both outcomes.
            dialogVM.Closing += (_, _) =>
            {
                unlockWorkspace();
                if (dialogVM.DialogResult)
                {
                    proj!.DFNSetRealizationTemplates.Append(ProtoReference<DFNRealizationTemplate>.Create(dialogVM.Dfnvm.CachedDfn)).Do();
                    WeakReferenceMessenger.Default.Send(new ActiveDocumentViewChangedMessage(avr!.ActiveDocumentView));
                }
                avr?.OperationManager?.SetIdleState();
            };
            // waitForClose false returns at once. All follow-up work happens in the Closing
            // handler.
            dialogLauncher.ShowDialog(dialogVM, waitForClose: false);
        }

        /// <summary>
        /// Opens the wizard on an existing DFN. The entity is hidden while it is edited, and the
        /// result replaces the tracked template.
        /// </summary>
        private void OpenEditDfnWizard(DFNRealizationTemplateEntity entity)
        {
            if (FeatureGateUi.TryNotifyBlocked(dialogLauncher, "Edit Baecher DFN", DipsFeatureGateFeatures.DfnWizards))
            {
                return;
            }

            if (!TryBeginDfnWizardRockMassSession("Edit Baecher DFN", out var proj, out var rockMassVM, out var workspace, out var lockedRockMassDocView))
            {
                return;
            }

            // The entity is hidden without an undo entry, and its previous visibility is saved so
            // the Closing handler can restore it whether the edit is accepted or cancelled.
            var previousVisibility = entity.IsVisible;
            entity.ApplyIsVisibleWithoutRecordingUndo(false);

            // The wizard starts from the entity's current raw template value.
            var existingDfn = entity.TrackableSetItem.GetValueRaw();

            DFNBaecherWizardVM dialogVM = new DFNBaecherWizardVM(proj!, existingDfn, rockMassVM);
            var unlockWorkspace = CreateDfnWizardWorkspaceLock(workspace!, lockedRockMassDocView!);
            dialogVM.Closing += (_, _) =>
            {
                unlockWorkspace();
                if (dialogVM.DialogResult)
                {
                    ProtoReference<DFNRealizationTemplate> dfn = ProtoReference<DFNRealizationTemplate>.Create(dialogVM.Dfnvm.CachedDfn);
                    // The tracked template is found by reference identity with the entity's
                    // trackable item. When none matches, FirstOrDefault gives a default tuple
                    // whose t is null.
                    var target = proj!.DFNSetRealizationTemplates.GetAllTrackedStates
                        .Select((t, i) => (t, i))
                        .FirstOrDefault(p => ReferenceEquals(p.t, entity.TrackableSetItem));
                    // A match gets an undoable SetState with the edited DFN. When the original is
                    // no longer tracked, the edited DFN is appended as a new template.
                    if (target.t is not null)
                    {
                        target.t.SetState(dialogVM.Dfnvm.CachedDfn).Do();
                    }
                    else
                    {
                        proj.DFNSetRealizationTemplates.Append(dfn).Do();
                    }
                    WeakReferenceMessenger.Default.Send(new ActiveDocumentViewChangedMessage(avr!.ActiveDocumentView));
                }

                // Visibility is restored after any save, again without an undo entry, and before
                // idle is set.
                entity.ApplyIsVisibleWithoutRecordingUndo(previousVisibility);
                avr?.OperationManager?.SetIdleState();
            };
            dialogLauncher.ShowDialog(dialogVM, waitForClose: false);
        }

        /// <summary>
        /// Enabled when idle and when at least one DFN template in the entity manager has a sync
        /// status other than Synced.
        /// </summary>
        private bool CanUpdateDfns()
        {
            if (IsIdleState())
            {
                if (avr?.ActiveDocumentView?.Project is Project proj)
                {
                    return proj.entityManager.DFNSetRealizationTemplates.GetAllTrackedStates.Any(x => x.GetValueRaw().SyncStaus != DFNSyncStatus.Synced);
                }
            }
            return false;
        }

        /// <summary>
        /// Regenerates every out-of-sync DFN through the project. No dialog or operation state is
        /// involved here.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanUpdateDfns))]
        private void UpdateDfns(object? param)
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj) return;
            proj.UpdateAllOutOfSyncDfns();
        }
    }
}
