/*
 * Command handlers for the stereonet documents, each bound to a relay command that is created on
 * first use. Most handlers check that the active document view holds the expected stereonet view
 * model. They then get the Project by casting the launcher's Data, build a dialog view model and
 * attach a Closing handler before showing the dialog non-synchronously. When a dialog is accepted,
 * its result goes to a template provider or is committed with Do through SetState, Append or
 * Replace; each closing handler then returns the operation manager to the idle state. Placement
 * commands first add a temporary entity and open their dialog only from its Added event, removing
 * the temporary entity when the dialog closes.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.Views;
using DipsProject.Views.Dialogs;
using LORRAVIA.CommonCode;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DipsComputeFlow.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DipsProject
{
    public sealed partial class StereonetCommands : CommandList
    {
        /// <summary>
        /// The command is built on the first read and cached in rosettePlotOptionsCommand by the
        /// ??= assignment, so later reads return the same instance; IsIdleState decides whether it
        /// can execute.
        /// </summary>
        [field: AllowNull, MaybeNull]
        [ExcludeFromCodeCoverage]
        public IRelayCommand RosettePlotOptionsCommand => rosettePlotOptionsCommand ??= new RelayCommand(RosettePlotOptions, IsIdleState);

        /// <summary>
        /// Cached the same way; CanTogglePoleSelectionMode enables it while any document view is
        /// active.
        /// </summary>
        [field: AllowNull, MaybeNull]
        [ExcludeFromCodeCoverage]
        public IRelayCommand TogglePoleSelectionModeCommand => togglePoleSelectionModeCommand ??= new RelayCommand(TogglePoleSelectionMode, CanTogglePoleSelectionMode);

        /// <summary>
        /// Cached on first read like the commands above; CanUseAutomaticClusterAnalysis decides
        /// whether it can execute.
        /// </summary>
        [field: AllowNull, MaybeNull]
        [ExcludeFromCodeCoverage]
        public IRelayCommand AutomaticClusterAnalysisCommand => automaticClusterAnalysisCommand ??= new RelayCommand(AutomaticClusterAnalysis, CanUseAutomaticClusterAnalysis);



        #region RelayCommands
        #region Document
        #region ApplyWeighting
        private void ApplyWeighting()
        {

        }
        /// <summary>
        /// The null-conditional chain makes a missing view model model or document view give false,
        /// because an is-pattern test on null is false; only content view models implementing
        /// IAppliesWeighting enable the command.
        /// </summary>
        private bool CanApplyWeighting()
        {
            return avr?.ActiveDocumentView?.ContentViewModel is IAppliesWeighting;
        }
        #endregion ApplyWeighting
        #region CheckForInputErrors
        /// <summary>
        /// Has an event-handler signature so it can be attached to an event; it only resets the
        /// operation manager to idle and does nothing when avr or its OperationManager is null.
        /// </summary>
        private void CheckForInputErrors(object? o, EventArgs e) => avr?.OperationManager?.SetIdleState();
        #endregion CheckForInputErrors
        #region DocumentOptions...
        private void DocumentOptions() { }
        private bool CanEditDocumentOptions() { return true; }
        #endregion DocumentOptions...
        #region EditLegendSymbols...
        private void EditLegendSymbols() { }
        private bool CanEditLegendSymbols() { return true; }
        #endregion EditLegendSymbols...
        #region SymbolicOptions
        /// <summary>
        /// Opens the symbolic options dialog for the active 2D stereonet and returns at once when
        /// the active content is anything else.
        /// </summary>
        private void SymbolicOptions()
        {
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonet2D) return;
            // Assumes the launcher is a DipsMainWindowVM with non-null Data; otherwise the as-cast
            // yields null and the member access throws a NullReferenceException despite the
            // null-forgiving operators.
            var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
            // The dialog gets a delegate rather than a settings value, so the project's default
            // symbolic settings are read each time the dialog calls it.
            var dialogVM = new SymbolicOptionsDialogVM(() => proj.DefaultDataFactory.GetDefault<DipsAPI.SymbolicSettings>());
			// Runs when the dialog closes; changes are applied only when DialogResult is true,
			// while the idle reset at the end runs for both accept and cancel.
			void handler(object? o, EventArgs e)
			{
				if (dialogVM.DialogResult) {
                    // The new preset options come from ApplySymbolicPreset on the view model's
                    // current preset options and are computed before the view state is read.
                    var presetOptions = ApplySymbolicPreset(stereonet2D.PresetOptions);
                    var querSettings = dialogVM.QualQuantVM.GetModel();
                    // The view value read here is modified in place and then handed back through
                    // SetState, which commits all three changes as one step.
                    var stereonet2DView = stereonet2D.stereonet2DView.Value;
                    stereonet2DView.PresetOptions = presetOptions;

					stereonet2DView.SymbolicSettings.QualitativeQuantitativeAnalysisSettings = querSettings;
					stereonet2DView.SymbolicSettings.LegendSymbols = dialogVM.GetLegendSymbols();

					// The change is named "Edit symbolic options" and executed by Do; skipping
					// SetState would leave the edited value uncommitted.
					stereonet2D.stereonet2DView.SetState(stereonet2DView)
						.Rename("Edit symbolic options")
						.Do();
				}

				avr?.OperationManager?.SetIdleState();
			}

            // The handler is attached before ShowDialog, so the Closing event of this dialog
            // reaches it.
            dialogVM.Closing += handler;
            dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
        }
        #endregion SymbolicOptions
        #region EditStereonet2DOptions...
        /// <summary>
        /// Inverts the pole selection flag on haveSetEntities; every call flips it, so two calls
        /// restore the first state.
        /// </summary>
        private void TogglePoleSelectionMode()
        {
	        haveSetEntities.IsPoleSelectionModeActive = !haveSetEntities.IsPoleSelectionModeActive;
        }
        /// <summary>
        /// Checks only that some document view is active, not its content type.
        /// </summary>
        private bool CanTogglePoleSelectionMode()
        {
            return avr?.ActiveDocumentView is not null;
        }
        #endregion EditStereonet2DOptions...
        #region EditStereonet3DOptions...
        private void EditStereonet3DOptions() { }
        private bool CanEditStereonet3DOptions() { return true; }
        #endregion EditStereonet3DOptions...
        #region EditRosetteOptions
        private void EditRosetteOptions() { }
        private bool CanEditRosetteOptions() { return true; }
        #endregion EditRosetteOptions
        #region EditStatistics
        #endregion EditStatistics
        #region AddToTemplates...
		/// <summary>
		/// Saves the active 2D stereonet's current preset options as a named template; it returns
		/// when the active content is not a 2D stereonet.
		/// </summary>
		private void AddToStereonet2DTemplates()
		{
            if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonet2D) return;
            var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			// Select is lazy, so the name validator sees the provider's contents at the moment
			// each name is checked, not a snapshot.
			var templateNames = proj.Stereonet2DTemplatesProvider.Select(x => x.Name);
			// The rename dialog starts with an empty name, and a name is accepted only if no
			// template has it; Contains uses case-sensitive string equality, so with a template
			// "Default" the name "default" passes.
			var dialogVM = new RenameDialogVM("", name => !templateNames.Contains(name));

			void handler(object? o, EventArgs e)
			{
				if (dialogVM.DialogResult) {
					var stereonet2DView = stereonet2D.stereonet2DView.Value;
					var presetOptions = stereonet2DView.PresetOptions;
					// The template pairs the chosen name with the view's current PresetOptions
					// object.
					var item = new ProtoWithName<Stereonet2DPresetOptions> { Name = dialogVM.Name, Member = presetOptions };
					proj.Stereonet2DTemplatesProvider.Add(item);
				}

				avr?.OperationManager?.SetIdleState();
			}

			dialogVM.Closing += handler;
			dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
		}
		/// <summary>
		/// Same flow as the 2D version, but for the active 3D stereonet and the 3D template
		/// provider.
		/// </summary>
		private void AddToStereonet3DTemplates()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet3DUCViewModel stereonet3D) return;
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			var templateNames = proj.Stereonet3DTemplatesProvider.Select(x => x.Name);
			var dialogVM = new RenameDialogVM("", name => !templateNames.Contains(name));

			void handler(object? o, EventArgs e)
			{
				if (dialogVM.DialogResult) {
					var stereonet3DView = stereonet3D.stereonet3DView.Value;
					var presetOptions = stereonet3DView.PresetOptions;
					var item = new ProtoWithName<Stereonet3DPresetOptions> { Name = dialogVM.Name, Member = presetOptions };
					proj.Stereonet3DTemplatesProvider.Add(item);
				}

				avr?.OperationManager?.SetIdleState();
			}

			dialogVM.Closing += handler;
			dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
		}
		/// <summary>
		/// Same flow for the active rosette view and the rosette template provider.
		/// </summary>
		private void AddToRosetteTemplates()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is not DipsRosetteUCViewModel rosette) return;
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			var templateNames = proj.RosetteTemplatesProvider.Select(x => x.Name);
			var dialogVM = new RenameDialogVM("", name => !templateNames.Contains(name));

			void handler(object? o, EventArgs e)
			{
				if (dialogVM.DialogResult) {
					var rosetteView = rosette.rosetteView.Value;
					var presetOptions = rosetteView.PresetOptions;
					var item = new ProtoWithName<RosettePresetOptions> { Name = dialogVM.Name, Member = presetOptions };
					proj.RosetteTemplatesProvider.Add(item);
				}

				avr?.OperationManager?.SetIdleState();
			}

			dialogVM.Closing += handler;
			dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
		}
		#endregion AddToTemplates...
		#region ManageStereonet2DTemplates
		/// <summary>
		/// Opens the manager for 2D stereonet templates without checking the active view; it wraps
		/// each stored template in a NameItemModel and passes callbacks that import, export, remove
		/// and replace entries directly on the provider.
		/// </summary>
		private void ManageStereonet2DTemplates()
		{
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			// ToArray takes a snapshot, so the dialog's list starts from the provider contents at
			// open time.
			var items = proj.Stereonet2DTemplatesProvider.Select(t => new NameItemModel<Stereonet2DPresetOptions>(t)).ToArray();
			var dialogVM = new ManageNamedItemsDialogVM(
				items,
				null,
				filename => new NameItemModel<Stereonet2DPresetOptions>(proj.Stereonet2DTemplatesProvider.ImportFromFile(filename)),
				(model, filename) => proj.Stereonet2DTemplatesProvider.ExportToFile((ProtoWithName<Stereonet2DPresetOptions>)model.Item, filename),
				(model) => proj.Stereonet2DTemplatesProvider.Remove((ProtoWithName<Stereonet2DPresetOptions>)model.Item),
				(model1, model2) => proj.Stereonet2DTemplatesProvider.Replace((ProtoWithName<Stereonet2DPresetOptions>)model1.Item, (ProtoWithName<Stereonet2DPresetOptions>)model2.Item)
			);

			// The callbacks already apply each change to the provider, so on close the handler
			// only resets the operation manager.
			void handler(object? o, EventArgs e)
			{
				avr?.OperationManager?.SetIdleState();
			}

			dialogVM.Closing += handler;
			dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
		}
		#endregion ManageStereonet2DTemplates
		#region ManageStereonet3DTemplates
		/// <summary>
		/// Same manager flow as the 2D version, operating on the 3D stereonet template provider.
		/// </summary>
		private void ManageStereonet3DTemplates()
		{
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			var items = proj.Stereonet3DTemplatesProvider.Select(t => new NameItemModel<Stereonet3DPresetOptions>(t)).ToArray();
			var dialogVM = new ManageNamedItemsDialogVM(
				items,
				null,
				filename => new NameItemModel<Stereonet3DPresetOptions>(proj.Stereonet3DTemplatesProvider.ImportFromFile(filename)),
				(model, filename) => proj.Stereonet3DTemplatesProvider.ExportToFile((ProtoWithName<Stereonet3DPresetOptions>)model.Item, filename),
				(model) => proj.Stereonet3DTemplatesProvider.Remove((ProtoWithName<Stereonet3DPresetOptions>)model.Item),
				(model1, model2) => proj.Stereonet3DTemplatesProvider.Replace((ProtoWithName<Stereonet3DPresetOptions>)model1.Item, (ProtoWithName<Stereonet3DPresetOptions>)model2.Item)
			);

			void handler(object? o, EventArgs e)
			{
				avr?.OperationManager?.SetIdleState();
			}

			dialogVM.Closing += handler;
			dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
		}
		#endregion ManageTemplates
		#region ManageRosetteTemplates
		/// <summary>
		/// Same manager flow, operating on the rosette template provider.
		/// </summary>
		private void ManageRosetteTemplates()
		{
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			var items = proj.RosetteTemplatesProvider.Select(t => new NameItemModel<RosettePresetOptions>(t)).ToArray();
			var dialogVM = new ManageNamedItemsDialogVM(
				items,
				null,
				filename => new NameItemModel<RosettePresetOptions>(proj.RosetteTemplatesProvider.ImportFromFile(filename)),
				(model, filename) => proj.RosetteTemplatesProvider.ExportToFile((ProtoWithName<RosettePresetOptions>)model.Item, filename),
				(model) => proj.RosetteTemplatesProvider.Remove((ProtoWithName<RosettePresetOptions>)model.Item),
				(model1, model2) => proj.RosetteTemplatesProvider.Replace((ProtoWithName<RosettePresetOptions>)model1.Item, (ProtoWithName<RosettePresetOptions>)model2.Item)
			);

			void handler(object? o, EventArgs e)
			{
				avr?.OperationManager?.SetIdleState();
			}

			dialogVM.Closing += handler;
			dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
		}
		#endregion ManageTemplates
		#region AddArbitraryPlane...
		/// <summary>
		/// Starts interactive placement of a user plane: a temporary plane is added at once, and
		/// the edit dialog opens only after the Added event reports success.
		/// </summary>
		private void AddArbitraryPlane()
        {
            var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
            var userPlaneManager = haveSetEntities.PlaneManager;
            // The temporary plane gets an ID of "temp " followed by the next free user-plane name,
            // a fixed pole in trend/plunge convention, quantity and weight 1.0, and the next free
            // colour.
            var tempPlaneEntity = userPlaneManager.AddTempUserPlane(new DipsAPI.PlaneEntityInfo
            {
                Plane = new Plane
                {
                    ID = "temp " + getAvailableEntityName(proj, typeof(TrackableUserPlane), 0),
                    Pole = new DipsAPI.SphericalCoordinate(0, 0, 1, DipsAPI.VectorOrientationConventions.TrendPlunge),
                    Quantity = 1.0,
                    Weight = 1.0
                },
                Color = getAvailableColor(proj, typeof(TrackableUserPlane), 0)
            });
            // Called by the temporary entity's Added event; on failure the temporary plane is
            // removed and the operation ends idle without any dialog.
            void handler(bool success)
            {
	            if (!success)
	            {
		            userPlaneManager.RemoveTempUserPlane(tempPlaneEntity);
		            avr?.OperationManager?.SetIdleState();
					return;
	            }

				// The temporary plane stays in Edit mode while the dialog is open and returns to
				// Idle on close.
				tempPlaneEntity.EntityMode = eEntityMode.Edit;
				// The name validator rejects any ID already used by a tracked user plane, ignoring
				// case: with an existing "J1", the names "j1" and "J1" are both refused.
				var dialogVM = new UserPlaneDialogVM(tempPlaneEntity, proj.ReportingOrientationConvention, name => !proj.entityManager.UserPlanes.GetAllTrackedStates.Any(x => string.Equals(x.Value.Plane.ID, name, StringComparison.OrdinalIgnoreCase)));
				void closingHandler(object? o, EventArgs e)
				{
					tempPlaneEntity.EntityMode = eEntityMode.Idle;
					if (dialogVM.DialogResult) {
						var entityInfo = new DipsAPI.PlaneEntityInfo
						{
							Color = dialogVM.EntityColor,
							Plane = new DipsAPI.Plane
							{
								ID = dialogVM.Name,
								Pole = dialogVM.PlaneOrientation.Bearing.ToAPI(),
								Quantity = 1.0,
								Weight = 1.0
							}
						};
						// An accepted dialog appends a new user plane built from the dialog's
						// name, colour and orientation, with quantity and weight fixed at 1.0; Do
						// executes the append.
						proj.entityManager.UserPlanes.Append(ProtoReference<DipsAPI.PlaneEntityInfo>.Create(entityInfo)).Do();
					}
					// The temporary plane is removed and the dialog disposed whether the dialog
					// was accepted or cancelled.
					userPlaneManager.RemoveTempUserPlane(tempPlaneEntity);
					dialogVM.Dispose();
					avr?.OperationManager?.SetIdleState();
				}
				dialogVM.Closing += closingHandler;
				dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
			}
            // The method returns after subscribing, so the rest of the flow depends on Added being
            // raised later.
            tempPlaneEntity.Added += handler;
		}
		#endregion AddArbitraryPlane
		#region AddCircularSetWindow...
		/// <summary>
		/// The local haveSetEntities shadows the field of the same name and holds the active 2D
		/// stereonet view model; the method returns when the active content is not one.
		/// </summary>
		private void AddCircularSetWindow()
        {
			if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel haveSetEntities) return;
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			// Default set statistics settings come from the project's new-object defaults and are
			// passed to the dialog.
			var defaultOptions = proj.gloSettings.GeneralSettings.NewObjectDefaults.GetDefaultTopLevel<DipsAPI.SetStatisticsSettings>();
			// The temporary set window starts with an empty measurement connection and the next
			// free set colour.
			TempWindowEntity tempSetWindowEntity = haveSetEntities.SetManager.AddTempSetWindow(new EntityManager.TempSetWindowInfo()
				{
					SetWindowEntityInfo = new SetWindowFromMeasurementConnection(new()),
					Color = getAvailableColor(proj, typeof(SetEntity), 0)
				}
			);
			
			void handler(bool success)
			{
				if (!success)
				{
					haveSetEntities.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
					avr?.OperationManager?.SetIdleState();
					return;
				}
				tempSetWindowEntity.EntityMode = eEntityMode.Edit;

				// Accepts a set ID only if no tracked set uses it, comparing case-insensitively.
				bool nameChecker(string name) => !proj.entityManager.Sets.GetAllTrackedStates.Any(x => String.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase));

				// This command opens a CurvedSetWindowDialogVM for the temporary window.
				var dialogVM = new CurvedSetWindowDialogVM(tempSetWindowEntity, defaultOptions, proj.ReportingOrientationConvention, nameChecker);

				void closingHandler(object? o, EventArgs e)
				{
					tempSetWindowEntity.EntityMode = eEntityMode.Idle;
					if (dialogVM.DialogResult) {
						var entityInfo = new DipsAPI.SetEntityInfo
						{
							Color = dialogVM.EntityColor,
							ID = dialogVM.Name,
							SetWindowEntityInfo = dialogVM.GetModel(),
						};
						// An accepted dialog appends a new set entity built from the dialog's
						// colour, name and set window model; the temporary window is removed
						// afterwards in either case.
						proj.entityManager.Sets.Append(ProtoReference<DipsAPI.SetEntityInfo>.Create(entityInfo)).Do();
					}
					haveSetEntities.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
					dialogVM.Dispose();
					avr?.OperationManager?.SetIdleState();
				}

				dialogVM.Closing += closingHandler;

				dialogLauncher.ShowDialog(
					dialogVM,
					show: false,
					synchronously: false
				);
			}
			tempSetWindowEntity.Added += handler;
        }
		#endregion AddCircularSetWindow
		#region AddCustomCircularSetWindow...
		/// <summary>
		/// Follows the same placement flow as AddCircularSetWindow but opens a
		/// CircularSetWindowDialogVM.
		/// </summary>
		private void AddCustomCircularSetWindow()
        {
			if (avr?.ActiveDocumentView?.ContentViewModel is not DipsStereonet2DUCViewModel stereonetCVM) return;
			var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
			var defaultOptions = proj.gloSettings.GeneralSettings.NewObjectDefaults.GetDefaultTopLevel<DipsAPI.SetStatisticsSettings>();
			TempWindowEntity tempSetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(new EntityManager.TempSetWindowInfo()
				{
					SetWindowEntityInfo = new SetWindowFromMeasurementConnection(new()),
					Color = getAvailableColor(proj, typeof(SetEntity), 0)
				}
			);

			void handler(bool success)
			{
				if (!success)
				{
					stereonetCVM.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
					avr?.OperationManager?.SetIdleState();
					return;
				}
				tempSetWindowEntity.EntityMode = eEntityMode.Edit;

				bool nameChecker(string name) => !proj.entityManager.Sets.GetAllTrackedStates.Any(x => String.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase));

				var dialogVM = new CircularSetWindowDialogVM(tempSetWindowEntity, defaultOptions, proj.ReportingOrientationConvention, nameChecker);

				void closingHandler(object? o, EventArgs e)
				{
					tempSetWindowEntity.EntityMode = eEntityMode.Idle;
					if (dialogVM.DialogResult) {
						var entityInfo = new DipsAPI.SetEntityInfo
						{
							Color = dialogVM.EntityColor,
							ID = dialogVM.Name,
							SetWindowEntityInfo = dialogVM.GetModel(),
						};
						proj.entityManager.Sets.Append(ProtoReference<DipsAPI.SetEntityInfo>.Create(entityInfo)).Do();
					}
					stereonetCVM.SetManager.RemoveTempSetWindow(tempSetWindowEntity);
					dialogVM.Dispose();
					avr?.OperationManager?.SetIdleState();
				}

				dialogVM.Closing += closingHandler;

				dialogLauncher.ShowDialog(
					dialogVM,
					show: false,
					synchronously: false
				);
			}
			tempSetWindowEntity.Added += handler;
        }
        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        private bool CanAddCustomCircularSetWindow()
        {
            return false;
        }
		#endregion AddCustomCircularSetWindow...
		#region AddArbitrarySetWindow...
		private void AddArbitrarySetWindow()
        {

        }
        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        private bool CanAddArbitrarySetWindow()
        {
            return false;
        }
		#endregion AddArbitrarySetWindow
		#region AddFreehandSetWindow...
		private void AddFreehandSetWindow()
        {

        }
        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        private bool CanAddFreehandSetWindow()
        {
            return false;
        }
		#endregion AddFreehandSetWindow
		#region SlopeKinematicSensitivity...
		#endregion SlopeKinematicSensitivity...
		#region Actions
		#region GrainPlot...
		#endregion GrainPlot...
		#region RosettePlot...
		private void RosettePlot()
        {

        }
        private bool CanRosettePlot()
        {
            // True only when the active content view model is a DipsStereonetUCViewModel or a type
            // derived from it.
            return avr?.ActiveDocumentView?.ContentViewModel is DipsStereonetUCViewModel;
        }
		#endregion RosettePlot...
		#region RosettePlotOptions...
		private void RosettePlotOptions()
        {

        }
		#endregion RosettePlotOptions...
		#region SendToCircularSetWindow
		private void SendToCircularSetWindow()
        {

        }
        private bool CanSendToCircularSetWindow()
        {
            // Enabled only while JustAddedInfos.haveAddedEntities is true; the three commands
            // below use the same test.
            return JustAddedInfos.haveAddedEntities;
        }
		#endregion SendToCircularSetWindow
		#region SendToCustomCircularSetWindow
		private void SendToCustomCircularSetWindow()
        {

        }
        private bool CanSendToCustomCircularSetWindow()
        {
            return JustAddedInfos.haveAddedEntities;
        }
		#endregion SendToCustomCircularSetWindow
		#region SendToArbitrarySetWindow
		private void SendToArbitrarySetWindow()
        {

        }
        private bool CanSendToArbitrarySetWindow()
        {
            return JustAddedInfos.haveAddedEntities;
        }
		#endregion SendToArbitrarySetWindow
		#region SendToFreehandSetWindow
		private void SendToFreehandSetWindow()
        {

        }
        private bool CanSendToFreehandSetWindow()
        {
            return JustAddedInfos.haveAddedEntities;
        }
		#endregion SendToFreehandSetWindow
		#region SendToPole
		#endregion SendToPole
		#region AddToUserPlanes
		#endregion AddToUserPlanes
		#region SendToUserPlane
		#endregion SendToUserPlane
		#endregion Actions
		#region EditEntity
			#region Measurement
			#region Plane
			#endregion Plane
			#region Joint
			#endregion Joint
			#region Vector
			#endregion Vector
			#region Pole
			#endregion Pole
			#region IdealizedPlane
			#endregion IdealizedPlane
			#endregion Measurement
			#region Set
			#region SetWindow
			#region Curved
			/// <summary>
			/// Edits the last curved set window recorded in JustAddedInfos through haveSetEntities,
			/// without checking the active view type; the dialog gets no name checker.
			/// </summary>
			private void EditCurvedSetWindow()
			{
				var lastEntityInfo = JustAddedInfos.LastCurvedSetWindow;
				var stereonetCVM = haveSetEntities;
				var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
				var defaultOptions = proj.gloSettings.GeneralSettings.NewObjectDefaults.GetDefaultTopLevel<DipsAPI.SetStatisticsSettings>();
				var dialogVM = new CurvedSetWindowDialogVM(lastEntityInfo, defaultOptions, proj.ReportingOrientationConvention);
				void handler(object? o, EventArgs e)
				{
					if (dialogVM.DialogResult) {
						var entityInfo = new DipsAPI.SetEntityInfo
						{
							Color = dialogVM.EntityColor,
							ID = dialogVM.Name,
							SetWindowEntityInfo = dialogVM.GetModel(),
						};
						// GetAssociatedOriginal maps the recorded entity back to its tracked
						// original, whose proto reference is replaced by the edited info in one
						// Do.
						proj.entityManager.Sets.Replace(stereonetCVM.SetManager.GetAssociatedOriginal(lastEntityInfo).GetProtoReference(), ProtoReference<DipsAPI.SetEntityInfo>.Create(entityInfo)).Do();
					}

					dialogVM.Dispose();
					avr?.OperationManager?.SetIdleState();
				}
				dialogVM.Closing += handler;
				// Shown through avr's DialogLauncher; if avr or DialogLauncher is null, no dialog
				// appears and the handler never runs.
				avr?.DialogLauncher?.ShowDialog(
					dialogVM,
					show: false,
					synchronously: false
				);
			}
			#endregion Curved
			#region Circular
			/// <summary>
			/// Same edit flow as EditCurvedSetWindow for the last circular set window, using
			/// CircularSetWindowDialogVM.
			/// </summary>
			private void EditCircularSetWindow()
			{
				var lastEntityInfo = JustAddedInfos.LastCircularSetWindow;
				var stereonetCVM = haveSetEntities;
				var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
				var defaultOptions = proj.gloSettings.GeneralSettings.NewObjectDefaults.GetDefaultTopLevel<DipsAPI.SetStatisticsSettings>();
				var dialogVM = new CircularSetWindowDialogVM(lastEntityInfo, defaultOptions, proj.ReportingOrientationConvention);
				void handler(object? o, EventArgs e)
				{
					if (dialogVM.DialogResult) {
						var entityInfo = new DipsAPI.SetEntityInfo
						{
							Color = dialogVM.EntityColor,
							ID = dialogVM.Name,
							SetWindowEntityInfo = dialogVM.GetModel(),

						};
						proj.entityManager.Sets.Replace(stereonetCVM.SetManager.GetAssociatedOriginal(lastEntityInfo).GetProtoReference(), ProtoReference<DipsAPI.SetEntityInfo>.Create(entityInfo)).Do();
					}
					
					dialogVM.Dispose();
					avr?.OperationManager?.SetIdleState();
				}
				dialogVM.Closing += handler;
				avr?.DialogLauncher?.ShowDialog(
					dialogVM,
					show: false,
					synchronously: false
				);
			}
			#endregion Circular
			#region Freehand...
			/// <summary>
			/// Editing the last freehand set window waits for that entity's Deleted event, then
			/// creates a temporary secondary window and opens the freehand dialog with both.
			/// </summary>
			private void EditFreehandSetWindow()
			{
				var lastEntityInfo = JustAddedInfos.LastFreehandSetWindow;
				var stereonetCVM = haveSetEntities;
				var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
				var defaultOptions = proj.gloSettings.GeneralSettings.NewObjectDefaults.GetDefaultTopLevel<DipsAPI.SetStatisticsSettings>();
				TempWindowEntity? tempSecondarySetWindowEntity = null;

				void handler(bool success)
				{
					if (!success)
					{
						// The null-conditional is needed because the secondary window is created
						// only on the success path, so on failure it is still null.
						tempSecondarySetWindowEntity?.Delete();
						avr?.OperationManager?.SetIdleState();
						return;
					}

					// The secondary temporary window gets an empty measurement connection and the
					// next free set colour.
					tempSecondarySetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(new EntityManager.TempSetWindowInfo()
						{
							SetWindowEntityInfo = new SetWindowFromMeasurementConnection(new()),
							Color = getAvailableColor(proj, typeof(SetEntity), 0)
						}
					);
					bool nameChecker(string name) => !proj.entityManager.Sets.GetAllTrackedStates.Any(x => String.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase));

					var dialogVM = new FreehandSetWindowDialogVM(lastEntityInfo, tempSecondarySetWindowEntity, defaultOptions, proj.ReportingOrientationConvention, nameChecker);
					void closingHandler(object? o, EventArgs e)
					{
						if (dialogVM.DialogResult) {
							var entityInfo = new DipsAPI.SetEntityInfo
								{
									Color = dialogVM.EntityColor,
									ID = dialogVM.Name,
									SetWindowEntityInfo = dialogVM.GetModel()
								};
							// An accepted dialog replaces the original of the recorded entity with
							// the edited set info through one Do.
							proj.entityManager.Sets.Replace(stereonetCVM.SetManager.GetAssociatedOriginal(lastEntityInfo).GetProtoReference(), ProtoReference<DipsAPI.SetEntityInfo>.Create(entityInfo)).Do();
						}
						// The null-forgiving operator holds because the secondary window is
						// assigned before this dialog is built.
						tempSecondarySetWindowEntity!.Delete();
						dialogVM.Dispose();
						avr?.OperationManager?.SetIdleState();
					}

					dialogVM.Closing += closingHandler;

					avr?.DialogLauncher?.ShowDialog(
						dialogVM,
						show: false,
						synchronously: false
					);
				}
				// The method only subscribes; the dialog flow starts when Deleted fires.
				lastEntityInfo.Deleted += handler;
			}
			#endregion Freehand...
			#endregion SetWindow
			#region Group...
			#endregion Group...
			#region Distribution...
			#endregion Distribution...
			#endregion Set
			#region UserPlane...
			/// <summary>
			/// Edits the last user plane recorded in JustAddedInfos; the dialog gets the tracked
			/// original found through the plane manager and opens with accept enabled.
			/// </summary>
			private void EditUserPlane()
			{
				var lastEntityInfo = JustAddedInfos.LastUserPlane;
				var userPlaneManager = haveSetEntities.PlaneManager;
				var proj = (avr!.Launcher as DipsMainWindowVM)!.Data!.CastTo<Project>();
				var associatedEntityInfo = userPlaneManager.GetAssociatedOriginal(lastEntityInfo);
				// The name validator scans every tracked user plane case-insensitively, including
				// the one being edited.
				var dialogVM = new UserPlaneDialogVM(associatedEntityInfo, proj.ReportingOrientationConvention, name => !proj.entityManager.UserPlanes.GetAllTrackedStates.Any(x => string.Equals(x.Value.Plane.ID, name, StringComparison.OrdinalIgnoreCase)), acceptEnabled: true);
				void handler(object? o, EventArgs e)
				{
					if (dialogVM.DialogResult) {
						// Unlike AddArbitraryPlane, quantity and weight here come from the dialog
						// instead of being fixed at 1.0.
						var entityInfo = new DipsAPI.PlaneEntityInfo
						{
							Color = dialogVM.EntityColor,
							Plane = new DipsAPI.Plane
							{
								ID = dialogVM.Name,
								Pole = dialogVM.PlaneOrientation.Bearing.ToAPI(),
								Quantity = dialogVM.Quantity,
								Weight = dialogVM.Weight
							}
						};
						// GetAssociatedOriginal is called again at close to find the proto
						// reference that the edited plane replaces.
						proj.entityManager.UserPlanes.Replace(userPlaneManager.GetAssociatedOriginal(lastEntityInfo).GetProtoReference(), ProtoReference<DipsAPI.PlaneEntityInfo>.Create(entityInfo)).Do();
					}
					dialogVM.Dispose();
					avr?.OperationManager?.SetIdleState();
				}
				dialogVM.Closing += handler;
				dialogLauncher.ShowDialog(dialogVM, show: false, synchronously: false);
			}
			#endregion UserPlane...
			#region Joint...
			private void EditJoint()
			{
			}
			#endregion Joint
		#endregion EditEntity
		#endregion Document
		#region Application
		#region NewDocumentStereonet2D
		private void NewDocumentStereonet2D()
        {

        }
        private bool CanNewDocumentStereonet2D()
        {
            return true;
        }
        #endregion NewDocumentStereonet2D
        #region NewAPD
        private void NewAPD()
        {

        }
        private bool CanNewAPD()
        {
            return true;
        }
        #endregion NewAPD
        #endregion Application
        #region Project
        #endregion Project
        #region Tools
        #region AutomaticClusterAnalysis
        #endregion AutomaticClusterAnalysis
        #region CreateCones...
        #endregion CreateCones...
        #region KEssentials...
        #endregion KEssentials...
        #region FailureProbability...
        #endregion FailureProbability...
        #region UserPlaneCalculator
        #endregion UserPlaneCalculator




        #endregion Tools
        #endregion RelayCommands
    }
}
