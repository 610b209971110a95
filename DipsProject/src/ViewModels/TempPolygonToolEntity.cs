/*
 * Holds the view models for one polygon tool: a temporary wrapper used while a polygon is added or
 * edited, and the persistent entity bound to a tracked set item. The persistent entity reads every
 * property from the item's current value. Each setter deep-clones that value, changes one field
 * and applies the clone with SetState(...).Do(). The item's ValueChanged then raises all property
 * notifications. Editing hides the persistent entity, adds a temporary tool and opens a dialog;
 * closing the dialog commits or discards the result and removes the temporary tool.
 */
namespace DipsProject.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

public partial class TempPolygonToolEntity : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
{
    public readonly PolygonToolEntityInfo Model;

    public TempPolygonToolEntity(PolygonToolEntityInfo modelInfo)
    {
        Model = modelInfo;
    }

    [ObservableProperty]
    private bool isVisible = true;

    [ObservableProperty]
    private eEntityMode entityMode;

    /// <summary>
    /// With a model named "Zone A" this yields "Zone A (Editing)".
    /// </summary>
    public string Name => $"{Model.Name} (Editing)";

    /// <summary>
    /// Raised by Done with true and by Cancel with false, each after EntityMode is reset to Idle.
    /// </summary>
    public Action<bool>? Added;

    public Action<PolygonToolEntityInfo>? SourceEdited;

    public Action<Vector2D[]>? GraphicallyEdited;

    /// <summary>
    /// Supplied by the owner; CanDone treats a missing callback as zero vertices.
    /// </summary>
    public Func<int>? GetVertexCount { get; set; }

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var items = new List<ContextMenuItemModel>();

        // Done and Cancel are offered only while adding or editing; in Idle the menu is empty.
        if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
        {
            items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
            items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
        }
        return items;
    }

    [RelayCommand(CanExecute = nameof(CanDone))]
    private void Done()
    {
        // Mode is reset before Added fires, so handlers already see Idle.
        EntityMode = eEntityMode.Idle;
        Added?.Invoke(true);
    }

    private bool CanDone()
    {
        // No callback gives 0 and disables Done, 2 vertices also disable it, and 3 (a triangle) is
        // the first count that enables it.
        var vertexCount = GetVertexCount?.Invoke() ?? 0;
        return vertexCount >= 3;
    }

    [RelayCommand]
    private void Cancel()
    {
        EntityMode = eEntityMode.Idle;
        Added?.Invoke(false);
    }
}

