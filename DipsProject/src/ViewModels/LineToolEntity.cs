using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Commands;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System.Collections.Generic;
using System.Drawing;

namespace DipsProject.ViewModels;

public partial class LineToolEntity 
    : ObservableValidator, IEntityInstance<LineToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    /// <summary>
    /// Routes the edit, delete and copy actions through the operation manager and the undo/redo
    /// manager. Disposed in Dispose.
    /// </summary>
    private readonly CommandBuilder _commandBuilder;

    private bool isEditing;

    /// <summary>
    ///     Initializes a new instance of the <see cref="LineToolEntity" /> class.
    /// </summary>
    /// <param name="objectReference">The object reference.</param>
    /// <param name="operationManager">The operation manager.</param>
    /// <param name="undoRedoManager">The undo redo manager.</param>
    /// <param name="toolManager">The tool manager.</param>
    public LineToolEntity(
        ITrackableSetItem<LineToolEntityInfo> objectReference,
        IOperationManager operationManager,
        IUndoRedoManager undoRedoManager,
        ToolManager toolManager)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
        TrackableSetItem = objectReference;
        // Unhooked in Dispose so that a removed tool no longer gets change events.
        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

        IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default
            .Send<DialogLauncherRequestMessage>()
            .Response;
        
        // Runs asynchronously: the command ends only when complete() is called from the dialog's
        // Closing handler.
        EditToolCommand = _commandBuilder.CreateCommand(
            "Edit line tool",
            (complete) =>
        {
            // Set the entity mode before showing the dialog because
            // this will cause the entity to be hidden, which is what
            // we want to happen so the parent plane won't block the view
            // of the tools.
            IsEditing = true;
                
            // A separate preview entity is made from the current Tool and edited in the dialog.
            // The stored tool changes only if the dialog is accepted.
            TempLineToolEntity tempToolEntity
                = toolManager.AddTempLineTool(Tool);
            tempToolEntity.EntityMode = eEntityMode.Edit;
            
            LineToolDialogVM dialogVM
                = new LineToolDialogVM(tempToolEntity, toolManager.ProjectionMode);
            
            dialogVM.Closing += (o, e) =>
            {
                tempToolEntity.EntityMode = eEntityMode.Idle;
                
                if(dialogVM.DialogResult)
                {  
                    LineToolEntityInfo modelInfo = dialogVM.GetModel();
                    // Only an accepted dialog stores its model, as a single state change that can
                    // be undone.
                    TrackableSetItem.SetState(modelInfo).Do();
                }

                // The preview is removed on both accept and cancel, before the real tool is shown
                // again.
                toolManager.RemoveTempLineTool(tempToolEntity);
                
                IsEditing = false;

                dialogVM.Dispose();
                    
                complete();
            };
                
            dialogLauncher.ShowDialog(dialogVM);
        });

        DeleteCommand = _commandBuilder.CreateCommand(
            "Delete line tool", 
            () => GetDeleteAction().Do());

        // A deep clone is appended, so the new line and the original never share LineFormat or
        // other nested objects.
        CopyToolCommand = _commandBuilder.CreateCommand(
            "Copy line tool", 
            () => toolManager.LineTools.Append(
                ProtoReference<LineToolEntityInfo>.Create(
                    Serializer.DeepClone(Tool)))
                .Rename("Copy line tool")
                .Do()); 
    }
    
    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
        _commandBuilder.Dispose();
    }
    
    /// <summary>
    /// Replacing the stored info changes every property that reads from Value, LineWidth among
    /// them, so a change is raised for each.
    /// </summary>
    private void OnToolEntityInfoChanged(LineToolEntityInfo tool)
    {
        OnPropertyChanged(nameof(Tool));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
        OnPropertyChanged(nameof(LineWidth));
    }

    public ITrackableSetItem<LineToolEntityInfo> TrackableSetItem { get; }

    #region EntityInstance

    /// <summary>
    ///     Gets the tool.
    /// </summary>
    public LineToolEntityInfo Tool
        => TrackableSetItem.Value;

    /// <summary>
    ///     Gets the delete action.
    /// </summary>
    public IStateChangingActionContext GetDeleteAction() => TrackableSetItem.RemoveSelf();

    /// <summary>
    ///     Gets or sets if the tool is in edit mode.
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
    ///     note that we use the dynamic value here because we want to be notified
    ///     when the visibility changes
    /// </summary>
    public bool IsVisible
    {
        // Hidden during editing so only the preview is drawn. The stored flag is not touched.
        get => TrackableSetItem.Value.IsVisible && !IsEditing;
        set
        {
            LineToolEntityInfo info = Serializer.DeepClone(TrackableSetItem.Value);
            info.IsVisible = value;
            TrackableSetItem.SetState(info).Do();
        }
    }

    /// <summary>
    ///     Gets or sets the color of the tool.
    /// </summary>
    public Color Color
    {
        get => TrackableSetItem.Value.LineFormat.LineColor;
        set
        {
            LineToolEntityInfo info = Serializer.DeepClone(TrackableSetItem.Value);
            // LineFormat is nested, so it is changed only on the clone. Changing it on the live
            // value would skip the undo history and change the stored state without telling
            // anyone.
            info.LineFormat.LineColor = value;
            TrackableSetItem.SetState(info).Do();
        }
    }
    
    /// <summary>
    ///     Gets or sets the width of the line.
    /// </summary>
    public int LineWidth
    {
        get => TrackableSetItem.Value.LineFormat.LineWidth;
        set
        {
            LineToolEntityInfo info = Serializer.DeepClone(TrackableSetItem.Value);
            info.LineFormat.LineWidth = value;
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

        // While the edit dialog is open the menu stays empty, so the tool cannot be edited again,
        // deleted or copied.
        if (!IsEditing)
        {
            items.Add(
                ContextMenuBuilder.CreateEditItem(
                    EditToolCommand,
                    "Line Tool",
                    IconLibraryMap.EditTool.Name));
            items.Add(
                ContextMenuBuilder.CreateDeleteItem(
                    DeleteCommand,
                    "Line Tool",
                    IconLibraryMap.ToolDelete.Name));
            items.Add(
                ContextMenuBuilder.CreateCopyItem(
                    CopyToolCommand,
                    "Line Tool",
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
