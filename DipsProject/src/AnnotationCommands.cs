/*
 * Builds the annotation command set for the active stereonet or rosette view: adding text, arrow,
 * shape, cone, trend line, pitch grid, angle and intersection tools, and editing, deleting or
 * copying a selected one. Most add commands follow one path: check for a Project, resolve the
 * view's ToolManager, start a named operation, put a temporary entity into Add mode, and wait for
 * its Added event. On success the entity switches to Edit mode and a dialog opens; OK appends a
 * ProtoReference to the matching ToolManager collection through Do(), and every outcome removes
 * the temp entity and returns the operation to idle. The constructor subscribes to selection
 * messages and caches the selected IVisibilityObject, which the edit, delete and copy commands
 * dispatch on by type. Whether a command is enabled depends on the idle state, on the type of the
 * active content view model and on that cached selection.
 */
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;
using System.Windows.Controls;
using System.Windows;
using System;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Collections.Generic;
using DipsProject.ViewModels;
using DipsProject.ViewModels.AnnotativeTools;
using LORRAVIA.IconLibrary;
using DipsAPI;
using AppAPI;
using DipsProject.ViewModels.EntityViewModels;

namespace DipsProject
{
	/// <summary>
	/// Holds RelayCommands for annotation related operations, such as adding annotation items like text or arrows.
	/// </summary>
	public sealed partial class AnnotationCommands : CommandList
    {
        #region FIELDS

        /// <summary>
        /// Dialog service passed in through the constructor. Every add and edit flow hands its
        /// dialog view model to it, so it must be set before any command runs.
        /// </summary>
        private IDialogLauncher dialogLauncher;

        /// <summary>
        /// Holds the last ActivePropertiesViewModelChangedMessage value cast to IVisibilityObject.
        /// It is null when the message carries null or some other type. IsToolEntitySelected reads
        /// it, and so do the Edit, Delete and Copy switches.
        /// </summary>
        private IVisibilityObject _selectedVisibilityObject;

        #endregion

        #region ICommand

