/*
 * Builds the stereonet, rosette and preset commands into a shared lookup, each wrapped in a UI
 * model with labels, tooltip text and an icon name, and keeps the checkable models in step with
 * the active document view through messenger subscriptions. The constructor stores the injected
 * services and tracks the properties-pane selection. When a 2D stereonet view is active at
 * construction time, it also watches that project's 2D template collection. The can-execute
 * predicates further down gate commands on idle state, the selected visibility object, the active
 * view model type, the vector mode and the project's automatic cluster analysis flag. Selection
 * and template events call NotifyCanExecuteChanged so bound controls query those predicates again.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject;

/// <summary>
/// The DIPS application commands.
/// </summary>
public sealed partial class StereonetCommands : CommandList
{
	/// <summary>
	/// Each model is stored in the lookup under nameof of its command, so callers can find a model
	/// by the command's name. Most models also use that same string as their own name. The
	/// checkable and radio models created below are kept in locals because the message handlers
	/// registered at the end of this method change their IsChecked later.
	/// </summary>
	public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
	{
		CommandManager.AddCommandToLookup(nameof(VectorPresetCommand), new UICommandModel(nameof(VectorPresetCommand),
			"Vector Preset", "View vector plot",
			"Setup current view as vector preset to display pole or dip vectors",
			DipsIconLibraryMap.PresetPole.Name, VectorPresetCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(ContourPresetCommand), new UICommandModel(nameof(ContourPresetCommand),
			"Contours Preset", "View contours plot",
			"Setup current view to display vector density contours", DipsIconLibraryMap.PresetContour.Name,
			ContourPresetCommand), lookup);
		CommandManager.AddCommandToLookup(
			nameof(MajorPlanesPresetCommand), new UICommandModel(nameof(MajorPlanesPresetCommand), "Major Planes Preset",
				"View major planes plot",
				"Setup current view to display user planes and mean set planes",
				DipsIconLibraryMap.PresetPlane.Name, MajorPlanesPresetCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(SymbolicPresetCommand), new UICommandModel(nameof(SymbolicPresetCommand),
			"Symbolic Preset", "View symbolic preset",
			"Setup current view to display symbols for pole or dip vectors",
			DipsIconLibraryMap.PresetSymbolic.Name, SymbolicPresetCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(SymbolicOptionsCommand), new UICommandModel(nameof(SymbolicOptionsCommand),
			"Symbolic Options", "Edit symbolic options", "Edit symbolic options", DipsIconLibraryMap.SymbolicOption.Name,
			SymbolicOptionsCommand), lookup);

		// The Load, Save and Manager entries for 2D, 3D and rosette share the same label, tooltip
		// and icon within each group. Only the lookup key and the bound command tell the three
		// view kinds apart.
		CommandManager.AddCommandToLookup(nameof(LoadStereonet2DTemplateCommand),
			new UICommandModel(nameof(LoadStereonet2DTemplateCommand), "Load Preset", "Load Preset",
				"Load user-defined preset to current view", DipsIconLibraryMap.TemplateLoad.Name,
				LoadStereonet2DTemplateCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(LoadStereonet3DTemplateCommand),
			new UICommandModel(nameof(LoadStereonet3DTemplateCommand), "Load Preset", "Load Preset",
				"Load user-defined preset to current view", DipsIconLibraryMap.TemplateLoad.Name,
				LoadStereonet3DTemplateCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(LoadRosetteTemplateCommand),
			new UICommandModel(nameof(LoadRosetteTemplateCommand), "Load Preset", "Load Preset",
				"Load user-defined preset to current view", DipsIconLibraryMap.TemplateLoad.Name,
				LoadRosetteTemplateCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(SaveStereonet2DTemplateCommand),
			new UICommandModel(nameof(SaveStereonet2DTemplateCommand), "Save Current Preset", "Save current preset",
				"Save current settings as a user-defined preset", DipsIconLibraryMap.TemplateSave.Name,
				SaveStereonet2DTemplateCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(SaveStereonet3DTemplateCommand),
			new UICommandModel(nameof(SaveStereonet3DTemplateCommand), "Save Current Preset", "Save current preset",
				"Save current settings as a user-defined preset", DipsIconLibraryMap.TemplateSave.Name,
				SaveStereonet3DTemplateCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(SaveRosetteTemplateCommand),
			new UICommandModel(nameof(SaveRosetteTemplateCommand), "Save Current Preset", "Save current preset",
				"Save current settings as a user-defined preset", DipsIconLibraryMap.TemplateSave.Name,
				SaveRosetteTemplateCommand), lookup);

		CommandManager.AddCommandToLookup(nameof(Stereonet2DTemplateManagerCommand),
			new UICommandModel(nameof(Stereonet2DTemplateManagerCommand), "Preset Template Manager",
				"Manage preset templates", "Manage user-defined preset templates", DipsIconLibraryMap.TemplateManage.Name,
				Stereonet2DTemplateManagerCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(Stereonet3DTemplateManagerCommand),
			new UICommandModel(nameof(Stereonet3DTemplateManagerCommand), "Preset Template Manager",
				"Manage preset templates", "Manage user-defined preset templates", DipsIconLibraryMap.TemplateManage.Name,
				Stereonet3DTemplateManagerCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(RosetteTemplateManagerCommand),
			new UICommandModel(nameof(RosetteTemplateManagerCommand), "Preset Template Manager",
				"Manage preset templates", "Manage user-defined preset templates", DipsIconLibraryMap.TemplateManage.Name,
				RosetteTemplateManagerCommand), lookup);

		// The initial checked state is read once, here, from the active view. It is true only when
		// the content view model implements IAppliesWeighting and its ApplyWeighting is true. A
		// null retriever, null view or other view model type gives false. After this, only the
		// message handlers below update it.
		var applyWeightingModel = new CheckableUICommandModel(
			avr?.ActiveDocumentView?.ContentViewModel is IAppliesWeighting { ApplyWeighting: var applyWeighting } &&
			applyWeighting,
			"ApplyWeighting", "Apply Weighting", "Toggle weighting", "Toggle weighting",
			DipsIconLibraryMap.WeightingApply.Name, ApplyWeightingCommand);

		CommandManager.AddCommandToLookup(nameof(ApplyWeightingCommand), applyWeightingModel, lookup);

		// Both radio models receive the same array so they form one group. The array reference is
		// passed before its slots are filled. Pole starts checked and Dip unchecked as fixed
		// values, whatever the active view's mode is. The ActiveDocumentViewChanged handler sets
		// them from the view later.
		var vectorModeModels = new RadioCheckableUICommandModel[2];
		vectorModeModels[0] = new RadioCheckableUICommandModel(vectorModeModels, true,
			"PoleVectorMode", "Pole Vector", "Toggle pole vector mode", "Toggle pole vector mode",
			DipsIconLibraryMap.VectorModePole.Name, PoleVectorModeCommand);
		vectorModeModels[1] = new RadioCheckableUICommandModel(vectorModeModels, false,
			"DipVectorMode", "Dip Vector", "Toggle dip vector mode", "Toggle dip vector mode",
			DipsIconLibraryMap.VectorModeDip.Name, DipVectorModeCommand);

		// The lookup keys are the command names, while the models themselves are named
		// "PoleVectorMode" and "DipVectorMode".
		CommandManager.AddCommandToLookup(nameof(PoleVectorModeCommand), vectorModeModels[0], lookup);
		CommandManager.AddCommandToLookup(nameof(DipVectorModeCommand), vectorModeModels[1], lookup);

		CommandManager.AddCommandToLookup(nameof(ContourOptionsCommand),
			new UICommandModel(nameof(ContourOptionsCommand), "Contour Options", "Contour options", "Contour options",
				IconLibraryMap.ContourOptions.Name, ContourOptionsCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(EditContoursCommand),
			new UICommandModel(nameof(EditContoursCommand), "Edit contours", "Contour options", "Edit contours",
				DipsIconLibraryMap.ContourEdit.Name, EditContoursCommand), lookup);

		CommandManager.AddCommandToLookup(nameof(AddUserPlanesCommand),
			new UICommandModel(nameof(AddUserPlanesCommand), "Add User Plane", "Add a user plane", "Add a user plane",
				DipsIconLibraryMap.UserPlaneAdd.Name, AddUserPlanesCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(EditUserPlaneCommand),
			new UICommandModel(nameof(EditUserPlaneCommand), "Edit User Plane", "Edit user plane",
				"Edit an existing user plane", DipsIconLibraryMap.UserPlaneEdit.Name, EditUserPlaneCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(DeleteUserPlaneCommand),
			new UICommandModel(nameof(DeleteUserPlaneCommand), "Delete User Plane", "Delete user plane",
				"Delete user plane", DipsIconLibraryMap.UserPlaneDelete.Name, DeleteUserPlaneCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(DeleteAllUserPlanesCommand),
			new UICommandModel(nameof(DeleteAllUserPlanesCommand), "Delete All User Planes", "Delete all user planes",
				"Delete all user planes", DipsIconLibraryMap.UserPlaneDeleteAll.Name, DeleteAllUserPlanesCommand), lookup);

		CommandManager.AddCommandToLookup(nameof(AddCurvedSetWindowCommand),
			new UICommandModel(nameof(AddCurvedSetWindowCommand), "Add Curved Set Window", "Add a curved set window",
				"Add a curved set window", DipsIconLibraryMap.SetCurvedWindowAdd.Name, AddCurvedSetWindowCommand),
			lookup);
		CommandManager.AddCommandToLookup(nameof(AddCircularSetWindowCommand),
			new UICommandModel(nameof(AddCircularSetWindowCommand), "Add Circular Set Window", "Add a circular set window",
				"Add a circular set window", DipsIconLibraryMap.CircularSetAdd.Name, AddCircularSetWindowCommand),
			lookup);
		CommandManager.AddCommandToLookup(nameof(AddFreehandSetWindowCommand),
			new UICommandModel(nameof(AddFreehandSetWindowCommand), "Add Freehand Set Window",
				"Add a freehand set window",
				"Add a freehand set window", DipsIconLibraryMap.SetFreehandWindowAdd.Name, AddFreehandSetWindowCommand),
			lookup);
		CommandManager.AddCommandToLookup(nameof(ManualClusterAnalysisCommand),
			new UICommandModel(nameof(ManualClusterAnalysisCommand), "Manual Cluster Analysis",
				"Add set(s) from manual cluster analysis",
				"Add set(s) from manual cluster analysis", DipsIconLibraryMap.SetFromClusterAnalysisAdd.Name,
				ManualClusterAnalysisCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(AutomaticClusterAnalysisCommand),
			new UICommandModel(nameof(AutomaticClusterAnalysisCommand), "Automatic Cluster Analysis",
				"Add cluster set(s) from automatic cluster analysis",
				"Add cluster set(s) from automatic cluster analysis", DipsIconLibraryMap.AutomaticClusterAnalysis.Name,
				AutomaticClusterAnalysisCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(EditSetCommand),
			new UICommandModel(nameof(EditSetCommand), "Edit Set", "Edit set", "Edit an existing set",
				DipsIconLibraryMap.SetEdit.Name, EditSetCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(DeleteSetCommand),
			new UICommandModel(nameof(DeleteSetCommand), "Delete Set", "Delete set", "Delete the selected set",
				DipsIconLibraryMap.SetDelete.Name, DeleteSetCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(DeleteAllSetsCommand),
			new UICommandModel(nameof(DeleteAllSetsCommand), "Delete All Sets", "Delete all sets", "Delete all sets",
				DipsIconLibraryMap.SetDeleteAll.Name, DeleteAllSetsCommand), lookup);

		// The lookup key here is nameof(SlopeKinematicAnalysisCommand), but the model's own name
		// is the shorter "SlopeKinematicAnalysis". The sensitivity entry below follows the same
		// pattern, so a lookup must use the command name.
		CommandManager.AddCommandToLookup(nameof(SlopeKinematicAnalysisCommand),
			new UICommandModel("SlopeKinematicAnalysis",
				"Slope Kinematics Analysis", "Slope kinematics analysis", "Slope kinematics analysis",
				DipsIconLibraryMap.KinematicAnalysis.Name, SlopeKinematicAnalysisCommand),
			lookup);
		CommandManager.AddCommandToLookup(nameof(SlopeKinematicSensitivityCommand),
			new UICommandModel("SlopeKinematicSensitivity",
				"Slope Kinematics Sensitivity", "Slope kinematics sensitivity", "Slope kinematics sensitivity",
				DipsIconLibraryMap.KinematicSensitivity.Name, SlopeKinematicSensitivityCommand), lookup);

		CommandManager.AddCommandToLookup(nameof(AddFoldAnalysisCommand),
			new UICommandModel(nameof(AddFoldAnalysisCommand), "Add Fold", "Add fold", "Add fold",
				DipsIconLibraryMap.FoldAnalysisAdd.Name, AddFoldAnalysisCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(EditFoldAnalysisCommand),
			new UICommandModel(nameof(EditFoldAnalysisCommand), "Edit Fold", "Edit fold", "Edit fold",
				DipsIconLibraryMap.FoldAnalysisEdit.Name, EditFoldAnalysisCommand), lookup);
		CommandManager.AddCommandToLookup(nameof(DeleteFoldAnalysisCommand),
			new UICommandModel(nameof(DeleteFoldAnalysisCommand), "Delete Fold", "Delete fold", "Delete fold",
				DipsIconLibraryMap.FoldAnalysisDelete.Name, DeleteFoldAnalysisCommand), lookup);

		CommandManager.AddCommandToLookup(nameof(StereonetOverlayOptionsCommand),
			new UICommandModel(nameof(StereonetOverlayOptionsCommand), "Add Stereonet Overlay Tool",
				"Add a stereonet overlay tool", "Add a stereonet overlay tool to the current view",
				DipsIconLibraryMap.StereonetOverlay.Name, StereonetOverlayOptionsCommand), lookup);

		CommandManager.AddCommandToLookup(nameof(RosettePlotOptionsCommand),
			new UICommandModel(nameof(RosettePlotOptionsCommand), "Rosette Plot Options", "Change rosette plot options",
				"Change rosette plot options", DipsIconLibraryMap.RosetteOptions.Name, RosettePlotOptionsCommand),
			lookup);

		// The initial state is checked only when the active view is a 2D stereonet whose pole
		// selection mode is already active. Any other view starts unchecked.
		var togglePoleSelectionModel = new CheckableUICommandModel(
			avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel { IsPoleSelectionModeActive: true },
			nameof(TogglePoleSelectionModeCommand), "Select Poles",
			"Toggle pole selection mode", "Toggle pole selection mode to select individual poles",
			DipsIconLibraryMap.SelectPoles.Name, TogglePoleSelectionModeCommand);

		CommandManager.AddCommandToLookup(nameof(TogglePoleSelectionModeCommand), togglePoleSelectionModel, lookup);

		// On every active view change, all four checkable states are recomputed from the new view.
		// A null view, or one lacking the matching interface, sets each of them to false. For
		// example, switching to a view that does not implement IVectorModeSettings leaves neither
		// Pole nor Dip checked.
		WeakReferenceMessenger.Default.Register<StereonetCommands, ActiveDocumentViewChangedMessage>(this,
			(r, m) =>
			{
				applyWeightingModel.IsChecked = m.Value?.ContentViewModel is IAppliesWeighting { ApplyWeighting: true };
				vectorModeModels[0].IsChecked = (m.Value?.ContentViewModel as IVectorModeSettings)?.VectorMode.Value is
					eVectorMode.Pole;
				vectorModeModels[1].IsChecked = (m.Value?.ContentViewModel as IVectorModeSettings)?.VectorMode.Value is
					eVectorMode.Dip;
				togglePoleSelectionModel.IsChecked =
					m.Value?.ContentViewModel is DipsStereonet2DUCViewModel { IsPoleSelectionModeActive: true };
			});
		WeakReferenceMessenger.Default.Register<StereonetCommands, IsWeightedChangedMessage>(this, (r, m) =>
		{
			// Weighting changes raised by a view model other than the active one are ignored. This
			// keeps the toggle reflecting only the visible view.
			if (m.ContentViewModel.Equals(avr.ActiveDocumentView?.ContentViewModel)) applyWeightingModel.IsChecked = m.IsWeighted;
		});
		WeakReferenceMessenger.Default.Register<StereonetCommands, VectorModeChangedMessage>(this, (r, m) =>
		{
			// As with weighting, only the active view's vector mode change is mirrored. The two
			// radio states are set together, so at most one of them is checked.
			if (m.ContentViewModel.Equals(avr.ActiveDocumentView?.ContentViewModel))
			{
				vectorModeModels[0].IsChecked = m.VectorMode is eVectorMode.Pole;
				vectorModeModels[1].IsChecked = m.VectorMode is eVectorMode.Dip;
			}
		});

		WeakReferenceMessenger.Default.Register<StereonetCommands, PoleSelectionModeChangedMessage>(this, (r, m) =>
		{
			// The cast gives null when the active view is not a 2D stereonet. The condition then
			// passes only for a message whose Value is false.
			var stereonetVm = avr.ActiveDocumentView?.ContentViewModel as DipsStereonet2DUCViewModel;
			// The handler runs for a message from the active 2D stereonet, or for any message
			// turning the mode off, whichever view sent it. The checked state is read from the
			// active view model, not from the message. For example, an inactive view turning its
			// mode off still re-evaluates the check against the active view and leaves the
			// operation manager idle.
			if ((stereonetVm is not null && m.ContentViewModel == stereonetVm) || !m.Value)
			{
				togglePoleSelectionModel.IsChecked = stereonetVm is
				{
					IsPoleSelectionModeActive: true
				};
				// Pole selection mode changes the idle state that the can-execute predicates
				// depend on, so the toggle's own availability is refreshed.
				TogglePoleSelectionModeCommand.NotifyCanExecuteChanged();
				// A named operation is set only when the mode was turned on and the active
				// stereonet confirms it is active. Every other case returns the operation manager
				// to idle.
				if (m.Value && stereonetVm is { IsPoleSelectionModeActive: true })
				{
					avr?.OperationManager?.SetOperation(new Operation("Pole Selection Mode"));
				}
				else
				{
					avr?.OperationManager?.SetIdleState();
				}
			}
		});

		WeakReferenceMessenger.Default.Register<StereonetCommands, EditKinematicSensitivityMessage>(this, (r, m) =>
		{
			// Requests arriving by message go through CanExecute first, so they honour the same
			// gate as the toolbar button. Symbolic options below works the same way.
			if (SlopeKinematicSensitivityCommand.CanExecute(null)) SlopeKinematicSensitivityCommand.Execute(null);
		});

		WeakReferenceMessenger.Default.Register<StereonetCommands, ViewModels.OpenSymbolicOptionsMessage>(this, (r, m) =>
		{
			if (SymbolicOptionsCommand.CanExecute(null)) SymbolicOptionsCommand.Execute(null);
		});
	}

	private readonly IDialogLauncher dialogLauncher;
	private readonly ILongActionHandler longActionHandler;

	// The visibility object selected in the properties pane, or null.
	private IVisibilityObject? _selectedVisibilityObject;

	// The automatic cluster analysis inputs of the last run, offered again on the next run.
	private AutomaticClusterAnalysis.AutomaticClusterDialogState? _lastUsedDialogState;

	/// <summary>
	/// Initializes a new instance of the <see cref="StereonetCommands"/> class.
	/// </summary>
	public StereonetCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher,
		ILongActionHandler longActionHandler) : base(avr)
	{
		this.dialogLauncher = dialogLauncher;
		this.longActionHandler = longActionHandler;

		// This subscription is made in the constructor, so the selection is tracked before
		// CreateCommands runs.
		WeakReferenceMessenger.Default.Register<StereonetCommands, ActivePropertiesViewModelChangedMessage>(this,
			(r, m) => { OnActivePropertiesViewModelChangedMessage(m); });

		// Only the 2D template collection is observed, and only if the active view at construction
		// is a 2D stereonet whose project has a 2D template provider. Otherwise no template change
		// reaches the load commands through this handler.
		if (avr?.ActiveDocumentView?.Project is Project project)
		{
			if (avr?.ActiveDocumentView.ContentViewModel is DipsStereonet2DUCViewModel _ &&
				project.Stereonet2DTemplatesProvider is not null)
			{
				project.Stereonet2DTemplatesProvider.Templates.CollectionChanged += TemplatesOnCollectionChanged;
			}
		}
	}

	private void OnActivePropertiesViewModelChangedMessage(ActivePropertiesViewModelChangedMessage m)
	{
		// A pane object that is not an IVisibilityObject, or a null value, clears the selection.
		// The six selection-dependent commands are then notified so their predicates read the new
		// value.
		_selectedVisibilityObject = m.Value as IVisibilityObject;
		EditSetCommand.NotifyCanExecuteChanged();

		DeleteSetCommand.NotifyCanExecuteChanged();

		EditUserPlaneCommand.NotifyCanExecuteChanged();

		DeleteUserPlaneCommand.NotifyCanExecuteChanged();

		EditFoldAnalysisCommand.NotifyCanExecuteChanged();

		DeleteFoldAnalysisCommand.NotifyCanExecuteChanged();
	}

	private void TemplatesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// Any change to the 2D template collection refreshes all three load commands, not just the
		// 2D one.
		LoadStereonet2DTemplateCommand.NotifyCanExecuteChanged();
		LoadStereonet3DTemplateCommand.NotifyCanExecuteChanged();
		LoadRosetteTemplateCommand.NotifyCanExecuteChanged();
	}

	public bool IsSetEntitySelected()
	{
		// Nothing counts as selected while an operation is in progress. The other selection
		// predicates below follow the same rule.
		if (!IsIdleState()) return false;

		if (_selectedVisibilityObject is ViewModels.SetEntity _) return true;

		// Any set window entity qualifies, as well as a plain set entity.
		return _selectedVisibilityObject is ViewModels.ISetWindowEntity;
	}

	public bool CanEditSelectedSet()
	{
		// The idle check is inherited from IsSetEntitySelected.
		if (!IsSetEntitySelected()) return false;

		// Each window type delegates to its own EditSetCommand. A plain SetEntity passes
		// IsSetEntitySelected but reaches the default branch and returns false.
		switch (_selectedVisibilityObject)
		{
			case ViewModels.CircularSetWindowEntity circ:
				return circ.EditSetCommand.CanExecute(null);
			case ViewModels.CurvedSetWindowEntity cur:
				return cur.EditSetCommand.CanExecute(null);
			case ViewModels.FreehandSetWindowEntity free:
				return free.EditSetCommand.CanExecute(null);
			default:
				return false;
		}
	}

	public bool CanAddUserPlane()
	{
		if (!IsIdleState()) return false;

		// User planes can be added only from a 2D stereonet view. A 3D view or rosette returns
		// false even when idle.
		if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel) return true;

		return false;
	}

	public bool CanEditUserPlane()
	{
		// IsPlaneEntitySelected already includes the idle check. The view must also be a 2D
		// stereonet, so a selected plane cannot be edited from another view.
		if (IsPlaneEntitySelected() &&
			avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel) return true;

		return false;
	}

	public bool IsPlaneEntitySelected()
	{
		if (!IsIdleState()) return false;

		if (_selectedVisibilityObject is ViewModels.PlaneEntity _) return true;

		return false;
	}

	public bool IsFoldEntitySelected()
	{
		if (!IsIdleState()) return false;

		if (_selectedVisibilityObject is ViewModels.FoldEntity _) return true;

		// A fold window entity counts as a selection, as well as a plain fold entity.
		return _selectedVisibilityObject is ViewModels.IFoldWindowEntity;
	}

	public bool CanAddFold()
	{
		if (!IsIdleState()) return false;

		// Any view implementing IVectorModeSettings qualifies, not only the 2D stereonet, provided
		// its mode is Pole. Dip mode returns false.
		if (avr?.ActiveDocumentView?.ContentViewModel is IVectorModeSettings viewModel &&
			viewModel.VectorMode.Value is eVectorMode.Pole) return true;

		return false;
	}

	public bool CanEditSelectedFold()
	{
		if (!IsFoldEntitySelected()) return false;

		// Only a freehand fold window entity can be edited, and only when its own EditFoldCommand
		// allows it. A plain FoldEntity or another fold window type returns false.
		return _selectedVisibilityObject is ViewModels.FreehandFoldWindowEntity foldEntity &&
			   foldEntity.EditFoldCommand.CanExecute(null);
	}

	public bool CanAddManualSetWindow()
	{
		if (!IsIdleStateAndPoleVectorMode()) return false;

		// Manual set windows and automatic clustering depend on the same project flag and exclude
		// each other. When no Project is available, the flag is not read, so manual windows are
		// allowed while automatic analysis is not.
		if (avr?.ActiveDocumentView?.Project is Project project &&
			project.UseAutomaticClusterAnalysis.Value) return false;

		return true;
	}

	public bool CanUseAutomaticClusterAnalysis()
	{
		if (!IsIdleStateAndPoleVectorMode()) return false;

		// This mirrors CanAddManualSetWindow with the result inverted. It requires a Project whose
		// automatic cluster analysis flag is on, plus idle state and pole mode.
		if (avr?.ActiveDocumentView?.Project is Project project &&
			project.UseAutomaticClusterAnalysis.Value) return true;

		return false;
	}

	public bool CanManualClusterAnalysis()
	{
		// Manual cluster analysis shares the manual set window gate, so both are unavailable
		// whenever automatic clustering is on.
		return CanAddManualSetWindow();
	}

	public bool CanDeleteAllSets()
	{
		if (!IsIdleState()) return false;

		// The command is enabled when automatic clustering is on, even with no tracked sets.
		// Otherwise it needs at least one tracked set state. For example, an idle project with the
		// flag off and no sets returns false.
		if (avr?.ActiveDocumentView?.Project is Project project &&
			(project.UseAutomaticClusterAnalysis.Value ||
			 project.entityManager.Sets.GetAllTrackedStates.Any())) return true;

		return false;
	}
}
