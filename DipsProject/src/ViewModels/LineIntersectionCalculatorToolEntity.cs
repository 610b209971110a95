using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData.BearingData;
using DipsProject.Commands;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System.Collections.Generic;
using System.Drawing;

using Plane = DipsData.FeatureAnalysis.Plane;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels;

public partial class LineIntersectionCalculatorToolEntity
    : ObservableValidator, IEntityInstance<LineIntersectionCalculatorToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    /// <summary>
    /// Wraps each action in a named command that goes through the operation manager and the
    /// undo/redo manager, so every edit, delete and copy can be undone. Disposed in Dispose.
    /// </summary>
    private readonly CommandBuilder _commandBuilder;

    /// <summary>
    /// Kept apart from the stored tool info, so being in edit mode is never saved and never
    /// recorded in undo history.
    /// </summary>
    private bool isEditing;

    /// <summary>
    ///     Initializes a new instance of the <see cref="LineIntersectionCalculatorToolEntity" /> class.
    /// </summary>
    /// <param name="objectReference">The object reference.</param>
    /// <param name="operationManager">The operation manager.</param>
    /// <param name="undoRedoManager">The undo redo manager.</param>
    /// <param name="toolManager">The tool manager.</param>
    /// <param name="reportingOrientationConvention">
    ///     the orientation convention (declinator or azimuth) to use for reporting.
    /// </param>
    public LineIntersectionCalculatorToolEntity(
        ITrackableSetItem<LineIntersectionCalculatorToolEntityInfo> objectReference,
        IOperationManager operationManager,
        IUndoRedoManager undoRedoManager,
        ToolManager toolManager,
        DynamicValue<eOrientationConvention> reportingOrientationConvention)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
        TrackableSetItem = objectReference;
        // Unhooked in Dispose; otherwise the trackable item keeps a reference to this view model
        // after it is removed.
        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

        // The dialog launcher is asked for once here and reused by the edit command, so a launcher
        // must be registered with the messenger before this entity is built.
        IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default
            .Send<DialogLauncherRequestMessage>()
            .Response;
        
        EditToolCommand = _commandBuilder.CreateCommand(
            "Edit line intersection calculator tool",
            (complete) =>
            {
                // Set the entity mode before showing the dialog because
                // this will cause the entity to be hidden, which is what
                // we want to happen so the parent plane won't block the view
                // of the tools.
                IsEditing = true;
                
                // The preview is built from the current Tool, so the dialog edits a separate
                // object and the stored state changes only when the dialog is accepted.
                TempLineIntersectionCalculatorToolEntity tempToolEntity
                    = toolManager.AddTempLineIntersectionCalculatorTool(Tool);
                tempToolEntity.EntityMode = eEntityMode.Edit;
            
                LineIntersectionCalculatorDialogVM dialogVM
                    = new LineIntersectionCalculatorDialogVM(tempToolEntity, reportingOrientationConvention);
            
                dialogVM.Closing += (o, e) =>
                {
                    // The preview leaves edit mode first, before its state is read or it is
                    // removed, in both the accept and the cancel paths.
                    tempToolEntity.EntityMode = eEntityMode.Idle;
                
                    if(dialogVM.DialogResult)
                    {  
                        LineIntersectionCalculatorToolEntityInfo modelInfo = dialogVM.GetModel();
                        // The change is stored only when the dialog is accepted, as one state
                        // change through the trackable item. Cancelling leaves the stored tool as
                        // it was.
                        TrackableSetItem.SetState(modelInfo).Do();
                    }

                    // The preview is removed whether the dialog was accepted or cancelled;
                    // otherwise it would stay on the plot next to the real tool.
                    toolManager.RemoveTempLineIntersectionCalculatorTool(tempToolEntity);
                
                    IsEditing = false;

                    dialogVM.Dispose();
                    
                    // Finishes the asynchronous edit command; it runs last, after the state is
                    // stored and the entity is shown again.
                    complete();
                };
            
                dialogLauncher.ShowDialog(dialogVM);
            });

        DeleteCommand = _commandBuilder.CreateCommand(
            "Delete line intersection calculator tool",
            () => GetDeleteAction().Do());

        // The copy is a deep clone, so later edits to either tool never reach the other one
        // through shared protobuf objects.
        CopyToolCommand = _commandBuilder.CreateCommand(
            "Copy line intersection calculator tool",
            () => toolManager.LineIntersectionCalculatorTools.Append(
                ProtoReference<LineIntersectionCalculatorToolEntityInfo>.Create(
                    Serializer.DeepClone(Tool)))
                .Rename("Copy line intersection calculator tool")
                .Do()); 
    }
    
    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
        _commandBuilder.Dispose();
    }

    /// <summary>
    /// Each pole defines a plane, and the result is the line where the two planes meet. It may be
    /// empty, for example when both poles are the same and there is no single intersection line.
    /// </summary>
    public static Maybe<TrendPlunge> ComputeIntersection(TrendPlunge pole1, TrendPlunge pole2)
        => new Plane(pole1).GetIntersectionBearing(new Plane(pole2));
    
    /// <summary>
    /// Worked out again on every read from the current poles. OnToolEntityInfoChanged raises a
    /// change for it because it is not stored.
    /// </summary>
    public Maybe<TrendPlunge> Intersection
        => ComputeIntersection(
            Tool.Pole1.ToData(),
            Tool.Pole2.ToData());
    
    /// <summary>
    /// Raises a change for every property that is read from Value, because replacing the stored
    /// info (through an edit, undo or redo) changes them all at once.
    /// </summary>
    private void OnToolEntityInfoChanged(LineIntersectionCalculatorToolEntityInfo tool)
    {
        OnPropertyChanged(nameof(Tool));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
        OnPropertyChanged(nameof(Intersection));
    }

    public ITrackableSetItem<LineIntersectionCalculatorToolEntityInfo> TrackableSetItem { get; }

    #region EntityInstance

    /// <summary>
    ///     Gets the tool.
    /// </summary>
    public LineIntersectionCalculatorToolEntityInfo Tool
        => TrackableSetItem.Value;

    /// <summary>
    ///     Gets the delete action.
    /// </summary>
    public IStateChangingActionContext GetDeleteAction() => TrackableSetItem.RemoveSelf();

    /// <summary>
    ///     Gets or sets if the tool is in edit mode
    /// </summary>
    public bool IsEditing
    { 
        get => isEditing;   
        set 
        {
            isEditing = value;
            OnPropertyChanged(nameof(IsVisible));
        } 
    }
    
    /// <summary>
    ///     Gets or sets a value indicating whether this instance is visible.
    ///     note that we use the dynamic value here because we want to be notified when the visibility changes
    /// </summary>
    public bool IsVisible
    {
        // Hidden while in edit mode, so the preview is the only copy drawn. The stored visibility
        // flag is not changed.
        get => TrackableSetItem.Value.IsVisible && !IsEditing;
        set
        {
            // The current value is cloned and a whole new state is stored instead of changing it
            // in place, so undo can put the earlier object back.
            LineIntersectionCalculatorToolEntityInfo info = Serializer.DeepClone(TrackableSetItem.Value);
            info.IsVisible = value;
            TrackableSetItem.SetState(info).Do();
        }
    }

    /// <summary>
    ///     Gets or sets the color of the tool.
    /// </summary>
    public Color Color
    {
        get => TrackableSetItem.Value.Color;
        set
        {
            LineIntersectionCalculatorToolEntityInfo info = Serializer.DeepClone(TrackableSetItem.Value);
            info.Color = value;
            TrackableSetItem.SetState(info).Do();
        }
    }

    /// <summary>
    ///     Gets the command to edit the tool.
    /// </summary>
    public IRelayCommand EditToolCommand { get; }

    /// <summary>
    ///     Gets the command to delete the tool.
    /// </summary>
    public IRelayCommand DeleteCommand { get; }

    /// <summary>
    ///     Gets the command to copy the tool.
    /// </summary>
    public IRelayCommand CopyToolCommand { get; }

    /// <summary>
    ///     Gets a name to represent this item in the list of plot items.
    /// </summary>
    public string Name => TrackableSetItem.Value.Name;
    
    /// <summary>
    ///     Gets an enumerable with all the available context menu items, which may be empty.
    /// </summary>
    /// <returns>An enumerable containing collections of context menu items.</returns>
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        List<ContextMenuItemModel> items = [];

        // No menu items are offered while editing, so the tool cannot be deleted, copied or opened
        // twice while its dialog is open.
        if (!IsEditing)
        {
            items.Add(
                ContextMenuBuilder.CreateEditItem(
                    EditToolCommand,
                    "Line Intersection Calculator Tool",
                    IconLibraryMap.EditTool.Name));

            items.Add(
                ContextMenuBuilder.CreateDeleteItem(
                    DeleteCommand,
                    "Line Intersection Calculator Tool",
                    IconLibraryMap.ToolDelete.Name));
            
            items.Add(
                ContextMenuBuilder.CreateCopyItem(
                    CopyToolCommand,
                    "Line Intersection Calculator Tool",
                    IconLibraryMap.FileCopy.Name));
        }
        
        return items;
    }

    #endregion EntityInstance
 
    #region Observable Properties
    
    /// <summary>
    ///     Gets or sets a value indicating whether the parent is visible.
    /// </summary>
    [ObservableProperty]
    private bool isParentVisible;
    
    #endregion Observable Properties
}