        /// <summary>
        /// Creates the Add Tool commands.
        /// </summary>
        public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
        {
            // Each registration pairs a lookup key with a UICommandModel built from id, title,
            // short and long description, icon name and command. The key and the model's
            // identifier are the same string in every entry here. AddConeFixedAngleCommand is the
            // property that the RelayCommand generator creates from AddConeFixedAngle by appending
            // "Command".
            CommandManager.AddCommandToLookup
            (
                "AddConeFixedAngleCommand",
                new UICommandModel
                (
                "AddConeFixedAngleCommand",					//Unique identifier for command
                "Add Cone Tool (Fixed Angle)",                            //Title for command
                "Add a cone tool (enter angle and define center graphically)", //Short description
                "Add a cone tool to the current view",			//Long description
                DipsIconLibraryMap.ConeToolFixedCenter.Name,   //Icon        
                AddConeFixedAngleCommand               //Command
                ),
                lookup
            );


            // Fixed-center variant: the user types the cone center in a dialog and then sets the
            // angle graphically, which AddConeFixedCenter expresses as
            // eConeGraphicallyDefine.Angle.
            CommandManager.AddCommandToLookup
            (
                "AddConeFixedCenterCommand",
                new UICommandModel
                (
                "AddConeFixedCenterCommand",					//Unique identifier for command
                "Add Cone Tool (Fixed Center)",                            //Title for command
                "Add a cone tool (enter center and define angle graphically)", //Short description
                "Add a cone tool to the current view",			//Long description
                DipsIconLibraryMap.ConeToolFixedCenter.Name,   //Icon        
                AddConeFixedCenterCommand               //Command
                ),
                lookup
            );

            // Fully numeric variant: both center and angle come from one dialog and no graphical
            // step follows. Its command does not go through AddCone.
            CommandManager.AddCommandToLookup
            (
                "AddConeFixedCenterAndAngleCommand",
                new UICommandModel
                (
                "AddConeFixedCenterAndAngleCommand",					//Unique identifier for command
                "Add Cone Tool (Fixed Center and Angle)",                            //Title for command
                "Add a cone tool (enter center and angle)", //Short description
                "Add a cone tool to the current view",			//Long description
                DipsIconLibraryMap.GeomCone.Name,               //Icon        
                AddConeFixedCenterAndAngleCommand               //Command
                ),
                lookup
            );

            // Uses CanAddTool, so it is offered in rosette views as well as 2D stereonets. The
            // cone, pitch grid, measure angle and intersection commands use
            // CanAddStereonetOnlyTool instead.
            CommandManager.AddCommandToLookup
            (
                "AddTrendLineCommand",
                new UICommandModel
                (
                "AddTrendLineCommand",					//Unique identifier for command
                "Add Trend Line",                            //Title for command
                "Add a trend line",                     //Short description
                "Add a trend line tool to the current view",			//Long description
                DipsIconLibraryMap.TrendLine.Name,                  //Icon        
                AddTrendLineCommand               //Command
                ),
                lookup
            );

            // Pitch grid entry, written in the compact layout without per-argument comments; it is
            // limited to the 2D stereonet.
            CommandManager.AddCommandToLookup(
                "AddPitchGridCommand",
                new UICommandModel(
                    "AddPitchGridCommand",
                    "Add Pitch Grid",
                    "Add a pitch grid",
                    "Add a pitch grid tool to the current view",
                    DipsIconLibraryMap.PitchGrid.Name,
                    AddPitchGridCommand
                ),
                lookup
            );

            // The icon comes from the shared IconLibraryMap rather than DipsIconLibraryMap; both
            // are referenced through their Name.
            CommandManager.AddCommandToLookup(
                "AddMeasureAngleToolCommand",
                new UICommandModel(
                    "AddMeasureAngleToolCommand",
                    "Measure Angle",
                    "Add a measure angle tool",
                    "Add a measure angle tool",
                    IconLibraryMap.ToolAngle.Name,
                    AddMeasureAngleToolCommand
                ),
                lookup
            );

            // The generated command adds a line intersection calculator tool. Its dialog is also
            // given the project's reporting orientation convention.
            CommandManager.AddCommandToLookup(
                "AddLineFromTwoPlanesToolCommand",
                new UICommandModel(
                    "AddLineFromTwoPlanesToolCommand",
                    "Line Tool (2 Planes)",
                    "Add a line tool from two planes",
                    "Add a line tool from two planes",
                    DipsIconLibraryMap.IntersectLineFromTwoPlanes.Name,
                    AddLineFromTwoPlanesToolCommand
                ),
                lookup
            );

            // Counterpart of the entry above: the command adds a plane intersection calculator
            // tool, whose dialog also receives the reporting orientation convention.
            CommandManager.AddCommandToLookup(
                "AddPlaneFromTwoVectorsToolCommand",
                new UICommandModel(
                    "AddPlaneFromTwoVectorsToolCommand",
                    "Plane Tool (2 Vectors)",
                    "Add a plane tool from two vectors",
                    "Add a plane tool from two vectors",
                    DipsIconLibraryMap.IntersectPlaneFromTwoVectors.Name,
                    AddPlaneFromTwoVectorsToolCommand
                ),
                lookup
            );

            // The plain drawing tools, from text through ellipse, all use CanAddTool and so work
            // in both the stereonet and the rosette view.
            CommandManager.AddCommandToLookup
            (
                "AddTextToolCommand",
                new UICommandModel(
                    "AddTextToolCommand",                       //Unique identifier for command
                    "Text Tool",                                //Title for command
                    "Add a text tool",                          //Short description
                    "Add a text tool",                          //Long description
                    IconLibraryMap.ToolText.Name,               //Icon        
                    AddTextToolCommand                          //Command
                ),
                lookup
            );

            // Arrow entry. Its add flow passes the ToolManager's ProjectionMode to the dialog, as
            // the text and line flows do.
            CommandManager.AddCommandToLookup
            (
                "AddArrowToolCommand",
                new UICommandModel(
                    "AddArrowToolCommand",                      //Unique identifier for command
                    "Arrow Tool",                               //Title for command
                    "Add an arrow tool",                        //Short description
                    "Add an arrow tool",                        //Long description
                    IconLibraryMap.ToolArrow.Name,              //Icon        
                    AddArrowToolCommand                         //Command
                ),
                lookup
            );

            // Line entry, gated by CanAddTool. Its add flow appends to ToolManager.LineTools on
            // OK.
            CommandManager.AddCommandToLookup
            (
                "AddLineToolCommand",
                new UICommandModel(
                    "AddLineToolCommand",                      //Unique identifier for command
                    "Line Tool",                               //Title for command
                    "Add a line tool",                         //Short description
                    "Add a line tool",                         //Long description
                    IconLibraryMap.ToolLine.Name,              //Icon        
                    AddLineToolCommand                         //Command
                ),
                lookup
            );

            // Polyline entry. Unlike the text, arrow and line dialogs, its dialog gets only the
            // temp entity and no projection mode.
            CommandManager.AddCommandToLookup
            (
                "AddPolylineToolCommand",
                new UICommandModel(
                    "AddPolylineToolCommand",                   //Unique identifier for command
                    "Polyline Tool",                            //Title for command
                    "Add a polyline tool",                      //Short description
                    "Add a polyline tool",                      //Long description
                    IconLibraryMap.ToolPolyline.Name,           //Icon        
                    AddPolylineToolCommand                      //Command
                ),
                lookup
            );

            // Polygon entry. Its add flow has the same shape as the polyline one and appends to
            // PolygonTools.
            CommandManager.AddCommandToLookup
            (
                "AddPolygonToolCommand",
                new UICommandModel(
                    "AddPolygonToolCommand",                   //Unique identifier for command
                    "Polygon Tool",                            //Title for command
                    "Add a polygon tool",                      //Short description
                    "Add a polygon tool",                      //Long description
                    IconLibraryMap.ToolPolygon.Name,           //Icon        
                    AddPolygonToolCommand                      //Command
                ),
                lookup
            );

            // Rectangle entry. Its add flow appends to RectangleTools when the dialog closes with
            // OK.
            CommandManager.AddCommandToLookup
            (
                "AddRectangleToolCommand",
                new UICommandModel(
                    "AddRectangleToolCommand",                  //Unique identifier for command
                    "Rectangle Tool",                           //Title for command
                    "Add a rectangle tool",                     //Short description
                    "Add a rectangle tool",                     //Long description
                    IconLibraryMap.ToolRectangle.Name,          //Icon        
                    AddRectangleToolCommand                     //Command
                ),
                lookup
            );

            // Ellipse entry, the last of the add commands registered here.
            CommandManager.AddCommandToLookup
            (
                "AddEllipseToolCommand",
                new UICommandModel(
                    "AddEllipseToolCommand",                    //Unique identifier for command
                    "Ellipse Tool",                             //Title for command
                    "Add an ellipse tool",                      //Short description
                    "Add an ellipse tool",                      //Long description
                    IconLibraryMap.ToolEllipse.Name,            //Icon        
                    AddEllipseToolCommand                       //Command
                ),
                lookup
            );

            // The three project-tree commands from here on act on the cached selection, not on the
            // active view. They are re-queried each time a selection message arrives.
            CommandManager.AddCommandToLookup
			(
				"EditToolCommand",
				new UICommandModel(
					"EditToolCommand",                          //Unique identifier for command
					"Edit Tool",                                //Title for command
					"Edit tool",                                //Short description
					"Edit tool",                                //Long description
                    IconLibraryMap.EditTool.Name,               //Icon        
                    EditToolCommand                             //Command
				),
				lookup
			);

            // Delete entry. DeleteTool forwards to the selected entity's own DeleteCommand.
            CommandManager.AddCommandToLookup
			(
				"DeleteToolCommand",
				new UICommandModel(
					"DeleteToolCommand",                        //Unique identifier for command
					"Delete Tool",                              //Title for command
					"Delete tool",                              //Short description
					"Delete tool",                              //Long description
                    IconLibraryMap.ToolDelete.Name,             //Icon        
                    DeleteToolCommand                           //Command
				),
				lookup
			);

            // Copy entry, shown with the general file-copy icon. CopyTool forwards to the entity's
            // CopyToolCommand.
            CommandManager.AddCommandToLookup
			(
				"CopyToolCommand",
				new UICommandModel(
					"CopyToolCommand",                          //Unique identifier for command
					"Copy Tool",                                //Title for command
					"Copy tool",                                //Short description
					"Copy tool",                                //Long description
                    IconLibraryMap.FileCopy.Name,               //Icon        
                    CopyToolCommand                             //Command
				),
				lookup
			);
        }

        #endregion

        #region INIT