public partial class PolygonToolEntity : ObservableValidator, IEntityInstance<PolygonToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    private readonly Commands.CommandBuilder _commandBuilder;
    /// <summary>
    /// True from the start of the edit command until its dialog closes; IsVisible reads it to hide
    /// the stored polygon.
    /// </summary>
    private bool isEditing = false;
    public PolygonToolEntity(ITrackableSetItem<PolygonToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager)
    {
        _commandBuilder = new Commands.CommandBuilder(operationManager, undoRedoManager);
        TrackableSetItem = objectReference;
        // Every change to the tracked item is turned into property notifications; Dispose detaches
        // this handler again.
        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

        // The launcher is requested once here and reused by every run of the edit command.
        var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
        // The command gets a completion callback and calls it only when the dialog closes, so one
        // operation spans the whole dialog session.
        this.EditToolCommand = _commandBuilder.CreateCommand("Edit polygon tool", (complete) =>
        {
            // Set before the temporary tool appears, so IsVisible turns false and the stored
            // polygon is hidden while the temporary one is shown.
            this.IsEditing = true;
            var temp = toolManager.AddTempPolygonTool(this.Tool);
            temp.EntityMode = eEntityMode.Edit;
            var dialog = new AnnotativeTools.PolygonToolDialogVM(temp);
            dialog.Closing += (_, _) =>
            {
                temp.EntityMode = eEntityMode.Idle;
                // Only an accepted dialog writes its model back; a cancelled dialog leaves the
                // tracked item unchanged.
                if (dialog.DialogResult)
                {
                    this.TrackableSetItem.SetState(dialog.GetModel()).Do();
                }
                // Cleanup runs on both paths: the temporary tool is removed, IsEditing is cleared
                // so IsVisible again follows the stored flag, the dialog is disposed, and complete
                // ends the command.
                toolManager.RemoveTempPolygonTool(temp);
                this.IsEditing = false;
                dialog.Dispose();
                complete();
            };
            dialogLauncher.ShowDialog(dialog);
        });

        this.DeleteCommand = _commandBuilder.CreateCommand("Delete polygon tool", () =>
        {
            this.GetDeleteAction().Do();
        });

        this.CopyToolCommand = _commandBuilder.CreateCommand("Copy polygon tool", () =>
        {
            // A deep clone keeps the copy from sharing nested objects such as LineFormat with the
            // original.
            var copy = ProtoBuf.Serializer.DeepClone(this.Tool);
            toolManager.PolygonTools.Append(AppAPI.ProtoReference<PolygonToolEntityInfo>.Create(copy)).Rename("Copy polygon tool").Do();
        });
    }

    public void Dispose()
    {
        // Detaching the handler stops the tracked item from holding this instance through its
        // event.
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
        _commandBuilder.Dispose();
    }

    private void OnToolEntityInfoChanged(PolygonToolEntityInfo tool)
    {
        // One value change can alter any field, so every dependent property is raised rather than
        // only the changed one.
        OnPropertyChanged(nameof(this.Tool));
        OnPropertyChanged(nameof(this.IsVisible));
        OnPropertyChanged(nameof(this.Name));
        OnPropertyChanged(nameof(this.Color));
        OnPropertyChanged(nameof(this.LineWidth));
        OnPropertyChanged(nameof(this.ApplyFill));
        OnPropertyChanged(nameof(this.FillColor));
    }

    public ITrackableSetItem<PolygonToolEntityInfo> TrackableSetItem { get; }
    public PolygonToolEntityInfo Tool => TrackableSetItem.Value;
    public IStateChangingActionContext GetDeleteAction()
    {
        return this.TrackableSetItem.RemoveSelf();
    }

    public bool IsEditing
    {
        get => isEditing;
        set
        {
            // SetProperty already raises the change; IsVisible depends on it, so announce that too.
            if (SetProperty(ref isEditing, value))
            {
                // Without this, bindings to IsVisible would not update when editing starts or
                // ends.
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }

    public bool IsVisible
    {
        // A stored flag of true while IsEditing is true reads as false. Setting true during
        // editing still reads false until editing ends.
        get => this.TrackableSetItem.Value.IsVisible && !this.IsEditing;
        set
        {
            // The current value is never mutated in place. A clone with one field changed goes
            // through SetState(...).Do(), and the ValueChanged that follows raises the
            // notifications.
            var tool = ProtoBuf.Serializer.DeepClone(this.TrackableSetItem.Value);
            tool.IsVisible = value;
            this.TrackableSetItem.SetState(tool).Do();
        }
    }

    public System.Drawing.Color Color
    {
        get => this.TrackableSetItem.Value.LineFormat.LineColor;
        set
        {
            var tool = ProtoBuf.Serializer.DeepClone(this.TrackableSetItem.Value);
            tool.LineFormat.LineColor = value;
            this.TrackableSetItem.SetState(tool).Do();
        }
    }

    public int LineWidth
    {
        get => this.TrackableSetItem.Value.LineFormat.LineWidth;
        set
        {
            var tool = ProtoBuf.Serializer.DeepClone(this.TrackableSetItem.Value);
            tool.LineFormat.LineWidth = value;
            this.TrackableSetItem.SetState(tool).Do();
        }
    }

    public bool ApplyFill
    {
        get => this.TrackableSetItem.Value.FillFormat.ApplyFill;
        set
        {
            var tool = ProtoBuf.Serializer.DeepClone(this.TrackableSetItem.Value);
            tool.FillFormat.ApplyFill = value;
            this.TrackableSetItem.SetState(tool).Do();
        }
    }

    public System.Drawing.Color FillColor
    {
        get => this.TrackableSetItem.Value.FillFormat.FillColor;
        set
        {
            var tool = ProtoBuf.Serializer.DeepClone(this.TrackableSetItem.Value);
            tool.FillFormat.FillColor = value;
            this.TrackableSetItem.SetState(tool).Do();
        }
    }

    public IRelayCommand EditToolCommand { get; }

    public IRelayCommand DeleteCommand { get; }

    public IRelayCommand CopyToolCommand { get; }

    [ObservableProperty]
    private bool isParentVisible;

    public string Name => this.TrackableSetItem.Value.Name;

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var list = new List<ContextMenuItemModel>();

        // While the dialog is open the menu offers nothing, so edit, delete and copy are not
        // presented for a polygon under edit.
        if (this.IsEditing == false)
        {
            list.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Polygon Tool", IconLibraryMap.EditTool.Name));
            list.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Polygon Tool", IconLibraryMap.ToolDelete.Name));
            list.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Polygon Tool", IconLibraryMap.FileCopy.Name));
        }

        return list;
    }
}
