/*
 * Presents one stored ellipse tool as a bindable view model over a tracked item. Every property
 * setter deep-clones the current value, changes the clone and commits it with SetState(...).Do();
 * the item's ValueChanged event then re-raises all property notifications. Editing works on a
 * temporary copy registered with the tool manager and shown in a dialog, and the result is written
 * back only when the dialog is accepted. While that edit is open, IsEditing makes the stored tool
 * report itself hidden and offer no context menu. Dispose must be called to detach from the
 * tracked item and release the command builder.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using AppAPI;

namespace DipsProject.ViewModels;

public partial class EllipseToolEntity : ObservableValidator, IEntityInstance<EllipseToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    private readonly DipsProject.Commands.CommandBuilder _commandBuilder;
    private bool isEditing;

    [ObservableProperty] private bool isParentVisible;


    public EllipseToolEntity(ITrackableSetItem<EllipseToolEntityInfo> objectReference, IOperationManager operationManager,
        IUndoRedoManager undoRedoManager, ToolManager toolManager)
    {
        _commandBuilder = new DipsProject.Commands.CommandBuilder(operationManager, undoRedoManager);

        TrackableSetItem = objectReference;
        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

        // The dialog launcher is requested once, here, through the default messenger, and the edit
        // command reuses it for every dialog it opens.
        var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

        // The command receives a completion callback and calls it only from the dialog's Closing
        // handler, so the command stays pending until the dialog closes.
        EditToolCommand = _commandBuilder.CreateCommand("Edit ellipse tool", complete =>
        {
            IsEditing = true;
            var tempToolEntity = toolManager.AddTempEllipseTool(Tool);
            tempToolEntity.EntityMode = eEntityMode.Edit;
            var dialogVM = new EllipseToolDialogVM(tempToolEntity);
            dialogVM.Closing += (o, e) =>
            {
                tempToolEntity.EntityMode = eEntityMode.Idle;

                // Only an accepted dialog commits the edited model; a cancelled one leaves the
                // tracked value as it was.
                if (dialogVM.DialogResult) TrackableSetItem.SetState(dialogVM.GetModel()).Do();

                // Cleanup runs whatever the dialog result: the temporary tool is removed,
                // IsEditing is cleared so the stored tool shows again, and the dialog is disposed.
                toolManager.RemoveTempEllipseTool(tempToolEntity);
                IsEditing = false;
                dialogVM.Dispose();
                complete();
            };
            dialogLauncher.ShowDialog(dialogVM);
        });

        DeleteCommand = _commandBuilder.CreateCommand("Delete ellipse tool", () => GetDeleteAction().Do());

        // The current model is deep-cloned before being appended, so the copy and the original
        // share no objects and can be changed independently.
        CopyToolCommand = _commandBuilder.CreateCommand("Copy ellipse tool",
            () => toolManager.EllipseTools.Append(
                    ProtoReference<EllipseToolEntityInfo>.Create(Serializer.DeepClone(this.Tool)))
                .Rename("Copy ellipse tool")
                .Do());
    }

    /// <summary>
    /// Unsubscribing stops the tracked item from holding a reference to this view model through its
    /// ValueChanged event.
    /// </summary>
    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
        _commandBuilder.Dispose();
    }

    /// <summary>
    /// Any change to the tracked value may affect every derived property, so notifications are
    /// raised for all of them rather than for one.
    /// </summary>
    private void OnToolEntityInfoChanged(EllipseToolEntityInfo tool)
    {
        OnPropertyChanged(nameof(Tool));

        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
        OnPropertyChanged(nameof(LineWidth));
        OnPropertyChanged(nameof(ApplyFill));
        OnPropertyChanged(nameof(FillColor));
    }

    public ITrackableSetItem<EllipseToolEntityInfo> TrackableSetItem { get; }

    public EllipseToolEntityInfo Tool => TrackableSetItem.Value;

    public IStateChangingActionContext GetDeleteAction()
    {
        return TrackableSetItem.RemoveSelf();
    }

    /// <summary>
    /// IsVisible depends on this flag, so a change here raises its notification as well.
    /// </summary>
    public bool IsEditing
    {
        get => isEditing;
        set
        {
            isEditing = value;
            this.OnPropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsVisible
    {
        // With the stored IsVisible true and IsEditing true, this returns false, so the stored
        // ellipse is hidden while its temporary copy is being edited.
        get => TrackableSetItem.Value.IsVisible && !IsEditing;
        set
        {
            // Changing a clone keeps the tracked value from being altered in place; the change is
            // applied only through SetState(...).Do(). The same pattern is used by the setters
            // below.
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.IsVisible = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    public Color Color
    {
        get => TrackableSetItem.Value.LineFormat.LineColor;
        set
        {
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.LineFormat.LineColor = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    public int LineWidth
    {
        get => TrackableSetItem.Value.LineFormat.LineWidth;
        set
        {
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.LineFormat.LineWidth = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    public bool ApplyFill
    {
        get => TrackableSetItem.Value.FillFormat.ApplyFill;
        set
        {
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.FillFormat.ApplyFill = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    public Color FillColor
    {
        get => TrackableSetItem.Value.FillFormat.FillColor;
        set
        {
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.FillFormat.FillColor = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    public IRelayCommand EditToolCommand { get; }

    public IRelayCommand DeleteCommand { get; }

    public IRelayCommand CopyToolCommand { get; }

    public string Name => TrackableSetItem.Value.Name;

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var items = new List<ContextMenuItemModel>();
        // While an edit is open the list stays empty, so Edit, Delete and Copy cannot be started
        // on a tool that is being edited.
        if (!IsEditing)
        {
            items.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Ellipse Tool",
                IconLibraryMap.EditTool.Name));
            items.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Ellipse Tool",
                IconLibraryMap.ToolDelete.Name));
            items.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Ellipse Tool",
                IconLibraryMap.FileCopy.Name));
        }

        return items;
    }
}