        /// <summary>
        /// Constructs a new instance of the AnnotationCommands class.
        /// </summary>
        public AnnotationCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher) : base(avr)
        {
            // Stored for later dialog calls; the base constructor has already received avr.
            this.dialogLauncher = dialogLauncher;

            // WeakReferenceMessenger holds this recipient weakly, so the registration does not
            // keep the instance alive. The lambda ignores the recipient argument r and forwards
            // only the message.
            WeakReferenceMessenger.Default.Register<ActivePropertiesViewModelChangedMessage>(this, (r, m) =>
            {
                OnActivePropertiesViewModelChangedMessage(m);
            });
        }

        #endregion

        #region MESSAGES
        /// <summary>
        /// A non-IVisibilityObject value, including null, sets the cache to null.
        /// IsToolEntitySelected then returns false, which disables Edit, Delete and Copy.
        /// </summary>
        private void OnActivePropertiesViewModelChangedMessage(ActivePropertiesViewModelChangedMessage m)
        {
            // Only annotations are IVisibilityObjects
            _selectedVisibilityObject = m.Value as IVisibilityObject;

            // Update relevant commands
            EditToolCommand.NotifyCanExecuteChanged();
            // Bound controls re-query IsToolEntitySelected only when CanExecuteChanged is raised.
            // Without these calls they would keep the enabled state from the previous selection.
            DeleteToolCommand.NotifyCanExecuteChanged();
            CopyToolCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region ADD COMMANDS

        /// <summary>
        /// Determines if tool add functionality is supported in the current uc
        /// </summary>
        /// <returns>True if an annotation add is allowed based on the UC, otherwise false.</returns>
        public bool CanAddTool()
        {
            // Returns false unless IsIdleState reports idle. The add flows set an operation when
            // they start and call SetIdleState when they end, so this gate pairs with that cycle.
            if (!IsIdleState())
                return false;

            // With no active view or content view model, the null-conditional chain yields null,
            // both type tests fail and the result is false. For example, a rosette view gives true
            // here but false in CanAddStereonetOnlyTool.
            return avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel ||
                   avr?.ActiveDocumentView?.ContentViewModel is DipsRosetteUCViewModel;
        }

        /// <summary>
        /// Determines if tool add functionality supported only in the 2D stereonet
        /// </summary>
        /// <returns>True if an annotation add is allowed based on the UC, otherwise false.</returns>
        public bool CanAddStereonetOnlyTool()
        {
            if (!IsIdleState())
                return false;

            // Only DipsStereonet2DUCViewModel qualifies; a rosette or any other content view
            // returns false.
            return avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel;
        }

        /// <summary>
        /// Determines if an tool entity in project tree is selected.
        /// </summary>
        /// <returns>True if an annotation in proj tree is selected, otherwise false.</returns>
        public bool IsToolEntitySelected()
        {
            // Same idle gate as the add checks, so the edit, delete and copy commands are disabled
            // while an add or edit operation is running.
            if (!IsIdleState())
                return false;

            // Accepts thirteen concrete entity types and returns false for null. The same thirteen
            // types appear as cases in EditTool, DeleteTool and CopyTool, whose default branch
            // throws NotImplementedException.
            return _selectedVisibilityObject is TextToolEntity ||
                    _selectedVisibilityObject is ArrowToolEntity ||
                    _selectedVisibilityObject is LineToolEntity ||
                    _selectedVisibilityObject is RectangleToolEntity ||
                    _selectedVisibilityObject is EllipseToolEntity ||
                    _selectedVisibilityObject is PolylineToolEntity ||
                    _selectedVisibilityObject is PolygonToolEntity ||
                    _selectedVisibilityObject is ConeToolEntity ||
                    _selectedVisibilityObject is TrendLineToolEntity ||
                    _selectedVisibilityObject is PitchGridToolEntity ||
                    _selectedVisibilityObject is MeasureAngleToolEntity ||
                    _selectedVisibilityObject is PlaneIntersectionCalculatorToolEntity ||
                    _selectedVisibilityObject is LineIntersectionCalculatorToolEntity;
        }


        /// <summary>
        /// Fixed angle: the dialog supplies the cone angle and the center is then placed
        /// graphically, hence eConeGraphicallyDefine.Center.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddConeFixedAngle()
        {
            AddCone(TempConeToolEntity.eConeGraphicallyDefine.Center);
        }

        /// <summary>
        /// Fixed center: the dialog supplies trend and plunge for the center and the angle is then
        /// defined graphically, hence eConeGraphicallyDefine.Angle.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddConeFixedCenter()
        {
            AddCone(TempConeToolEntity.eConeGraphicallyDefine.Angle);
        }

        /// <summary>
        /// Single-dialog path: center and angle are both entered, and on OK the cone is appended
        /// without any graphical stage.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddConeFixedCenterAndAngle()
        {
            // Without an active Project the command returns before any operation starts, so the
            // idle state is left untouched.
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            // Resolved before the operation is set. GetToolManagerFromActiveView throws
            // InvalidOperationException if the content is neither a stereonet nor a rosette.
            ToolManager currentToolManager = GetToolManagerFromActiveView();

            // Marks a non-idle operation. The Closing handler is the only place in this flow that
            // calls SetIdleState, so every dialog outcome must pass through it.
            avr?.OperationManager?.SetOperation(new Operation("Add cone tool"));

            // Unlike AddCone, the temp entity is built directly and is not registered with the
            // ToolManager, so no RemoveTempConeTool call follows. Mode None means nothing is to be
            // defined graphically.
            TempConeToolEntity tempToolEntity = new TempConeToolEntity(proj.DefaultDataFactory.GetDefault<ConeToolEntityInfo>(), TempConeToolEntity.eConeGraphicallyDefine.None);
            // Both flags are true, the same as the second-stage dialog in AddCone. In the first
            // AddCone dialog exactly one flag is true for each mode.
            ConeDialogVM dialogVM = new ConeDialogVM(tempToolEntity, true, true);
            // Runs once when the dialog closes, on either OK or Cancel, and carries the commit,
            // disposal and idle reset.
            dialogVM.Closing += (o, e) =>
            {
                // Leaves any special entity mode whatever the result, before the commit is
                // decided.
                tempToolEntity.EntityMode = eEntityMode.Idle;

                if (dialogVM.DialogResult)
                {
                    // Builds a ProtoReference from the dialog's model and appends it to ConeTools;
                    // Do() executes the change. Cancel appends nothing.
                    currentToolManager.ConeTools.Append(ProtoReference<ConeToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                }

                // The dialog view model is disposed on both outcomes, after its model has been
                // read.
                dialogVM.Dispose();

                // Returns the operation manager to idle, which reopens the gates of all commands.
                avr?.OperationManager?.SetIdleState();
            };

            // The first boolean is true here and for the first AddCone dialog, but false for every
            // second-stage and edit dialog below. The arguments pass straight to the launcher.
            dialogLauncher.ShowDialog(dialogVM, true, false);
        }


        /// <summary>
        /// Generic function to ask user for fixed info then allow for the graphical addition of tool.
        /// </summary>
        /// <param name="graphicalGraphicallyDefine"> Indicates what axis will be defined graphically after the fixed one was put in the dialog</param>
        private void AddCone(TempConeToolEntity.eConeGraphicallyDefine graphicalGraphicallyDefine)
        {
            // Same project guard as the other add commands; no operation is started without a
            // Project.
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            // This manager is captured by both closures below, so the temp cone is removed from
            // the same manager it was added to, even if the active view changes meanwhile.
            ToolManager currentToolManager = GetToolManagerFromActiveView();

            // The operation stays active across both dialogs and the graphical step, until one of
            // the exit paths calls SetIdleState.
            avr?.OperationManager?.SetOperation(new Operation("Add cone tool"));

            // The temp cone is registered with the ToolManager and seeded with project defaults.
            // Each exit path below therefore calls RemoveTempConeTool.
            TempConeToolEntity tempToolEntity = currentToolManager.AddTempConeTool(proj.DefaultDataFactory.GetDefault<ConeToolEntityInfo>(), graphicalGraphicallyDefine);
            // The flags come from the mode. Angle gives (true, false) and Center gives (false,
            // true). None would give (false, false), though neither command passes None here.
            ConeDialogVM dialogVM = new ConeDialogVM(tempToolEntity, graphicalGraphicallyDefine == TempConeToolEntity.eConeGraphicallyDefine.Angle, graphicalGraphicallyDefine == TempConeToolEntity.eConeGraphicallyDefine.Center);

            // First-dialog handler. OK copies the typed values into the temp cone and starts the
            // graphical step; Cancel removes the cone and ends the operation.
            dialogVM.Closing += (o, e) =>
            {
                if (dialogVM.DialogResult)
                {
                    // Copies only the fixed values into the temp cone's model. Center mode takes
                    // the typed cone angle, Angle mode takes the typed trend and plunge, and None
                    // takes both.
                    switch (graphicalGraphicallyDefine)
                    {
                        // Handles None the same way as the single-dialog path would: center and
                        // angle are both taken from the dialog.
                        case TempConeToolEntity.eConeGraphicallyDefine.None:
                            tempToolEntity.Model.Cone.Center = new()
                            {
                                Trend = dialogVM.CenterTrendAngleVM.GetModel(),
                                Plunge = dialogVM.CenterPlungeAngleVM.GetModel()
                            };
                            tempToolEntity.Model.Cone.ConeAngle = dialogVM.ConeAngleVM.GetModel();                            
                            break;
                        // The center will be placed graphically, so only the typed cone angle is
                        // stored now.
                        case TempConeToolEntity.eConeGraphicallyDefine.Center:
                            tempToolEntity.Model.Cone.ConeAngle = dialogVM.ConeAngleVM.GetModel();
                            break;
                        // The angle will be defined graphically, so only the typed center is
                        // stored now.
                        case TempConeToolEntity.eConeGraphicallyDefine.Angle:
                            tempToolEntity.Model.Cone.Center = new()
                            {
                                Trend = dialogVM.CenterTrendAngleVM.GetModel(),
                                Plunge = dialogVM.CenterPlungeAngleVM.GetModel()
                            };
                            break;
                        // Reached only for an eConeGraphicallyDefine value that has no case above.
                        default:
                            throw new NotImplementedException();
                    }

                    // Add mode starts the graphical stage, and the flow continues in the Added
                    // handler. The operation is deliberately left active here.
                    tempToolEntity.EntityMode = eEntityMode.Add;
                    // Disposed after the model values have been copied out, since those values are
                    // read from the dialog's angle view models.
                    dialogVM.Dispose();
                }
                else
                {
                    // Cancel path: the temp cone is removed right away instead of waiting for the
                    // graphical step.
                    currentToolManager.RemoveTempConeTool(tempToolEntity);
                    // Signals failure to any Added subscribers, so anything waiting on this entity
                    // learns the add did not happen.
                    tempToolEntity.Added?.Invoke(false);
                    dialogVM.Dispose();
                    // Ends the operation on cancel. Because no graphical stage started, nothing
                    // else will reset the idle state.
                    avr?.OperationManager?.SetIdleState();
                }
            };

            // The first dialog is opened here, and the Added subscription below is attached after
            // ShowDialog returns.
            dialogLauncher.ShowDialog(dialogVM, true, false);

            // Handle temp tool
            tempToolEntity.Added += (bool success) =>
            {
                // On failure the temp cone is removed and the operation reset; no second dialog
                // opens.
                if (!success)
                {
                    currentToolManager.RemoveTempConeTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                // Edit mode keeps the placed cone editable while the confirmation dialog is open.
                tempToolEntity.EntityMode = eEntityMode.Edit;

                // Both inputs are shown, so the user can correct the value that was just set
                // graphically before committing.
                ConeDialogVM dialogVM2 = new ConeDialogVM(tempToolEntity, true, true);

                dialogVM2.Closing += (o, e) =>
                {
                    // Set to Idle first, so the temp entity leaves Edit mode before it is removed
                    // below.
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM2.DialogResult)
                    {
                        // Only an OK here persists a cone: the dialog's model is appended to
                        // ConeTools as a new ProtoReference.
                        currentToolManager.ConeTools.Append(ProtoReference<ConeToolEntityInfo>.Create(dialogVM2.GetModel())).Do();
                    }

                    // The temp cone is removed on both outcomes; only the appended reference
                    // remains in the ToolManager.
                    currentToolManager.RemoveTempConeTool(tempToolEntity);

                    dialogVM2.Dispose();

                    // Final idle reset for the two-dialog cone flow.
                    avr?.OperationManager?.SetIdleState();
                };

                // The second-stage dialog is opened with false as its first flag, unlike the first
                // dialog.
                dialogLauncher.ShowDialog(dialogVM2, false, false);
            };
        }


        /// <summary>
        /// The template shared by the remaining add commands starts here. There is no first dialog:
        /// the temp entity goes straight into Add mode, and a dialog opens only after Added(true).
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddTrendLine()
        {
            // Returns without effect when the active document has no Project.
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            // Starts the operation that every branch of the Added handler eventually ends with
            // SetIdleState.
            avr?.OperationManager?.SetOperation(new Operation("Add trend line tool"));

            // Registered with the ToolManager and seeded from the project's default
            // TrendLineToolEntityInfo via DefaultDataFactory.
            TempTrendLineToolEntity tempToolEntity = currentToolManager.AddTempTrendLineTool(proj.DefaultDataFactory.GetDefault<TrendLineToolEntityInfo>());
            // Add mode is set before the Added subscription, so the view can begin the interactive
            // placement at once.
            tempToolEntity.EntityMode = eEntityMode.Add;

            // The Added result decides the outcome: false aborts placement, true opens the
            // property dialog.
            tempToolEntity.Added += (bool success) =>
            {
                // Aborted placement removes the temp tool and resets the operation; nothing is
                // appended.
                if (!success)
                {
                    currentToolManager.RemoveTempTrendLineTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                // After placement the temp tool moves to Edit mode while its dialog is open.
                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The dialog edits the temp entity directly; GetModel later returns the state to
                // store.
                TrendLineDialogVM dialogVM = new TrendLineDialogVM(tempToolEntity);

                dialogVM.Closing += (o, e) =>
                {
                    // Set to Idle first, so the temp entity leaves Edit mode before it is removed
                    // below.
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends a new reference built from the dialog model to TrendLineTools
                        // and executes it with Do().
                        currentToolManager.TrendLineTools.Append(ProtoReference<TrendLineToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp tool is removed on both OK and Cancel, so it never remains in the
                    // manager after the dialog.
                    currentToolManager.RemoveTempTrendLineTool(tempToolEntity);

                    // The dialog view model is disposed after its model has been consumed.
                    dialogVM.Dispose();

                    // Ends the add operation on both OK and Cancel.
                    avr?.OperationManager?.SetIdleState();
                };

                // The property dialog is opened with false as its first flag, like every
                // post-placement dialog.
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Same template as AddTrendLine, but limited to the 2D stereonet by
        /// CanAddStereonetOnlyTool.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddPitchGrid()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add pitch grid tool"));

            // The temp pitch grid is seeded from the project's default PitchGridToolEntityInfo.
            TempPitchGridToolEntity tempToolEntity = currentToolManager.AddTempPitchGridTool(proj.DefaultDataFactory.GetDefault<PitchGridToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp grid is removed and the operation reset.
                    currentToolManager.RemoveTempPitchGridTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                PitchGridDialogVM dialogVM = new PitchGridDialogVM(tempToolEntity);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends the dialog's model to PitchGridTools through a new
                        // ProtoReference.
                        currentToolManager.PitchGridTools.Append(ProtoReference<PitchGridToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp grid is cleared on both outcomes.
                    currentToolManager.RemoveTempPitchGridTool(tempToolEntity);

                    dialogVM.Dispose();

                    avr?.OperationManager?.SetIdleState();
                };

                // The pitch grid dialog is shown after a successful placement only.
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddMeasureAngleTool()
        {
            // Unlike the shorter form above, the project is read into a local first, and the
            // pattern then binds it as the typed Project p.
            var proj = avr?.ActiveDocumentView?.Project;
            if (proj is not Project p)
                return;            

            // Resolved once; both closures below use this same manager.
            ToolManager currentToolManager = GetToolManagerFromActiveView();            

            avr?.OperationManager?.SetOperation(new Operation("Add trend line tool"));

            // The temp measure-angle tool is seeded from the project's default
            // MeasureAngleToolEntityInfo.
            TempMeasureAngleToolEntity tempToolEntity = currentToolManager.AddTempMeasureAngleTool(p.DefaultDataFactory.GetDefault<MeasureAngleToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp tool is removed and the operation reset.
                    currentToolManager.RemoveTempMeasureAngleTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The dialog also receives the project's ReportingOrientationConvention, which the
                // drawing-shape dialogs do not get.
                MeasureAngleDialogVM dialogVM = new MeasureAngleDialogVM(tempToolEntity, p.ReportingOrientationConvention);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends the measured tool to MeasureAngleTools.
                        currentToolManager.MeasureAngleTools.Append(ProtoReference<MeasureAngleToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp tool is removed on both outcomes, so only the appended copy
                    // remains.
                    currentToolManager.RemoveTempMeasureAngleTool(tempToolEntity);

                    dialogVM.Dispose();

                    avr?.OperationManager?.SetIdleState();
                };

                // The measure-angle dialog is shown after placement succeeds.
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Places a line intersection calculator, following the same template as AddTrendLine and
        /// stereonet-only.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddLineFromTwoPlanesTool()
        {
            var proj = avr?.ActiveDocumentView?.Project;
            if (proj is not Project p)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add line intersection calculator tool"));

            // Seeded from the default LineIntersectionCalculatorToolEntityInfo of the project.
            TempLineIntersectionCalculatorToolEntity tempToolEntity = currentToolManager.AddTempLineIntersectionCalculatorTool(p.DefaultDataFactory.GetDefault<LineIntersectionCalculatorToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp calculator is removed and the operation returned
                    // to idle.
                    currentToolManager.RemoveTempLineIntersectionCalculatorTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The dialog gets the temp entity and the project's reporting orientation
                // convention.
                LineIntersectionCalculatorDialogVM dialogVM = new LineIntersectionCalculatorDialogVM(tempToolEntity, p.ReportingOrientationConvention);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to LineIntersectionCalculatorTools.
                        currentToolManager.LineIntersectionCalculatorTools.Append(ProtoReference<LineIntersectionCalculatorToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp calculator is removed whether or not a reference was appended.
                    currentToolManager.RemoveTempLineIntersectionCalculatorTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                // The calculator dialog is opened after a successful placement.
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Places a plane intersection calculator; mirrors AddLineFromTwoPlanesTool with the plane
        /// types.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddStereonetOnlyTool))]
        private void AddPlaneFromTwoVectorsTool()
        {
            var proj = avr?.ActiveDocumentView?.Project;
            if (proj is not Project p)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add plane intersection calculator tool"));

            // Seeded from the default PlaneIntersectionCalculatorToolEntityInfo.
            TempPlaneIntersectionCalculatorToolEntity tempToolEntity = currentToolManager.AddTempPlaneIntersectionCalculatorTool(p.DefaultDataFactory.GetDefault<PlaneIntersectionCalculatorToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp plane calculator is removed and the operation
                    // reset.
                    currentToolManager.RemoveTempPlaneIntersectionCalculatorTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // This dialog type also serves EditPlaneFromTwoVectorsTool below, with the same
                // two arguments.
                PlaneLineIntersectionCalculatorDialogVM dialogVM = new PlaneLineIntersectionCalculatorDialogVM(tempToolEntity, p.ReportingOrientationConvention);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to PlaneIntersectionCalculatorTools.
                        currentToolManager.PlaneIntersectionCalculatorTools.Append(ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp calculator is removed on both outcomes.
                    currentToolManager.RemoveTempPlaneIntersectionCalculatorTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                // The plane calculator dialog is shown once placement succeeds.
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        #endregion

        #region PROJECT TREE COMMANDS

        /// <summary>
        /// Opens the editing dialog to modify the selected annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsToolEntitySelected))]
        private void EditTool()
        {
            //Use pattern matching to select the correct edit tool command
            switch (_selectedVisibilityObject)
            {
                // Each case forwards to the selected entity's own EditToolCommand with a null
                // parameter, so this class only dispatches by type.
                case TextToolEntity textToolEntity:
                    textToolEntity.EditToolCommand.Execute(null);
                    break;
                case ArrowToolEntity arrowToolEntity:
                    arrowToolEntity.EditToolCommand.Execute(null);
                    break;
                case LineToolEntity lineToolEntity:
                    lineToolEntity.EditToolCommand.Execute(null);
                    break;
                case ConeToolEntity coneToolEntity:
                    coneToolEntity.EditToolCommand.Execute(null);
                    break;
                case TrendLineToolEntity trendLineToolEntity:
                    trendLineToolEntity.EditToolCommand.Execute(null);
                    break;
                case PitchGridToolEntity pitchGridToolEntity:
                    pitchGridToolEntity.EditToolCommand.Execute(null);
                    break;
                case RectangleToolEntity rectToolEntity:
                    rectToolEntity.EditToolCommand.Execute(null);
                    break;
                case EllipseToolEntity ellipseToolEntity:
                    ellipseToolEntity.EditToolCommand.Execute(null);
                    break;
                case PolylineToolEntity polyToolEntity:
                    polyToolEntity.EditToolCommand.Execute(null);
                    break;
                case PolygonToolEntity polygonToolEntity:
                    polygonToolEntity.EditToolCommand.Execute(null);
                    break;
                case MeasureAngleToolEntity measureAngleToolEntity:
                    measureAngleToolEntity.EditToolCommand.Execute(null);
                    break;
                case PlaneIntersectionCalculatorToolEntity planeCalcEntity:
                    planeCalcEntity.EditToolCommand.Execute(null);
                    break;
                case LineIntersectionCalculatorToolEntity lineCalcEntity:
                    lineCalcEntity.EditToolCommand.Execute(null);
                    break;
                // Thrown when the selection is null or not one of the listed types. The CanExecute
                // gate normally prevents that, because IsToolEntitySelected accepts exactly these
                // thirteen types.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Edits an existing plane calculator through a temp copy. The copy is seeded from the
        /// entity's current Tool and edited in a dialog; on OK the result is written back with
        /// SetState on the entity's TrackableSetItem.
        /// </summary>
        private void EditPlaneFromTwoVectorsTool(PlaneIntersectionCalculatorToolEntity planeIntersectionCalculatorToolEntity, Project proj, ToolManager currentToolManager)
        {
            // Starts a named edit operation that the Closing handler ends with SetIdleState.
            avr?.OperationManager?.SetOperation(new Operation("Edit plane calculator tool"));

            // IsEditing stays true for the whole dialog and is cleared in the Closing handler on
            // both OK and Cancel.
            planeIntersectionCalculatorToolEntity.IsEditing = true;

            // Seeded from the existing tool rather than project defaults, so the dialog opens with
            // the current values.
            TempPlaneIntersectionCalculatorToolEntity tempToolEntity = currentToolManager.AddTempPlaneIntersectionCalculatorTool(planeIntersectionCalculatorToolEntity.Tool);
            // Starts directly in Edit mode; editing has no graphical Add stage and no Added
            // handler.
            tempToolEntity.EntityMode = eEntityMode.Edit;

            // Same dialog type as the add flow, given the project's reporting orientation
            // convention.
            PlaneLineIntersectionCalculatorDialogVM dialogVM = new PlaneLineIntersectionCalculatorDialogVM(tempToolEntity, proj.ReportingOrientationConvention);

            dialogVM.Closing += (o, e) =>
            {
                // Set to Idle first, so the temp entity leaves Edit mode before it is removed
                // below.
                tempToolEntity.EntityMode = eEntityMode.Idle;

                if (dialogVM.DialogResult)
                {
                    // Overwrites the existing item's state instead of appending a new reference as
                    // the add flows do; Do() executes the change.
                    planeIntersectionCalculatorToolEntity.TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                }

                // The temp copy is discarded on both outcomes, and the original entity is then
                // released from editing.
                currentToolManager.RemoveTempPlaneIntersectionCalculatorTool(tempToolEntity);
                planeIntersectionCalculatorToolEntity.IsEditing = false;
                dialogVM.Dispose();
                // Ends the edit operation.
                avr?.OperationManager?.SetIdleState();
            };

            dialogLauncher.ShowDialog(dialogVM, false, false);
        }

        /// <summary>
        /// Line-calculator counterpart of EditPlaneFromTwoVectorsTool, with the same temp-copy,
        /// SetState and cleanup order.
        /// </summary>
        private void EditIntersectionFromTwoPlanesTool(LineIntersectionCalculatorToolEntity lineIntersectionCalculatorToolEntity, Project proj, ToolManager currentToolManager)
        {
            avr?.OperationManager?.SetOperation(new Operation("Edit intersection calculator tool"));

            lineIntersectionCalculatorToolEntity.IsEditing = true;

            // The temp copy is seeded from the existing line calculator's Tool.
            TempLineIntersectionCalculatorToolEntity tempToolEntity = currentToolManager.AddTempLineIntersectionCalculatorTool(lineIntersectionCalculatorToolEntity.Tool);
            tempToolEntity.EntityMode = eEntityMode.Edit;

            LineIntersectionCalculatorDialogVM dialogVM = new LineIntersectionCalculatorDialogVM(tempToolEntity, proj.ReportingOrientationConvention);

            dialogVM.Closing += (o, e) =>
            {
                tempToolEntity.EntityMode = eEntityMode.Idle;

                if (dialogVM.DialogResult)
                {
                    // OK writes the dialog's model back into the existing entity through its
                    // TrackableSetItem.
                    lineIntersectionCalculatorToolEntity.TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                }

                currentToolManager.RemoveTempLineIntersectionCalculatorTool(tempToolEntity);
                // IsEditing is cleared after the temp copy has been removed, on both OK and
                // Cancel.
                lineIntersectionCalculatorToolEntity.IsEditing = false;
                dialogVM.Dispose();
                avr?.OperationManager?.SetIdleState();
            };

            // The edit dialog is opened with false as its first flag, like the other
            // post-placement dialogs.
            dialogLauncher.ShowDialog(dialogVM, false, false);
        }

        /// <summary>
        /// Deletes the selected annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsToolEntitySelected))]
        private void DeleteTool()
        {
            //Use pattern matching to select the correct delete tool command
            switch (_selectedVisibilityObject)
            {
                // Each case runs the entity's own DeleteCommand with a null parameter; the removal
                // happens inside that command.
                case TextToolEntity textToolEntity:
                    textToolEntity.DeleteCommand.Execute(null);
                    break;
                case ArrowToolEntity arrowToolEntity:
                    arrowToolEntity.DeleteCommand.Execute(null);
                    break;
                case LineToolEntity lineToolEntity:
                    lineToolEntity.DeleteCommand.Execute(null);
                    break;
                case ConeToolEntity coneToolEntity:
                    coneToolEntity.DeleteCommand.Execute(null);
                    break;
                case TrendLineToolEntity trendLineToolEntity:
                    trendLineToolEntity.DeleteCommand.Execute(null);
                    break;
                case PitchGridToolEntity pitchGridToolEntity:
                    pitchGridToolEntity.DeleteCommand.Execute(null);
                    break;
                case RectangleToolEntity rectToolEntity:
                    rectToolEntity.DeleteCommand.Execute(null);
                    break;
                case EllipseToolEntity ellipseToolEntity:
                    ellipseToolEntity.DeleteCommand.Execute(null);
                    break;
                case PolylineToolEntity polyToolEntity:
                    polyToolEntity.DeleteCommand.Execute(null);
                    break;
                case PolygonToolEntity polygonToolEntity:
                    polygonToolEntity.DeleteCommand.Execute(null);
                    break;
                case MeasureAngleToolEntity measureAngleToolEntity:
                    measureAngleToolEntity.DeleteCommand.Execute(null);
                    break;
                case PlaneIntersectionCalculatorToolEntity planeCalcEntity:
                    planeCalcEntity.DeleteCommand.Execute(null);
                    break;
                case LineIntersectionCalculatorToolEntity lineCalcEntity:
                    lineCalcEntity.DeleteCommand.Execute(null);
                    break;
                // Thrown for a null or unlisted selection; the case list matches the types that
                // IsToolEntitySelected accepts.
                default:
                    throw new NotImplementedException();
            }
        }

        [RelayCommand(CanExecute = nameof(IsToolEntitySelected))]
        private void CopyTool()
        {
            //Use pattern matching to select the correct copy tool command
            switch (_selectedVisibilityObject)
            {
                // Each case runs the entity's CopyToolCommand with a null parameter.
                case TextToolEntity textToolEntity:
                    textToolEntity.CopyToolCommand.Execute(null);
                    break;
                case ArrowToolEntity arrowToolEntity:
                    arrowToolEntity.CopyToolCommand.Execute(null);
                    break;
                case LineToolEntity lineToolEntity:
                    lineToolEntity.CopyToolCommand.Execute(null);
                    break;
                case ConeToolEntity coneToolEntity:
                    coneToolEntity.CopyToolCommand.Execute(null);
                    break;
                case TrendLineToolEntity trendLineToolEntity:
                    trendLineToolEntity.CopyToolCommand.Execute(null);
                    break;
                case PitchGridToolEntity pitchGridToolEntity:
                    pitchGridToolEntity.CopyToolCommand.Execute(null);
                    break;
                case RectangleToolEntity rectToolEntity:
                    rectToolEntity.CopyToolCommand.Execute(null);
                    break;
                case EllipseToolEntity ellipseToolEntity:
                    ellipseToolEntity.CopyToolCommand.Execute(null);
                    break;
                case PolylineToolEntity polyToolEntity:
                    polyToolEntity.CopyToolCommand.Execute(null);
                    break;
                case PolygonToolEntity polygonToolEntity:
                    polygonToolEntity.CopyToolCommand.Execute(null);
                    break;
                case MeasureAngleToolEntity measureAngleToolEntity:
                    measureAngleToolEntity.CopyToolCommand.Execute(null);
                    break;
                case PlaneIntersectionCalculatorToolEntity planeCalcEntity:
                    planeCalcEntity.CopyToolCommand.Execute(null);
                    break;
                case LineIntersectionCalculatorToolEntity lineCalcEntity:
                    lineCalcEntity.CopyToolCommand.Execute(null);
                    break;
                // Thrown for a null or unlisted selection. A new entity type must be added here
                // and in the other two switches as well as in IsToolEntitySelected.
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion

        #region ADDING NEW ANNOTATION ENTITIES

        /// <summary>
        /// Initiates the addition of a new text annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddTextTool()
        {
            // Same project guard as the other add commands.
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add text tool"));

            // The temp text tool is seeded from the project's default TextToolEntityInfo and
            // placed in Add mode right after.
            TempTextToolEntity tempToolEntity = currentToolManager.AddTempTextTool(proj.DefaultDataFactory.GetDefault<TextToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp text is removed and the operation reset.
                    currentToolManager.RemoveTempTextTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                AutogeneratedTextVM autogenVM = new AutogeneratedTextVM(proj.AutogeneratedTextManager);
                // Also receives the ToolManager's ProjectionMode, as the arrow and line dialogs
                // do.
                TextToolDialogVM dialogVM = new TextToolDialogVM(tempToolEntity, autogenVM, currentToolManager.ProjectionMode);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends the text tool's model to TextTools.
                        currentToolManager.TextTools.Append(ProtoReference<TextToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp text is removed on both outcomes.
                    currentToolManager.RemoveTempTextTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                // The text dialog is opened after placement succeeds.
                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Initiates the addition of a new arrow annotations item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddArrowTool()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add arrow tool"));

            // The temp arrow is seeded from the default ArrowToolEntityInfo.
            TempArrowToolEntity tempToolEntity = currentToolManager.AddTempArrowTool(proj.DefaultDataFactory.GetDefault<ArrowToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp arrow is removed and the operation reset.
                    currentToolManager.RemoveTempArrowTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The arrow dialog gets the ToolManager's projection mode alongside the temp
                // entity.
                ArrowToolDialogVM dialogVM = new ArrowToolDialogVM(tempToolEntity, currentToolManager.ProjectionMode);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to ArrowTools.
                        currentToolManager.ArrowTools.Append(ProtoReference<ArrowToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp arrow is cleared whatever the dialog result.
                    currentToolManager.RemoveTempArrowTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Initiates the addition of a new line annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddLineTool()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add line tool"));

            // The temp line is seeded from the default LineToolEntityInfo.
            TempLineToolEntity tempToolEntity = currentToolManager.AddTempLineTool(proj.DefaultDataFactory.GetDefault<LineToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp line is removed and the operation reset.
                    currentToolManager.RemoveTempLineTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The line dialog also gets the projection mode.
                LineToolDialogVM dialogVM = new LineToolDialogVM(tempToolEntity, currentToolManager.ProjectionMode);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to LineTools.
                        currentToolManager.LineTools.Append(ProtoReference<LineToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp line is removed on both outcomes.
                    currentToolManager.RemoveTempLineTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Initiates the addition of a new polyline annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddPolylineTool()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add polyline tool"));

            // The temp polyline is seeded from the default PolylineToolEntityInfo.
            TempPolylineToolEntity tempToolEntity = currentToolManager.AddTempPolylineTool(proj.DefaultDataFactory.GetDefault<PolylineToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp polyline is removed and the operation returned
                    // to idle.
                    currentToolManager.RemoveTempPolylineTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The polyline dialog takes only the temp entity.
                PolylineToolDialogVM dialogVM = new PolylineToolDialogVM(tempToolEntity);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to PolylineTools.
                        currentToolManager.PolylineTools.Append(ProtoReference<PolylineToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    currentToolManager.RemoveTempPolylineTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Initiates the addition of a new polygon annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddPolygonTool()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add polygon tool"));

            // The temp polygon is seeded from the default PolygonToolEntityInfo.
            TempPolygonToolEntity tempToolEntity = currentToolManager.AddTempPolygonTool(proj.DefaultDataFactory.GetDefault<PolygonToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp polygon is removed and the operation reset.
                    currentToolManager.RemoveTempPolygonTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The polygon dialog takes only the temp entity.
                PolygonToolDialogVM dialogVM = new PolygonToolDialogVM(tempToolEntity);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to PolygonTools.
                        currentToolManager.PolygonTools.Append(ProtoReference<PolygonToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    currentToolManager.RemoveTempPolygonTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Initiates the addition of a new rectangle annotation item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddRectangleTool()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add rectangle tool"));

            // The temp rectangle is seeded from the default RectangleToolEntityInfo.
            TempRectangleToolEntity tempToolEntity = currentToolManager.AddTempRectangleTool(proj.DefaultDataFactory.GetDefault<RectangleToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp rectangle is removed and the operation reset.
                    currentToolManager.RemoveTempRectangleTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The rectangle dialog takes only the temp entity.
                RectangleToolDialogVM dialogVM = new RectangleToolDialogVM(tempToolEntity);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to RectangleTools.
                        currentToolManager.RectangleTools.Append(ProtoReference<RectangleToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    currentToolManager.RemoveTempRectangleTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Initiates the addition of a new ellipse annotation bitem.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddTool))]
        private void AddEllipseTool()
        {
            if (avr?.ActiveDocumentView?.Project is not Project proj)
                return;

            ToolManager currentToolManager = GetToolManagerFromActiveView();

            avr?.OperationManager?.SetOperation(new Operation("Add ellipse tool"));

            // The temp ellipse is seeded from the default EllipseToolEntityInfo.
            TempEllipseToolEntity tempToolEntity = currentToolManager.AddTempEllipseTool(proj.DefaultDataFactory.GetDefault<EllipseToolEntityInfo>());
            tempToolEntity.EntityMode = eEntityMode.Add;

            tempToolEntity.Added += (bool success) =>
            {
                if (!success)
                {
                    // Aborted placement: the temp ellipse is removed and the operation reset.
                    currentToolManager.RemoveTempEllipseTool(tempToolEntity);
                    avr?.OperationManager?.SetIdleState();
                    return;
                }

                tempToolEntity.EntityMode = eEntityMode.Edit;

                // The ellipse dialog takes only the temp entity.
                EllipseToolDialogVM dialogVM = new EllipseToolDialogVM(tempToolEntity);

                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        // OK appends to EllipseTools.
                        currentToolManager.EllipseTools.Append(ProtoReference<EllipseToolEntityInfo>.Create(dialogVM.GetModel())).Do();
                    }

                    // The temp ellipse is removed on both outcomes before the dialog is disposed.
                    currentToolManager.RemoveTempEllipseTool(tempToolEntity);

                    dialogVM.Dispose();


                    avr?.OperationManager?.SetIdleState();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            };
        }

        /// <summary>
        /// Gets the tool manager of the active stereonet or rosette view.
        /// </summary>
        private ToolManager GetToolManagerFromActiveView()
        {
            // The stereonet is checked first; each view model type carries its own ToolManager.
            if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel stereonetViewModel)
                return stereonetViewModel.ToolManager;

            // A rosette is the only other supported view, matching the two types that CanAddTool
            // accepts.
            if (avr?.ActiveDocumentView?.ContentViewModel is DipsRosetteUCViewModel rosetteViewModel)
                return rosetteViewModel.ToolManager;

            // Reached when there is no active view or the content is another type. Every caller
            // uses the result without a null check, so throwing here stops the flow before any
            // operation is set.
            throw new InvalidOperationException("No valid tool manager found for the current content view model.");
        }

        #endregion
    }
}
