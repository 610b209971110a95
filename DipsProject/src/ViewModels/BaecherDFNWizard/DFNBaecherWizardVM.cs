/*
 * Runs a four-phase dialog (Setup, Intensity, Geometry, Validation) that creates a Baecher DFN
 * realization template or edits an existing one. The constructor builds a DFNVM, either fresh with
 * one default set or from a deep clone of the given template. It then wires undo/redo, the
 * preview-results combo and the viewport preview callbacks, and ends in a non-dirty state.
 * WizardGoNext checks each phase before advancing and finishes through OkayAction. RunDfn turns
 * the view models into a DFNRealizationTemplate, realizes it under a progress window, caches it
 * for the viewport, and copies realized counts, P32 and per-interval P10 back onto the set view
 * models. Phase changes and scanline replacement go through MyUndoRedoManager, so both can be
 * undone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DevExpress.Xpf.CodeView;
using DipsAPI;
using DipsAPI.DipsModel;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode_WPF;
using LORRAVIA.CommonCode_WPF.View;
using DipsProject.Validators;
using LDViewport;
using DipsProject.ViewModels.EntityViewModels;
using DipDipDirection = DipsData.BearingData.DipDipDirection;

namespace DipsProject.ViewModels.BaecherDFNWizard;

/// <summary>
/// Dialog view model that owns the DFNVM being edited, the undo/redo manager shared with its child
/// view models, and the viewport preview hooks; it also serves as the IUndoRedoContainer passed to
/// its own UndoRedoManager.
/// </summary>
public class DFNBaecherWizardVM : DialogViewModelBase, IResizableDialogViewModel, IUndoRedoContainer
{
    /// <summary>
    /// Phase entry shown in the wizard's header; it carries only a caption, and phases are located
    /// by their position in WizardPhases.
    /// </summary>
    public class WizardPhaseItem
    {
        public string Header { get; }

        public WizardPhaseItem(string header)
        {
            Header = header;
        }
    }

    /// <summary>
    /// Hosts the viewport that receives the region preview box and the realized fracture models;
    /// its Viewport can still be null while the constructor runs.
    /// </summary>
    private readonly RockMassUCViewModel _rockMassView;

    /// <summary>
    /// Assigned directly in the constructor so that the starting phase is not recorded as an
    /// undoable step; later changes go through CurrentWizardPhase.
    /// </summary>
    private WizardPhaseItem _currentWizardPhase;
    private object? _previewResultsSelectedComboItem;
    /// <summary>
    /// Backing field for P10AverageStopSimulatedZeroWarningVisible, recomputed by
    /// _updateP10AverageStopSimulatedZeroWarning.
    /// </summary>
    private bool _p10AverageStopSimulatedZeroWarningVisible;
    private const string ValidTraversesExplanation = "Valid traverses are borehole and/or linear scanline traverses with at least two fractures and unique distance values.";
    public override string DefaultTitle => "Add Baecher DFN";

    public bool isResizable => true;


    /// <summary>
    /// Bound dialog size; _refreshWizardChrome overwrites it with a fixed size for each phase
    /// index.
    /// </summary>
    public double DialogWidth
    {
        get => _dialogWidth;
        set => SetProperty(ref _dialogWidth, value);
    }

    public double DialogHeight
    {
        get => _dialogHeight;
        set => SetProperty(ref _dialogHeight, value);
    }
    
    
    /// <summary>
    /// Holds exactly four phases after construction; their positions 0–3 are what
    /// NextWizardStepButtonText, _refreshWizardChrome and WizardGoNext switch on, so reordering
    /// them changes all three.
    /// </summary>
    public ObservableCollection<WizardPhaseItem> WizardPhases { get; } = new();

    /// <summary>
    /// Initial sizes that last only until the constructor's _refreshWizardChrome call replaces them
    /// with the Setup or Intensity size.
    /// </summary>
    private double _dialogWidth = 687;
    private double _dialogHeight = 653;

    /// <summary>
    /// Filled in the constructor: a placeholder entry first, then the ID of each tracked project
    /// set, so index 0 never names a real set.
    /// </summary>
    public ObservableCollection<string> ProjectSetNames = new();
    public ObservableCollection<string> ProjectFilterNames = new();

    /// <summary>
    /// Each assignment is recorded as an undoable command; undo restores the phase that was current
    /// at the time of the assignment and refreshes the index-dependent chrome.
    /// </summary>
    public WizardPhaseItem CurrentWizardPhase
    {
        get => _currentWizardPhase;
        set
        {
            var previousPhase = _currentWizardPhase;
            // previousPhase is captured before the command runs, so redo and undo switch between
            // exactly these two phases.
            _myUndoRedo.Command("Change Wizard Phase",
                () =>
                {
                    SetProperty(ref _currentWizardPhase, value);
                    _refreshWizardChrome();
                },
                () =>
                {
                    SetProperty(ref _currentWizardPhase, previousPhase);
                    _refreshWizardChrome();
                }
            );
        }
    }

    /// <summary>
    /// Returns 0 when no phase is set or when the phase is not in WizardPhases (IndexOf gives -1),
    /// so callers always get a valid index.
    /// </summary>
    public int WizardPhaseIndex => CurrentWizardPhase != null
        ? Math.Max(0, WizardPhases.IndexOf(CurrentWizardPhase))
        : 0;

    /// <summary>
    /// Index 3 (Validation) and any higher index read "OK", matching WizardGoNext, which calls
    /// OkayAction from the last phase.
    /// </summary>
    public string NextWizardStepButtonText =>
        WizardPhaseIndex switch
        {
            0 => "Next: Intensity",
            1 => "Next: Geometry",
            2 => "Next: Validation",
            _ => "OK"
        };

    public bool IsBackButtonVisible => WizardPhaseIndex > 0;


    /// <summary>
    /// Set once in the constructor and never replaced; every handler in this class subscribes to
    /// this instance.
    /// </summary>
    public DFNVM Dfnvm { get; }

    public AABB CachedProjectExtentAabb => _cachedProjectExtentAabb;

    /// <summary>
    /// Becomes true only after _setupPreviewCallbacks has added the box and subscribed;
    /// _dismantlePreviewCallbacks uses it to skip teardown when the viewport never became ready.
    /// </summary>
    private bool _previewCallbacksSetup;
    private PreviewBox? _previewBox;
    /// <summary>
    /// One-shot ViewportReady subscription, kept so it can be removed on close if the viewport
    /// never arrived.
    /// </summary>
    private Action<DipsViewport>? _viewportReadyHandler;
    /// <summary>
    /// Wraps UndoRedoManager; handed to DFNVM and the copied scanlines so that their edits share
    /// one history.
    /// </summary>
    private readonly MyUndoRedoManager _myUndoRedo;
    /// <summary>
    /// Computed once from all located project poles; used as the default region for a new DFN.
    /// </summary>
    private readonly AABB _cachedProjectExtentAabb;
    private readonly Project _project;

    /// <summary>Items for the set combo: every DFN set followed by the whole-DFN entry.</summary>
    public ObservableCollection<object> PreviewResultsSetComboItems { get; } = new();

    /// <summary>Selected entry in the set combo: a <see cref="DFNSetVm"/> or <see cref="WholeDfnPreviewComboItem.Instance"/>.</summary>
    public object? PreviewResultsSelectedComboItem
    {
        get => _previewResultsSelectedComboItem;
        set
        {
            // SetProperty returns false when the value is unchanged, so the dependent
            // notifications and the warning update run only on a real change.
            if (!SetProperty(ref _previewResultsSelectedComboItem, value))
                return;
            OnPropertyChanged(nameof(PreviewResultsSelectedDFNSet));
            OnPropertyChanged(nameof(IsPreviewResultsWholeDfn));
            OnPropertyChanged(nameof(IsPreviewResultsPerSet));
            // The warning depends on the selected set, so it has to be recomputed on every
            // selection change.
            _updateP10AverageStopSimulatedZeroWarning();
        }
    }

    public bool P10AverageStopSimulatedZeroWarningVisible
    {
        get => _p10AverageStopSimulatedZeroWarningVisible;
        private set => SetProperty(ref _p10AverageStopSimulatedZeroWarningVisible, value);
    }

    /// <summary>
    /// Shows the warning only for a selected per-set entry whose preview is current, which uses P10
    /// with stop condition index 1 (mapped to StopMode.Average when the template is built), and
    /// where at least one interval realized a P10 of exactly zero. The whole-DFN entry yields null
    /// from PreviewResultsSelectedDFNSet and so hides it.
    /// </summary>
    private void _updateP10AverageStopSimulatedZeroWarning()
    {
        var set = PreviewResultsSelectedDFNSet;
        // The dirty check comes early so stale RealizedP10Value numbers from an older preview
        // cannot raise the warning.
        var visible =
            set != null
            && !Dfnvm.IsCachedDFNSetsDirty
            && set.IsP10Intensity
            && set.SelectedStopConditionIndexInternal == 1
            && set.ScanlineVMsWithIntervals
                .SelectMany(s => s.Intervals)
                .Any(i => i.RealizedP10Value == 0);
        P10AverageStopSimulatedZeroWarningVisible = visible;
    }

    /// <summary>The set whose editor and preview should show, if a <see cref="DFNSetVm"/> is selected.</summary>
    public DFNSetVm? PreviewResultsSelectedDFNSet => PreviewResultsSelectedComboItem as DFNSetVm;

    /// <summary>
    /// Reference comparison against the singleton that _rebuildPreviewResultsSetComboItems always
    /// appends last.
    /// </summary>
    public bool IsPreviewResultsWholeDfn => PreviewResultsSelectedComboItem == WholeDfnPreviewComboItem.Instance;

    public bool IsPreviewResultsPerSet => PreviewResultsSelectedComboItem is DFNSetVm;

    /// <summary>
    /// Sum of <see cref="DFNSetVm.PreviewFractureCount"/> (realized fracture count per set) across all DFN sets.
    /// </summary>
    public int WholeDfnPreviewTotalP30 =>
        Dfnvm.DFNSetVMs.Sum(s => s.PreviewFractureCount);

    /// <summary>
    /// Unweighted mean of <see cref="DFNSetVm.P32RealizationReached"/> across sets.
    /// </summary>
    public double WholeDfnPreviewAverageP32 =>
        Dfnvm.DFNSetVMs.Count == 0
            ? 0.0
            : Dfnvm.DFNSetVMs.Average(s => s.P32RealizationReached);

    /// <summary>
    /// Display view model for WholeDfnPreviewAverageP32; it is not bound to that property, so
    /// _refreshWholeDfnPreviewAverageP32Display pushes the value into Meters.
    /// </summary>
    public InverseLengthValueVM WholeDfnPreviewAverageP32VM { get; private set; } = null!;

    /// <summary>
    /// Call after any change to the sets' P32RealizationReached, for example after RunDfn; the
    /// average of 0.1 and 0.3 would show 0.2, and no sets shows 0.
    /// </summary>
    private void _refreshWholeDfnPreviewAverageP32Display()
    {
        OnPropertyChanged(nameof(WholeDfnPreviewAverageP32));
        WholeDfnPreviewAverageP32VM.Meters = WholeDfnPreviewAverageP32;
    }

    /// <summary>The set currently selected for editing.</summary>
    public DFNSetVm? CurrentEditorDfnSet => Dfnvm.SelectedDfnSetVmInternal;

    /// <summary>View mode for the currently edited set.</summary>
    public DFNSetVm.ViewMode CurrentEditorDfnSetViewMode
        => CurrentEditorDfnSet?.SelectedViewModeInternal ?? DFNSetVm.ViewMode.Intensity;

    /// <summary>
    /// Hook for code outside this class that changes the edited set's view mode, since that change
    /// does not raise a notification here by itself.
    /// </summary>
    internal void NotifyEditorViewModePropertiesChanged()
    {
        OnPropertyChanged(nameof(CurrentEditorDfnSetViewMode));
    }

    /// <summary>
    /// Passing null creates a new DFN starting on Setup; passing a template edits a deep clone of
    /// it starting on Intensity. The order below matters: Dfnvm must exist before the combo wiring,
    /// commands and preview hooks, and the dirty flag is cleared only after all setup work.
    /// </summary>
    public DFNBaecherWizardVM(
        Project project,
        DipsAPI.DipsModel.DFNRealizationTemplate? dfnOrNull,
        RockMassUCViewModel rockMassView)
    {
        // The manager is given this dialog as its container; _myUndoRedo is the wrapper that
        // everything else uses to record commands.
        UndoRedoManager = new UndoRedoManager(this);
        _myUndoRedo = new MyUndoRedoManager(UndoRedoManager);

        _project = project;
        _rockMassView = rockMassView;
        WholeDfnPreviewAverageP32VM = new InverseLengthValueVM("Average P32", 0.0, _project.UnitsVM.length, LengthGreaterThanZeroValidator.Instance);
        if (dfnOrNull != null)
        {
            Title = "Edit DFN";
        }
        else
        {
            Title = "Create DFN";
        }
        
        WizardPhases.Add(new WizardPhaseItem("Setup"));
        WizardPhases.Add(new WizardPhaseItem("Intensity"));
        WizardPhases.Add(new WizardPhaseItem("Geometry"));
        WizardPhases.Add(new WizardPhaseItem("Validation"));
        
        // Set through the field rather than the property so no undo entry is created; the explicit
        // notification updates bindings to the property.
        _currentWizardPhase = WizardPhases[0];
        OnPropertyChanged(nameof(CurrentWizardPhase));

        // Each tracked set contributes its ID, in the manager's order, after the "None (all data)"
        // placeholder.
        var setNames = _project.entityManager.Sets.GetAllTrackedStates.Select(x => x.GetValueRaw().ID);
        ProjectSetNames.Add("None (all data)");
        foreach(var name in setNames)
        {
            ProjectSetNames.Add(name);
        }

        // Filter names follow the "Unfiltered data" placeholder in the same way.
        var filterNames = _project.dataFilterManager.DataFilters.GetAllTrackedStates.Select(x => x.Value.Name);
        ProjectFilterNames.Add("Unfiltered data");
        foreach(var name in filterNames)
        {
            ProjectFilterNames.Add(name);

        }

        // Re-raises the editor properties that derive from Dfnvm's selected set; it is triggered
        // by the SelectedDfnSetVmUndoRedo notification below.
        void _onDfnSelectedDfnSetVmInternalChanged()
        {
            OnPropertyChanged(nameof(CurrentEditorDfnSet));
            OnPropertyChanged(nameof(CurrentEditorDfnSetViewMode));
        }

        // A new DFN gets a default name and one default set; First() relies on that set being
        // present.
        if (dfnOrNull == null)
        {
            Dfnvm = new DFNVM(_project, this, _myUndoRedo);
            Dfnvm.NameInternal = DFNVM.GetNextDefaultDfnTemplateName(_project);
            Dfnvm.DFNSetVMs.Add(Dfnvm.CreateDefaultDFNSetVM());
            Dfnvm.SelectedDfnSetVmInternal = Dfnvm.DFNSetVMs.First();
        }
        else
        {
            Dfnvm = _createDfnVmFromTemplate(dfnOrNull);
            Dfnvm.SelectedDfnSetVmInternal = Dfnvm.DFNSetVMs.First();
            // Editing starts on the Intensity phase; _refreshWizardChrome later publishes the
            // matching index, button text and size.
            _currentWizardPhase = WizardPhases[1];

            // Recomputes the completion flags of each cloned set so that progress glyphs reflect
            // the loaded values before the user edits anything.
            foreach (var e in Dfnvm.DFNSetVMs)
            {
                e.UpdateDataSourceSectionIsComplete();
                e.UpdateGeometrySectionComplete();
            }
        }

        Dfnvm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(DFNVM.SelectedDfnSetVmUndoRedo))
                _onDfnSelectedDfnSetVmInternalChanged();
        };

        // Fills the combo before the selection is assigned, so the selected set is already one of
        // its items.
        _wirePreviewResultsSetCombo();
        PreviewResultsSelectedComboItem = Dfnvm.SelectedDfnSetVmInternal;

        // Needs _project, which is assigned above.
        _cachedProjectExtentAabb = GetAABBFromAllProjectPolePlanes(_project);


        UndoCommand = new RelayCommand(() => UndoRedoManager.UndoAction(), () => UndoRedoManager.CanUndo());
        RedoCommand = new RelayCommand(() => UndoRedoManager.RedoAction(), () => UndoRedoManager.CanRedo());

        // Any recorded action can change whether undo or redo is possible, so both commands
        // re-query their CanExecute.
        UndoRedoManager.ActionTaken += () =>
        {
            UndoCommand.NotifyCanExecuteChanged();
            RedoCommand.NotifyCanExecuteChanged();
        };

        OpenDefineP10IntervalsDialogCommand = new RelayCommand(OpenDefineP10IntervalsDialog);
        OpenP32EstimateDialogCommand = new RelayCommand(OpenP32EstimateDialog);
        // Back is disabled on the first phase; _refreshWizardChrome raises NotifyCanExecuteChanged
        // after each phase change.
        WizardGoBackCommand = new RelayCommand(WizardGoBack, () => WizardPhaseIndex > 0);
        WizardGoNextCommand = new RelayCommand(WizardGoNext);
        PreviewCommand = new RelayCommand(RunDfn);
        // Draws a new seed from the shared static Random and regenerates the preview at once, so
        // the viewport always shows the current seed.
        RandomizeSeedCommand = new RelayCommand(() =>
        {
            Dfnvm.SeedInternal = _seedRandom.Next();
            RunDfn();
        });
        ResetRandomSeedCommand = new RelayCommand(() =>
        {
            Dfnvm.SeedInternal = DFNRealizationTemplate.DefaultRandomSeed;
            RunDfn();
        });

        EditSeedCommand = new RelayCommand(OpenEditRandomSeedDialog);
        // Applies the size, button text and back-button state for whichever starting phase the
        // branches above chose.
        _refreshWizardChrome();

        // Only a new DFN takes the project extent as its region; an edited DFN keeps the region
        // copied from its template.
        if (dfnOrNull == null)
        {
            Dfnvm.UpdateRegionBoxByAABB(_cachedProjectExtentAabb);
        }

        // Brings each set's scanline view models in line with its current data source before the
        // first preview or dialog uses them.
        foreach (var dfnSetVm in Dfnvm.DFNSetVMs)
            dfnSetVm.RefreshScanlinesFromCurrentDataSource();

        // Either attaches the preview now or defers it to the viewport's ready event.
        _setupPreviewCallbacksWhenViewportReady();

        // Once the preview no longer matches the inputs, the stale fracture models are removed
        // from the viewport; the region box stays.
        Dfnvm.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(DFNVM.IsCachedDFNSetsDirty))
            {
                if (Dfnvm.IsCachedDFNSetsDirty)
                {
                    _rockMassView.Viewport?.ClearPreviewModels();
                }
            }
        };

        // Clears any dirty flag raised by the setup calls above, so a dialog that was just opened
        // does not count as needing regeneration.
        Dfnvm.IsCachedDFNSetsDirty = false;

        _refreshWholeDfnPreviewAverageP32Display();

        // Closing is the only place the viewport hooks are removed.
        Closing += (o, e) =>
        {
            _dismantlePreviewCallbacks();
        };
    }

    /// <summary>Clones the template and builds wizard VMs from it.</summary>
    private DFNVM _createDfnVmFromTemplate(DipsAPI.DipsModel.DFNRealizationTemplate dfn)
    {
        var dfnVm = new DFNVM(_project, this, _myUndoRedo);
        // The wizard works on a deep clone, so edits and cancel leave the caller's template
        // untouched; the clone also becomes CachedDfn, so the existing realization is shown as the
        // preview.
        var cloned = DFNRealizationTemplateOps.DeepCloneFull(dfn);
        dfnVm.CachedDfn = cloned;
        dfnVm.NameInternal = cloned.Name ?? "";
        dfnVm.UpdateRegionBoxByAABB(cloned.Region);
        dfnVm.SeedInternal = cloned.Seed;

        foreach (var dfnSetTemplate in cloned.Sets)
        {
            var dfnSetVm = dfnVm.CreateDefaultDFNSetVM();
            // Each set starts from defaults and is then overwritten from its template, so the
            // order of DFNSetVMs follows the order of cloned.Sets.
            dfnSetVm.CopyFromTemplate(cloned.Region, dfnSetTemplate);

            dfnVm.DFNSetVMs.Add(dfnSetVm);
        }

        return dfnVm;
    }

    /// <summary>
    /// Raised by DFNVM when the region changes: moves the preview box and marks the realization
    /// stale, which through the constructor's dirty handler clears the fracture models.
    /// </summary>
    private void _onRegionChanged(DFNVM dfnSets, AABB aabb)
    {
        _previewBox!.AABB = aabb;
        dfnSets.IsCachedDFNSetsDirty = true;
        _rockMassView.Viewport!.Invalidate();
    }

    /// <summary>
    /// Redraws the preview from scratch: one model per cached set, in that set's colour.
    /// </summary>
    private void _onCachedDFNModelsChanged(DFNVM dfnSets)
    {
        _rockMassView.Viewport!.ClearPreviewModels();
        foreach (var set in dfnSets.CachedDfn!.Sets)
        {
            _rockMassView.Viewport.AddPreviewModel(set.Gen_Model, set.Color);
        }
    }

    /// <summary>
    /// When the viewport already exists the callbacks are attached immediately; otherwise a handler
    /// that removes itself waits for the first ViewportReady.
    /// </summary>
    private void _setupPreviewCallbacksWhenViewportReady()
    {
        if (_rockMassView.Viewport != null)
        {
            _setupPreviewCallbacks();
            return;
        }

        // The handler unsubscribes and clears the field before setting up, so a second ready event
        // cannot add a second box.
        _viewportReadyHandler = _ =>
        {
            _rockMassView.ViewportReady -= _viewportReadyHandler!;
            _viewportReadyHandler = null;
            _setupPreviewCallbacks();
        };
        _rockMassView.ViewportReady += _viewportReadyHandler;
    }

    /// <summary>
    /// Creates the region box from the current region data and subscribes to region and model
    /// changes; the final call draws whatever is already cached.
    /// </summary>
    private void _setupPreviewCallbacks()
    {
        _previewBox = new PreviewBox();
        _previewBox.AABB = Dfnvm.CreateAABBFromRegionData();
        _rockMassView.Viewport!.AddPreviewBox(_previewBox);
        _rockMassView.Viewport.Invalidate();

        Dfnvm.RegionChanged += _onRegionChanged;
        Dfnvm.CachedDFNModelsChanged += _onCachedDFNModelsChanged;
        _onCachedDFNModelsChanged(Dfnvm);

        _previewCallbacksSetup = true;
    }

    /// <summary>
    /// Safe to call whether or not the viewport became ready: it removes a pending ready handler,
    /// and tears down the box and models only if _setupPreviewCallbacks ran.
    /// </summary>
    private void _dismantlePreviewCallbacks()
    {
        if (_viewportReadyHandler != null)
        {
            _rockMassView.ViewportReady -= _viewportReadyHandler;
            _viewportReadyHandler = null;
        }

        if (!_previewCallbacksSetup)
            return;

        Dfnvm.RegionChanged -= _onRegionChanged;
        _rockMassView.Viewport!.RemovePreviewBox(_previewBox!);
        _rockMassView.Viewport.ClearPreviewModels();
    }

    /// <summary>
    /// Realizes the template inside a progress window and reports whether realization ran to
    /// completion; the template's generated fields are filled in place by the realization.
    /// </summary>
    public static bool RunRealizeWithProgress(
        DFNRealizationTemplate template,
        string windowTitle,
        string progressStatusPrefix)
    {
        DfnRealizationBuildingHandle? buildHandle = null;

        // Steps the build handle until it finishes, checking for cancellation before each step and
        // reporting progress at most about every 100 ms so the UI is not flooded.
        void _step(DfnRealizationBuildingHandle handle, IBackgroundWorker? bw)
        {
            var sw = Stopwatch.StartNew();
            while (!handle.Finished)
            {
                // Leaving here leaves the handle unfinished, which makes the method return false.
                if (bw?.CancellationPending == true)
                    return;

                handle.Step();
                if (bw != null && sw.ElapsedMilliseconds >= 100)
                {
                    sw.Restart();
                    // GetProgress is scaled to percent and clamped to 0–100; for example 0.456
                    // becomes 45 after truncation.
                    int pct = (int)Math.Max(0, Math.Min(100, handle.GetProgress() * 100));
                    bw.ReportProgress(pct, $"{progressStatusPrefix}... {pct}%");
                }
            }

            bw?.ReportProgress(100, $"{progressStatusPrefix}... 100%");
        }

        // Realize is called inside the long action, so building and stepping both happen under the
        // progress window.
        var windowHandler = new ProgressWindowHandler(LORRAVIAProgressWindow.create_new);
        windowHandler.SetupLongAction(windowTitle);
        windowHandler.DoLongAction((sender, args) =>
        {
            var bw = sender as IBackgroundWorker;
            buildHandle = DFNRealizationTemplateOps.Realize(template);
            _step(buildHandle, bw);
        }, null);

        // buildHandle is read after DoLongAction returns; it is null if Realize was never reached
        // and unfinished after a cancellation, and both cases give false.
        return buildHandle is { Finished: true };
    }
    
    /// <summary>
    /// Builds a template from the current view models, realizes it, and on success replaces the
    /// cache and copies results back; on cancellation nothing changes and the dirty flag stays as
    /// it was.
    /// </summary>
    private void RunDfn()
    {
        var dfnTemplate = _createDFNSetRealizationTemplateFromVM(Dfnvm);
        if (!RunRealizeWithProgress(dfnTemplate, "Generating DFN preview...", "Generating DFN preview"))
            return;

        // The realized template becomes the new cache, and the event redraws the viewport models.
        Dfnvm.CachedDfn = dfnTemplate;
        Dfnvm.CachedDFNModelsChanged?.Invoke(Dfnvm);

        // Index i pairs template sets with DFNSetVMs; this holds because
        // _createDFNSetRealizationTemplateFromVM builds the sets in DFNSetVMs order.
        for (int i = 0; i < dfnTemplate.Sets.Count; i++)
        {
            var template = dfnTemplate.Sets[i];
            var setVm = Dfnvm.DFNSetVMs[i];
            // Realized P32 is the total generated area divided by the region volume; for example
            // 50 area units in a volume of 1000 give 0.05.
            setVm.P32RealizationReached = template.BaecherOptions.FractureIntensity.Gen_TotalFractureArea / dfnTemplate.Region.Volume();
            setVm.PreviewFractureCount = template.BaecherOptions.FractureIntensity.Gen_RealizedFractureCount;

            var scanlineVms = setVm.ScanlineVMsWithIntervals;
            // Boreholes were built from ScanlineVMsWithIntervals in order, so index j addresses
            // the matching scanline view model and u the matching interval.
            for (int j = 0; j < template.BaecherOptions.DataSource.Boreholes.Count; j++)
            {
                var generatedScanline = template.BaecherOptions.DataSource.Boreholes[j];
                var scanlineVm = scanlineVms[j];

                for (int u = 0; u < generatedScanline.Intervals.Count; u++)
                {
                    var generatedInterval = generatedScanline.Intervals[u];
                    // Realized P10 is intersections per unit of interval length; for example 6
                    // intersections between depths 3 and 5 give 3. Abs keeps the length positive
                    // when the depths are reversed.
                    scanlineVm.Intervals[u].RealizedP10Value =
                        generatedInterval.Gen_RealizationIntersectionCount /
                        Math.Abs(generatedInterval.DepthEnd - generatedInterval.DepthStart);
                }
            }
        }

        // Clearing the flag marks the preview current; the whole-DFN totals and the zero-P10
        // warning are then recomputed from the new numbers.
        Dfnvm.IsCachedDFNSetsDirty = false;
        OnPropertyChanged(nameof(WholeDfnPreviewTotalP30));
        _refreshWholeDfnPreviewAverageP32Display();
        _updateP10AverageStopSimulatedZeroWarning();
    }

    /// <summary>
    /// Rebuilds the combo whenever sets are added or removed, so it always lists every set plus the
    /// whole-DFN entry.
    /// </summary>
    private void _wirePreviewResultsSetCombo()
    {
        _rebuildPreviewResultsSetComboItems();
        Dfnvm.DFNSetVMs.CollectionChanged += _onDfnSetsCollectionChangedForPreviewCombo;
    }

    /// <summary>
    /// Restores the previous selection when it still exists. Otherwise it falls back to the
    /// whole-DFN entry if that was selected, and then to the first set; with no sets left, the
    /// selection is not reassigned.
    /// </summary>
    private void _onDfnSetsCollectionChangedForPreviewCombo(object? sender, NotifyCollectionChangedEventArgs e)
    {
        var previous = PreviewResultsSelectedComboItem;
        _rebuildPreviewResultsSetComboItems();
        if (previous is DFNSetVm dfnSet && Dfnvm.DFNSetVMs.Contains(dfnSet))
        {
            PreviewResultsSelectedComboItem = dfnSet;
            return;
        }

        if (previous == WholeDfnPreviewComboItem.Instance)
        {
            PreviewResultsSelectedComboItem = WholeDfnPreviewComboItem.Instance;
            return;
        }

        if (Dfnvm.DFNSetVMs.Count > 0)
            PreviewResultsSelectedComboItem = Dfnvm.DFNSetVMs[0];
    }

    /// <summary>
    /// Rebuilds in the order sets first, whole-DFN entry last, which is the order the set combo
    /// relies on.
    /// </summary>
    private void _rebuildPreviewResultsSetComboItems()
    {
        PreviewResultsSetComboItems.Clear();
        foreach (var set in Dfnvm.DFNSetVMs)
        {
            PreviewResultsSetComboItems.Add(set);
        }

        PreviewResultsSetComboItems.Add(WholeDfnPreviewComboItem.Instance);
    }

    /// <summary>
    /// Returns the bounds of every pole that has a location, padded by one unit on each side. With
    /// no located poles it returns a cube from -10 to 10.
    /// </summary>
    private static AABB GetAABBFromAllProjectPolePlanes(Project project)
    {
        // Starting at the extreme float values means the first located point replaces both
        // corners.
        Vector3 minPoint = new(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxPoint = new(float.MinValue, float.MinValue, float.MinValue);
        var hasLocations = false;

        var polesWithExtraData = DFNTemplateEx.GetPolesFromFilter("", project);

        foreach (var p in polesWithExtraData)
        {
            if (p.Location.TryGetValue(out Vector3D vector3D))
            {
                hasLocations = true;
                var point = new Vector3((float)vector3D.X, (float)vector3D.Y, (float)vector3D.Z);
                minPoint = Vector3.Min(minPoint, point);
                maxPoint = Vector3.Max(maxPoint, point);
            }
        }

        // This fallback gives a new DFN a usable, non-zero region even for projects without
        // located data.
        if (!hasLocations)
        {
            return new AABB(new Vector3(-10, -10, -10), new Vector3(10, 10, 10));
        }

        // Expand when the bounding box is tiny on an axis
        if (maxPoint.X - minPoint.X < 0.001f)
        {
            minPoint.X -= 0.001f;
            maxPoint.X += 0.001f;
        }

        if (maxPoint.Y - minPoint.Y < 0.001f)
        {
            minPoint.Y -= 0.001f;
            maxPoint.Y += 0.001f;
        }

        if (maxPoint.Z - minPoint.Z < 0.001f)
        {
            minPoint.Z -= 0.001f;
            maxPoint.Z += 0.001f;
        }

        // The one-unit padding keeps poles on the bounds strictly inside the region.
        minPoint -= Vector3.One;
        maxPoint += Vector3.One;

        return new AABB(minPoint, maxPoint);
    }
    
    /// <summary>
    /// Returns low or high when the value lies outside them; NaN fails both comparisons and is
    /// returned unchanged.
    /// </summary>
    public static double Clamp(double value, double low, double high)
    {
        if (value < low) return low;
        if (value > high) return high;
        return value;
    }

    public static int Clamp(int value, int low, int high)
    {
        if (value < low) return low;
        if (value > high) return high;
        return value;
    }

    /// <summary>
    /// Converts one set view model into a set realization template. Null inputs fall back to
    /// defaults, and angles and sizes are clamped to valid ranges, so any user entry yields a
    /// template that can be realized. region is needed only to turn the previous P32 back into a
    /// total area.
    /// </summary>
    private DipsAPI.DFNSetRealizationTemplate _createDFNRealizationTemplateFromVM(AABB region, DFNSetVm dfnVM)
    {
        // Angles are clamped rather than wrapped: 400 becomes 360, and -10 becomes 0.
        double ClampAngleDeg(double? fn) => Clamp(fn ?? 0.0, 0.0, 360.0);
        double ClampSizeToRegion(double? id, double maxLen) => Clamp(id ?? 0.0, 0.0, maxLen);

        var realizationTemplate = new DipsAPI.DFNSetRealizationTemplate();

        realizationTemplate.Name = dfnVM.NameInternal;
        realizationTemplate.Color = dfnVM.ColorInternal;

        realizationTemplate.BaecherOptions.DataSource.Method = dfnVM.SelectedDataSourceInternal;

        // A filter index of 0 and any out-of-range index give an empty filter name; only indices 1
        // and up pick a named filter.
        if (dfnVM.SelectedDataSourceFilterIndexInternal > 0 && dfnVM.SelectedDataSourceFilterIndexInternal < Dfnvm.AvailableFractureFilters.Count)
        {
            realizationTemplate.BaecherOptions.DataSource.FilterName = Dfnvm.AvailableFractureFilters[dfnVM.SelectedDataSourceFilterIndexInternal];
        }
        else
        {
            realizationTemplate.BaecherOptions.DataSource.FilterName = "";
        }

        // Unlike the filter, set index 0 already selects the first available set; only
        // out-of-range indices give an empty name.
        if (dfnVM.SelectedDataSourceSetIndexInternal >= 0 && dfnVM.SelectedDataSourceSetIndexInternal < Dfnvm.AvailableFractureSets.Count)
        {
            realizationTemplate.BaecherOptions.DataSource.SetName = Dfnvm.AvailableFractureSets[dfnVM.SelectedDataSourceSetIndexInternal];
        }
        else
        {
            realizationTemplate.BaecherOptions.DataSource.SetName = "";
        }

        // Each scanline with intervals becomes one borehole; this order is what RunDfn uses to map
        // results back.
        foreach (DFNScanlineVM scanline in dfnVM.ScanlineVMsWithIntervals)
        {
            var generatedScanline = new DFNBorehole { Name = scanline.Name };

            // Poles without a distance are dropped, and the rest are sorted by distance so
            // fractures follow the polyline in order.
            var orderedPoleEntries = scanline.Poles
                .Where(p => p.Distance.HasValue)
                .OrderBy(p => p.Distance!.Value)
                .ToList();

            // The polyline and fractures are filled only when at least one pole has a distance;
            // intervals below are copied in either case.
            if (orderedPoleEntries.Count > 0)
            {
                generatedScanline.PolylineStartDepth = scanline.DepthExtentStart;
                generatedScanline.Polyline = DFNTemplateEx.GetPolylineSectionForInterval(
                    _project,
                    scanline.Name,
                    scanline.DepthExtentStart,
                    scanline.DepthExtentEnd);

                foreach (var pole in orderedPoleEntries)
                {
                    DipDipDirection dipDipDir = ((Planar)pole).GetDipDipDirectionBearing();
                    generatedScanline.Fractures.Add(new DipsAPI.DipsModel.DFNFracture
                    {
                        DistanceAlongPolyline = pole.Distance!.Value,
                        DipDegrees = dipDipDir.Dip * 57.29577951308232,
                        DipDirectionDegrees = dipDipDir.DipDirection * 57.29577951308232
                    });
                }
            }

            // Intervals are copied in view-model order, so RunDfn can write RealizedP10Value back
            // by index.
            foreach (var intervalVM in scanline.Intervals)
            {
                var generatedInterval = new DipsAPI.DFNBoreholeInterval();
                generatedInterval.DepthStart = intervalVM.DepthStartInternal;
                generatedInterval.DepthEnd = intervalVM.DepthEndInternal;

                generatedScanline.Intervals.Add(generatedInterval);
            }

            realizationTemplate.BaecherOptions.DataSource.Boreholes.Add(generatedScanline);
        }

        // Intensity
        var selectedIntensityMeasureIndex = dfnVM.SelectedIntensityMeasureIndexInternal;
        // Intensity measure index 0 means P10, and 1 or any other value means P32.
        switch (selectedIntensityMeasureIndex)
        {
            case 0:
                realizationTemplate.BaecherOptions.FractureIntensity.IntensityMeasure = IntensityMeasure.P10;
                // Stop-condition indices 0, 1 and 2 map to First, Average and All; any other index
                // leaves StopMode at whatever the new template holds.
                switch (dfnVM.SelectedStopConditionIndexInternal)
                {
                    case 0:
                        realizationTemplate.BaecherOptions.FractureIntensity.StopMode = StopMode.First;
                        break;
                    case 1:
                        realizationTemplate.BaecherOptions.FractureIntensity.StopMode = StopMode.Average;
                        break;
                    case 2:
                        realizationTemplate.BaecherOptions.FractureIntensity.StopMode = StopMode.All;
                        break;
                }

                break;
            case 1:
            default:
                realizationTemplate.BaecherOptions.FractureIntensity.IntensityMeasure = IntensityMeasure.P32;
                // A null target becomes 0.
                realizationTemplate.BaecherOptions.FractureIntensity.P32Target = dfnVM.P32UserTargetVM.Meters ?? 0.0;
                break;
        }

        // The previous preview's count and area are written back into the generated fields; area
        // is P32 times volume, the inverse of RunDfn, so 0.05 in a volume of 1000 gives 50.
        realizationTemplate.BaecherOptions.FractureIntensity.Gen_RealizedFractureCount = dfnVM.PreviewFractureCount;
        realizationTemplate.BaecherOptions.FractureIntensity.Gen_TotalFractureArea = dfnVM.P32RealizationReached * region.Volume();

        // These placement options are fixed for every set; the wizard offers no choice for them.
        realizationTemplate.BaecherOptions.GeneratedLocationsRepresent = GeneratedLocationsRepresent.Centers;
        realizationTemplate.BaecherOptions.LocationGenerationModel = LocationGenerationModel.Uniform;
        realizationTemplate.BaecherOptions.NearBorderStrategy = NearBorderStrategy.ClipOutside;

        // Upper bound for the size mean, minimum and maximum below.
        var maxFractureSizeForRegion = dfnVM.GetMaxFractureSizeForRegion();

        // Orientation
        var orientationDistribution = (OrientationDistribution)dfnVM.SelectedOrientationDistributionIndexInternal;
        // The combo index is cast straight to the enum, so combo order must match enum order; the
        // same holds for size, elongation and rotation distributions.
        realizationTemplate.BaecherOptions.Orientation.Distribution = orientationDistribution;
        // Noise and K1 are floored at 0; dip is limited to 0–90 and dip direction to 0–360.
        realizationTemplate.BaecherOptions.Orientation.Noise = Math.Max(0, dfnVM.OrientationNoiseInternal ?? 0.0);
        realizationTemplate.BaecherOptions.Orientation.DipDeg = Clamp(dfnVM.OrientationDipInternal ?? 0.0, 0.0, 90.0);
        realizationTemplate.BaecherOptions.Orientation.DirectionDeg = ClampAngleDeg(dfnVM.OrientationDipDirectionInternal);
        // Below, a null side count defaults to 4 and is clamped to 3–16, so 20 becomes 16.
        realizationTemplate.BaecherOptions.Orientation.K1 = Math.Max(0, dfnVM.OrientationKInternal ?? 0.0);

        // Shape
        realizationTemplate.BaecherOptions.Shape.Sides = Clamp(
            dfnVM.ShapeNumberOfSidesInternal ?? 4,
            3,
            16);

        // Fracture size
        var sizeDistribution = (SizeDistribution)dfnVM.SelectedSizeDistributionIndexInternal;
        realizationTemplate.BaecherOptions.Size.Distribution = sizeDistribution;
        // The standard deviation is written as zero for the Triangular and Exponential
        // distributions, which do not use it; the others copy it.
        realizationTemplate.BaecherOptions.Size.StandardDeviation = sizeDistribution == SizeDistribution.Triangular || sizeDistribution == SizeDistribution.Exponential ? 0 : dfnVM.SizeStandardDeviation.Meters ?? 0;

        // The mean is clamped to [0, maximum size for the region] before the bounds are derived
        // from it.
        var clampedSizeMean = ClampSizeToRegion(dfnVM.SizeMean.Meters, maxFractureSizeForRegion);
        realizationTemplate.BaecherOptions.Size.Mean = clampedSizeMean;

        // A constant distribution uses the mean for both bounds and ignores the entered minimum
        // and maximum.
        if (sizeDistribution == SizeDistribution.Constant)
        {
            realizationTemplate.BaecherOptions.Size.Minimum = clampedSizeMean;
            realizationTemplate.BaecherOptions.Size.Maximum = clampedSizeMean;
        }
        else
        {
            // Entered minimum and maximum are offsets from the mean, not absolute sizes: a mean of
            // 2 with offsets 0.5 and 20 in a region limited to 10 gives a minimum of 1.5 and a
            // maximum of 10.
            var relativeSizeMinimum = dfnVM.SizeMinimum.Meters ?? 0;
            var relativeSizeMaximum = dfnVM.SizeMaximum.Meters ?? 0;
            realizationTemplate.BaecherOptions.Size.Minimum = ClampSizeToRegion(clampedSizeMean - relativeSizeMinimum, maxFractureSizeForRegion);
            realizationTemplate.BaecherOptions.Size.Maximum = ClampSizeToRegion(clampedSizeMean + relativeSizeMaximum, maxFractureSizeForRegion);
        }

        // Fracture elongation
        realizationTemplate.BaecherOptions.Shape.Elongation.Distribution = (ShapeDistribution) dfnVM.SelectedElongationDistributionIndexInternal;
        // Elongation follows the same offset rule as size, but none of its values are clamped.
        var shapeElongationIndex = dfnVM.SelectedElongationDistributionIndexInternal;
        var shapeElongationMean = dfnVM.ElongationMeanInternal ?? 0.0;
        realizationTemplate.BaecherOptions.Shape.Elongation.Mean = shapeElongationMean;

        // Distribution index 0 fixes both bounds at the mean.
        if (shapeElongationIndex == 0)
        {
            realizationTemplate.BaecherOptions.Shape.Elongation.Minimum = shapeElongationMean;
            realizationTemplate.BaecherOptions.Shape.Elongation.Maximum = shapeElongationMean;
        }
        else
        {
            var relativeShapeElongationMinimum = dfnVM.ElongationMinimumInternal ?? 0.0;
            var relativeShapeElongationMaximum = dfnVM.ElongationMaximumInternal ?? 0.0;
            realizationTemplate.BaecherOptions.Shape.Elongation.Minimum = shapeElongationMean - relativeShapeElongationMinimum;
            realizationTemplate.BaecherOptions.Shape.Elongation.Maximum = shapeElongationMean + relativeShapeElongationMaximum;
        }

        // The elongation angle is clamped to 0–360 like the other angles.
        realizationTemplate.BaecherOptions.Shape.Elongation.AngleDeg = ClampAngleDeg(dfnVM.ElongationAngleInternal);


        // Fracture rotation
        realizationTemplate.BaecherOptions.Shape.Rotation.Distribution = (ShapeDistribution) dfnVM.SelectedRotationDistributionIndexInternal;
        var shapeRotationIndex = dfnVM.SelectedRotationDistributionIndexInternal;
        var shapeRotationMean = dfnVM.RotationMeanInternal ?? 0.0;
        // The mean is clamped here, but the offset bounds below start from the unclamped mean.
        realizationTemplate.BaecherOptions.Shape.Rotation.MeanDeg = ClampAngleDeg(dfnVM.RotationMeanInternal);

        // Index 0 pins both bounds to the clamped mean.
        if (shapeRotationIndex == 0)
        {
            var d = ClampAngleDeg(dfnVM.RotationMeanInternal);
            realizationTemplate.BaecherOptions.Shape.Rotation.MinimumDeg = d;
            realizationTemplate.BaecherOptions.Shape.Rotation.MaximumDeg = d;
        }
        else
        {
            // Bounds are clamped, not wrapped: a mean of 350 with a maximum offset of 20 gives
            // 360, not 10.
            var relativeShapeRotationMinimum = dfnVM.RotationMinimumInternal ?? 0.0;
            var relativeShapeRotationMaximum = dfnVM.RotationMaximumInternal ?? 0.0;
            realizationTemplate.BaecherOptions.Shape.Rotation.MinimumDeg = ClampAngleDeg(shapeRotationMean - relativeShapeRotationMinimum);
            realizationTemplate.BaecherOptions.Shape.Rotation.MaximumDeg = ClampAngleDeg(shapeRotationMean + relativeShapeRotationMaximum);
        }

        return realizationTemplate;
    }

    /// <summary>
    /// Builds the whole DFN template: name, region, seed and one set template for each set view
    /// model, in DFNSetVMs order. The region is computed once and shared by every set.
    /// </summary>
    private DipsAPI.DipsModel.DFNRealizationTemplate _createDFNSetRealizationTemplateFromVM(DFNVM dfnvm)
    {
        var dfnRealizationTemplate = new DipsAPI.DipsModel.DFNRealizationTemplate();
        dfnRealizationTemplate.Name = dfnvm.NameInternal;
        dfnRealizationTemplate.Region = dfnvm.CreateAABBFromRegionData();
        dfnRealizationTemplate.Seed = dfnvm.SeedInternal;

        foreach (var dfnVM in dfnvm.DFNSetVMs)
        {
            var dfnSetRealizationTemplate = _createDFNRealizationTemplateFromVM(dfnRealizationTemplate.Region, dfnVM);
            dfnRealizationTemplate.Sets.Add(dfnSetRealizationTemplate);
        }

        return dfnRealizationTemplate;
    }

    public RelayCommand WizardGoBackCommand { get; }
    public RelayCommand WizardGoNextCommand { get; }

    /// <summary>
    /// Steps back one phase through CurrentWizardPhase, so the move is undoable; nothing happens on
    /// the first phase.
    /// </summary>
    private void WizardGoBack()
    {
        var idx = WizardPhaseIndex;
        if (idx <= 0) return;
        var prevIdx = idx - 1;
        CurrentWizardPhase = WizardPhases[prevIdx];
    }
    
    /// <summary>
    /// Joins set names into one sentence, using "(unnamed)" for blank names: one name gives "A is
    /// not configured.", two give "A and B are not configured.", three give "A, B, and C are not
    /// configured."
    /// </summary>
    private static string _formatIncompleteDfnSetsMessage(IReadOnlyList<DFNSetVm> sets)
    {
        var names = sets.Select(s =>
        {
            var t = s.NameInternal?.Trim();
            return string.IsNullOrEmpty(t) ? "(unnamed)" : t;
        }).ToArray();
        // The default branch assumes at least three names; callers pass a list only when it is
        // non-empty.
        string setsList = names.Length switch
        {
            1 => names[0] + " is not configured.",
            2 => names[0] + " and " + names[1] + " are not configured.",
            _ => string.Join(", ", names.Take(names.Length - 1)) + ", and " + names[^1] + " are not configured."
        };
        return setsList;
    }

    /// <summary>
    /// Each phase gets its own check before the move; a failed check shows an error and stays on
    /// the phase. From the last phase the dialog completes through OkayAction.
    /// </summary>
    private void WizardGoNext()
    {
        var idx = WizardPhaseIndex;
        if (idx == 0)
        {
            var aabb = Dfnvm.CreateAABBFromRegionData();
            // A region with a volume of about zero counts as undefined; 1e-15 allows for rounding
            // error.
            if (aabb.Volume() <= 1e-15)
            {
                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowErrorMessageBox(
                    "Error",
                    $"Region of interest must be defined.");
                return;
            }
        }

        // The data source completion is refreshed first because the intensity check can depend on
        // it.
        if (idx == 1)
        {
            var incomplete = new List<DFNSetVm>();
            foreach (var set in Dfnvm.DFNSetVMs)
            {
                set.UpdateDataSourceSectionIsComplete();
                if (!set.IsIntensitySectionComplete())
                    incomplete.Add(set);
            }

            // Every set, not just the incomplete ones, is switched to showing its intensity
            // errors, and its progress glyphs are refreshed.
            if (incomplete.Count > 0)
            {
                foreach (var set in Dfnvm.DFNSetVMs)
                {
                    set.ShowIntensitySectionError = true;
                    set.NotifyProgressGlyphsForShowError();
                }

                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowErrorMessageBox("Error",
                    "Some sets are not configured.\n\n" + _formatIncompleteDfnSetsMessage(incomplete));
                return;
            }
        }

        // The geometry check refreshes both the data source and the geometry completion before
        // testing each set.
        if (idx == 2)
        {
            var incomplete = new List<DFNSetVm>();
            foreach (var set in Dfnvm.DFNSetVMs)
            {
                set.UpdateDataSourceSectionIsComplete();
                set.UpdateGeometrySectionComplete();
                if (!set.IsGeometrySectionComplete())
                    incomplete.Add(set);
            }

            if (incomplete.Count > 0)
            {
                foreach (var set in Dfnvm.DFNSetVMs)
                {
                    set.ShowGeometrySectionError = true;
                    set.NotifyProgressGlyphsForShowError();
                }

                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowErrorMessageBox("Error",
                    "Some sets are not configured.\n\n" + _formatIncompleteDfnSetsMessage(incomplete));
                return;
            }
        }

        // On the Validation phase (index 3) Next acts as OK.
        if (idx >= WizardPhases.Count - 1)
        {
            OkayAction();
            return;
        }

        // Entering Validation selects the currently edited set in the results combo, so the
        // results open on that set.
        var nextIdx = idx + 1;
        if (nextIdx == 3)
            PreviewResultsSelectedComboItem = Dfnvm.SelectedDfnSetVmInternal;
        CurrentWizardPhase = WizardPhases[nextIdx];
    }

    /// <summary>
    /// Re-publishes every value that depends on WizardPhaseIndex and resizes the dialog for the
    /// phase: Setup is 570×362, Intensity and Geometry are 760×600, and Validation is 570×620.
    /// </summary>
    private void _refreshWizardChrome()
    {
        OnPropertyChanged(nameof(WizardPhaseIndex));
        OnPropertyChanged(nameof(NextWizardStepButtonText));
        OnPropertyChanged(nameof(IsBackButtonVisible));
        
        switch (WizardPhaseIndex)
        {
            case 0:
                DialogWidth = 570;
                DialogHeight = 362d;
                break;

            case 1:
            case 2:
                DialogWidth = 760;
                DialogHeight = 600d;
                break;

            case 3:
                DialogWidth = 570;
                DialogHeight = 620;
                break;
            
            default: DialogWidth = 400; DialogHeight = 650d; break;
        }

        WizardGoBackCommand?.NotifyCanExecuteChanged();
    }

    public RelayCommand OpenP32EstimateDialogCommand { get; }

    /// <summary>
    /// Replaces the selected set's scanlines with copies of the dialog's scanlines as one undoable
    /// command; both directions refresh the interval UI and completion and mark the preview stale.
    /// </summary>
    private void _updateScanlineAndP32Estimate(IList<DFNScanlineVM> scanlines)
    {
        // The snapshot holds the current scanline objects, so undo puts back the same instances.
        var previousScanlines = Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.ToList();
        // Copies are made with the shared undo manager, so later edits to the dialog's objects do
        // not reach the stored history.
        var newScanlines = scanlines.Select(sl => sl.Copy(_myUndoRedo)).ToList();

        _myUndoRedo.Command("Replace scanlines with intervals",
            do_: () =>
            {
                Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.Clear();
                Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.AddRange(newScanlines);
                Dfnvm.SelectedDfnSetVmInternal.UpdateScanlineUIWithIntervals();
                Dfnvm.SelectedDfnSetVmInternal.UpdateDataSourceSectionIsComplete();
                Dfnvm.IsCachedDFNSetsDirty = true;
            },
            undo: () =>
            {
                Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.Clear();
                Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.AddRange(previousScanlines);
                Dfnvm.SelectedDfnSetVmInternal.UpdateScanlineUIWithIntervals();
                Dfnvm.SelectedDfnSetVmInternal.UpdateDataSourceSectionIsComplete();
                Dfnvm.IsCachedDFNSetsDirty = true;
            }
        );
    }

    /// <summary>
    /// Undoable action wrapping a pair of delegates; Do and Undo always report success, and each
    /// instance gets a fresh ID.
    /// </summary>
    internal class MyAction : IUndoableAction
    {
        public MyAction(string name, Action do_, Action undo)
        {
            Name = name;
            _do = do_;
            _undo = undo;

            ID = Guid.NewGuid();
            Log = "";
        }

        public string Name { get; }
        public Guid ID { get; }
        public string Log { get; }

        private readonly Action _do;
        private readonly Action _undo;

        public bool Do()
        {
            _do.Invoke();
            return true;
        }

        public bool Undo()
        {
            _undo.Invoke();
            return true;
        }
    }

    /// <summary>
    /// Adds grouping on top of IUndoRedoManager: outside a group, commands go straight to the
    /// manager; inside one, they run at once and are collected, then recorded as a single action by
    /// EndGroup.
    /// </summary>
    public class MyUndoRedoManager(IUndoRedoManager undoRedoManager)
    {
        private class Group(string name)
        {
            public readonly string Name = name;
            public readonly List<MyAction> Actions = new();
        }

        /// <summary>
        /// Open groups, innermost on top; nesting is allowed.
        /// </summary>
        private readonly Stack<Group> _groupStack = new();
        private readonly IUndoRedoManager _undoRedoManager = undoRedoManager;

        public void Command(string command, Action do_, Action undo)
        {
            var myAction = new MyAction(command, do_, undo);

            // With no open group the action is handed to DoAction.
            if (_groupStack.Count == 0)
            {
                _undoRedoManager.DoAction(myAction);
                return;
            }

            // Inside a group the action runs immediately, because EndGroup records the group
            // without running it again.
            myAction.Do();
            _groupStack.Peek().Actions.Add(myAction);
        }

        public void BeginGroup(string name)
        {
            Group myGroup = new(name);
            _groupStack.Push(myGroup);
        }

        /// <summary>
        /// Must be paired with BeginGroup; with no open group, Stack.Pop throws
        /// InvalidOperationException.
        /// </summary>
        public void EndGroup()
        {
            Group currentGroup = _groupStack.Pop();
            var actions = currentGroup.Actions;

            // A group that recorded nothing is dropped, so no empty undo step appears.
            if (actions.Count == 0) return;

            // Redo replays the collected actions in recorded order; undo reverses them from last
            // to first, so later actions are undone before the ones they depend on.
            var meGroupAction = new MyAction(currentGroup.Name,
                do_: () =>
                {
                    for (int i = 0; i < actions.Count; i++) { actions[i].Do(); }
                },
                undo: () => 
                {
                    for (int i = actions.Count; i > 0; i--) { actions[i - 1].Undo(); }
                });

            // A nested group becomes a single entry of its parent group.
            if (_groupStack.Count > 0)
            {
                _groupStack.Peek().Actions.Add(meGroupAction);
                return;
            }

            // The outermost group has already run, so it is registered through AddUndoableAction
            // instead of DoAction.
            _undoRedoManager.AddUndoableAction(meGroupAction);
        }
    }
    
    public RelayCommand OpenDefineP10IntervalsDialogCommand { get; }
    
    /// <summary>
    /// Opens the P10 interval dialog for the selected set after checking its traverses, and applies
    /// the dialog's scanlines only if the user confirmed.
    /// </summary>
    private void OpenDefineP10IntervalsDialog()
    {
        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        
        // Ensure that the current set's scanline VMs match the current data source
        Dfnvm.SelectedDfnSetVmInternal.RefreshScanlinesFromCurrentDataSource();

        // The same list goes to the check and to the dialog, so both see the refreshed scanlines.
        var poleScanlines = Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.ToList();
        if (!TryValidateTraverseDataForIntervalsDialog(
                dialogLauncher,
                _project,
                poleScanlines,
                DFNBaecherWizardDefineIntervalsMode.P10,
                out var validationWarnings))
        {
            return;
        }

        var dialogVM = new DFNBaecherWizardDefineIntervalsVM(
            DFNBaecherWizardDefineIntervalsMode.P10,
            _project,
            poleScanlines,
            validationWarnings.Count > 0 ? validationWarnings : null);

        // Cleared before the dialog opens so that the flag afterwards reflects only this session.
        Dfnvm.SelectedDfnSetVmInternal.IntervalsUpdated = false;
        dialogLauncher.ShowDialog(dialogVM);

        // On cancel the set is left unchanged.
        if (dialogVM.DialogResult)
        {
            _updateScanlineAndP32Estimate(dialogVM.Scanlines);
        }
    }
    
    /// <summary>
    /// Like OpenDefineP10IntervalsDialog, but in P32 mode; when the dialog also returns an
    /// estimate, it becomes the set's P32 target along with hint texts.
    /// </summary>
    private void OpenP32EstimateDialog()
    {
        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        
        // Ensure that the current set's scanline VMs match the current data source
        Dfnvm.SelectedDfnSetVmInternal.RefreshScanlinesFromCurrentDataSource();

        var poleScanlines = Dfnvm.SelectedDfnSetVmInternal.ScanlineVMs.ToList();
        if (!TryValidateTraverseDataForIntervalsDialog(
                dialogLauncher,
                _project,
                poleScanlines,
                DFNBaecherWizardDefineIntervalsMode.P32,
                out var validationWarnings))
        {
            return;
        }

        var dialogVM = new DFNBaecherWizardDefineIntervalsVM(
            DFNBaecherWizardDefineIntervalsMode.P32,
            _project,
            poleScanlines,
            validationWarnings.Count > 0 ? validationWarnings : null);

        Dfnvm.SelectedDfnSetVmInternal.IntervalsUpdated = false;
        dialogLauncher.ShowDialog(dialogVM);

        if (dialogVM.DialogResult)
        {
            _updateScanlineAndP32Estimate(dialogVM.Scanlines);

            // Without an estimate only the scanlines change, and the current P32 target and hints
            // stay as they are.
            if (dialogVM.EstimatedP32Internal.HasValue)
            {
                Dfnvm.SelectedDfnSetVmInternal.P32UserTargetVM.Meters = dialogVM.EstimatedP32Internal;

                var hintText = dialogVM.GetHintText();

                // An empty hint means the value was entered by the user: the define section shows
                // nothing and the preview section shows "User-defined".
                if (hintText != "")
                {
                    Dfnvm.SelectedDfnSetVmInternal.P32HintTextInDefineSection = $"Estimated by: " + hintText;
                    Dfnvm.SelectedDfnSetVmInternal.P32HintTextInPreviewSection = hintText;
                }
                else
                {
                    Dfnvm.SelectedDfnSetVmInternal.P32HintTextInDefineSection = "";
                    Dfnvm.SelectedDfnSetVmInternal.P32HintTextInPreviewSection = "User-defined";
                }
            }
        }
    }

    /// <summary>
    /// The five traverse types that allow intervals: linear scanlines, and linear or curved
    /// boreholes from oriented core or televiewer.
    /// </summary>
    private static bool IsDfnSupportedTraverseType(eOrientationDataType t) =>
        t == eOrientationDataType.LinearScanline
        || t == eOrientationDataType.LinearBoreholeOrientedCore
        || t == eOrientationDataType.LinearBoreholeTeleviewer
        || t == eOrientationDataType.CurvedBoreholeOrientedCore
        || t == eOrientationDataType.CurvedBoreholeTeleviewer;

    /// <summary>
    /// Finds the first orientation data set whose name matches exactly (ordinal, case-sensitive);
    /// returns false when none matches.
    /// </summary>
    private static bool TryGetTraverseOrientationType(Project project, string traverseName, out eOrientationDataType type)
    {
        type = default;
        foreach (var itemTracker in project.entityManager.OrientationDataSets.GetAllTrackedStates)
        {
            if (!string.Equals(itemTracker.Value.Name, traverseName, StringComparison.Ordinal))
                continue;
            type = itemTracker.Value.OrientationDataType;
            return true;
        }

        return false;
    }

    /// <summary>Whether the traverse exists and has an orientation data type supported for defining intervals.</summary>
    private static bool IsDfnSupportedTraverseForIntervals(Project project, DFNScanlineVM sl)
    {
        return TryGetTraverseOrientationType(project, sl.Name, out var t) && IsDfnSupportedTraverseType(t);
    }

    /// <summary>
    /// Joins names with an Oxford comma: "A", "A and B", "A, B, and C"; an empty list gives an
    /// empty string.
    /// </summary>
    private static string FormatTraverseNamesOxford(IReadOnlyList<string> names)
    {
        if (names.Count == 0) return "";
        if (names.Count == 1) return names[0];
        if (names.Count == 2) return names[0] + " and " + names[1];
        return string.Join(", ", names.Take(names.Count - 1)) + ", and " + names[^1];
    }

    /// <summary>
    /// Builds the warning about excluded traverses, singular or plural, with P32 or P10 wording,
    /// followed by the definition of a valid traverse.
    /// </summary>
    private static string FormatExcludedInvalidTraversesMessage(DFNBaecherWizardDefineIntervalsMode mode, IReadOnlyList<string> invalid)
    {
        const string supportedCausal =
            " Valid traverses are borehole and/or linear scanline traverses with at least two fractures and unique distance values.";

        // A single name goes through the singular branch below, so only multi-name lists use the
        // Oxford join.
        string listedNames = invalid.Count == 1
            ? invalid[0]
            : FormatTraverseNamesOxford(invalid);

        if (invalid.Count == 1)
        {
            var only = invalid[0];
            return mode == DFNBaecherWizardDefineIntervalsMode.P32
                ? $"{only} is not a valid traverse for estimating P32 from traverse data and is not included." + supportedCausal
                : $"{only} is not a valid traverse for defining P10 zones and is not included." + supportedCausal;
        }

        return mode == DFNBaecherWizardDefineIntervalsMode.P32
            ? $"{listedNames} are not valid traverses for estimating P32 from traverse data and are not included." + supportedCausal
            : $"{listedNames} are not valid traverses for defining P10 zones and are not included." + supportedCausal;
    }

    /// <returns><c>false</c> if there is nothing that can be used—the dialog should not open.</returns>
    private static bool TryValidateTraverseDataForIntervalsDialog(
        IDialogLauncher dialogLauncher,
        Project project,
        IReadOnlyList<DFNScanlineVM> scanlines,
        DFNBaecherWizardDefineIntervalsMode mode,
        out IReadOnlyList<string> invalidTraverseNames)
    {
        // Only traverses that have pole/orientation rows matter for mode checks.
        var withPoles = scanlines.Where(s => s.Poles.Count > 0).ToList();

        // Only traverses that have poles count; without any of a supported type, the dialog cannot
        // open.
        var supportedWithPoles = withPoles.Where(sl => IsDfnSupportedTraverseForIntervals(project, sl)).ToList();
        // Nothing usable: warn, return no invalid names, and keep the dialog closed.
        if (supportedWithPoles.Count == 0)
        {
            invalidTraverseNames = Array.Empty<string>();
            string noValidP = mode == DFNBaecherWizardDefineIntervalsMode.P10
                ? "Defining P10 zones requires borehole and/or linear scanline traverse data to be defined in the file."
                : "Estimating P32 from traverse data requires borehole and/or linear scanline traverse data to be defined in the file.";
            dialogLauncher.ShowErrorMessageBox("Warning", noValidP);
            return false;
        }

        // Unknown or unsupported traverse types, and supported ones that cannot be analyzed, are invalid.
        var invalidTraverses = withPoles
            .Where(sl =>
            {
                // Traverses of unknown or unsupported type are invalid, as are supported ones that
                // IsBoreholeInvalidForP10Intervals rejects; that check is used in P32 mode too.
                if (!TryGetTraverseOrientationType(project, sl.Name, out var t))
                    return sl.Poles.Count > 0;
                if (!IsDfnSupportedTraverseType(t))
                    return sl.Poles.Count > 0;
                return DFNBaecherWizardDefineIntervalsVM.IsBoreholeInvalidForP10Intervals(sl);
            })
            .Select(s => s.Name)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // Counts supported traverses with poles that also pass the geometry check.
        int countSupportedValidGeometry = withPoles.Count(sl =>
            IsDfnSupportedTraverseForIntervals(project, sl)
            && !DFNBaecherWizardDefineIntervalsVM.IsBoreholeInvalidForP10Intervals(sl));

        // Supported traverses exist but all fail the geometry check, so the dialog stays closed.
        if (countSupportedValidGeometry == 0)
        {
            invalidTraverseNames = invalidTraverses;
            string allInvalidP = mode == DFNBaecherWizardDefineIntervalsMode.P10
                ? "Defining P10 zones requires valid traverses. Valid traverses are borehole and/or linear scanline traverses with at least two fractures and unique distance values."
                : "Estimating P32 from traverse data requires valid traverses. Valid traverses are borehole and/or linear scanline traverses with at least two fractures and unique distance values.";
            dialogLauncher.ShowErrorMessageBox("Warning", allInvalidP);
            return false;
        }

        // Some traverses are usable: list the excluded ones in a warning and continue; for
        // example, valid A with unknown-type B warns about B and returns true with ["B"].
        if (invalidTraverses.Count > 0)
        {
            dialogLauncher.ShowErrorMessageBox("Warning",
                FormatExcludedInvalidTraversesMessage(mode, invalidTraverses));
        }

        invalidTraverseNames = invalidTraverses;
        return true;
    }

    /// <summary>
    /// Edits the seed in a dialog; on confirm it stores the seed and regenerates the preview, on
    /// cancel it does nothing.
    /// </summary>
    private void OpenEditRandomSeedDialog()
    {
        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        var dialogVM = new EditRandomSeedDialogVM(Dfnvm.SeedInternal);
        dialogLauncher.ShowDialog(dialogVM);

        if (!dialogVM.DialogResult)
        {
            return;
        }

        Dfnvm.SeedInternal = dialogVM.Seed;
        RunDfn();
    }
    
    public RelayCommand UndoCommand { get; }
    public RelayCommand RedoCommand { get; }

    public RelayCommand PreviewCommand { get; }

    public RelayCommand RandomizeSeedCommand { get; }
    
    public RelayCommand ResetRandomSeedCommand { get; }

    public RelayCommand EditSeedCommand { get; }

    public IUndoRedoManager UndoRedoManager { get; }
    /// <summary>
    /// Regenerates first if the preview is stale, so the cached DFN matches the inputs before names
    /// are pushed and the dialog closes.
    /// </summary>
    public override void OkayAction()
    {
        if(Dfnvm.IsCachedDFNSetsDirty)
        {
            RunDfn();
        }

        // Copies the current set and DFN names onto the cached template.
        Dfnvm.PushNamesToCachedDfn();

        base.OkayAction();
    }

    public string LengthUnitSymbol => 
        _project.UnitsVM.LengthUnitDefinition.Unit;

    /// <summary>
    /// Falls back to "m" when the unit has no symbol; for example "ft" gives "ft⁻¹".
    /// </summary>
    public string InverseLengthUnitLabel
    {
        get
        {
            var sym = _project.UnitsVM.LengthUnitDefinition.Unit;
            if (string.IsNullOrEmpty(sym))
                sym = "m";
            return sym + "⁻¹";
        }
    }

    public string WholeDfnP32Label => "P32 (" + InverseLengthUnitLabel + ")";

    #region UndoRedo
    public bool IsModified { get; set; }

    public bool IsNewNoLocation
    {
        get { return false; }
    }
    public Guid CleanActionID { get; set; }
    #endregion UndoRedo

    /// <summary>
    /// One static instance shared by every wizard; RandomizeSeedCommand draws new seeds from it.
    /// </summary>
    private static readonly Random _seedRandom = new Random();
}
