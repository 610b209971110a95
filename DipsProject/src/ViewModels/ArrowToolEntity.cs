/*
 * Presents a tracked arrow-tool record to the view as bindable properties, plus edit, delete and
 * copy commands. Each setter deep-clones the current record, changes one field and commits the
 * clone with SetState(...).Do(). The ValueChanged handler then raises notifications for every
 * derived property. Editing opens a dialog on a temporary copy registered with the tool manager,
 * and the record is replaced only if the dialog is confirmed. Dispose detaches the handler and
 * releases the command builder.
 */
using AppAPI;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsProject.Commands;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.IconLibrary;
using ProtoBuf;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class ArrowToolEntity : ObservableValidator, IEntityInstance<ArrowToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    public ITrackableSetItem<ArrowToolEntityInfo> TrackableSetItem { get; }


    /// <summary>
    /// Read on each access, so it always reflects the latest committed state.
    /// </summary>
    public ArrowToolEntityInfo Tool => TrackableSetItem.Value;

    private readonly CommandBuilder _commandBuilder;

    public ArrowToolEntity(ITrackableSetItem<ArrowToolEntityInfo> objectReference, IOperationManager operationManager,
        IUndoRedoManager undoRedoManager, ToolManager toolManager)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
        TrackableSetItem = objectReference;
        // Detached in Dispose; otherwise the tracked item keeps this instance alive and keeps
        // raising notifications on it.
        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;
        // Asks whichever recipient answers this message on the default messenger for the dialog
        // launcher, once, at construction.
        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        // complete is called only from the dialog's Closing handler, so the command's work spans
        // the whole life of the dialog.
        EditToolCommand = _commandBuilder.CreateCommand("Edit arrow tool", complete =>
        {
            // Setting IsEditing hides the real entity while the temporary copy is shown, and
            // empties its context menu.
            IsEditing = true;
            var tempToolEntity = toolManager.AddTempArrowTool(Tool);
            tempToolEntity.EntityMode = eEntityMode.Edit;
            var dialogVM = new ArrowToolDialogVM(tempToolEntity, toolManager.ProjectionMode);
            dialogVM.Closing += (o, e) =>
            {
                tempToolEntity.EntityMode = eEntityMode.Idle;
                // A cancelled dialog leaves the record untouched, but the temporary tool is still
                // removed below.
                if (dialogVM.DialogResult)
                {
                    TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                }

                toolManager.RemoveTempArrowTool(tempToolEntity);
                IsEditing = false;
                dialogVM.Dispose();
                complete();
            };
            dialogLauncher.ShowDialog(dialogVM);
        });

        DeleteCommand = _commandBuilder.CreateCommand("Delete arrow tool", () => GetDeleteAction().Do());

        // DeepClone gives the copy its own objects, so later edits to either tool do not affect
        // the other. The append action is renamed before it runs.
        CopyToolCommand = _commandBuilder.CreateCommand("Copy arrow tool",
            () => toolManager.ArrowTools.Append(ProtoReference<ArrowToolEntityInfo>.Create(Serializer.DeepClone(Tool))).Rename("Copy arrow tool").Do());
    }

    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
        _commandBuilder.Dispose();
    }

    /// <summary>
    /// Any field may have changed, so every property derived from the record is refreshed.
    /// </summary>
    private void OnToolEntityInfoChanged(ArrowToolEntityInfo tool)
    {
        OnPropertyChanged(nameof(Tool));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
        OnPropertyChanged(nameof(LineWidth));
        OnPropertyChanged(nameof(ShowArrow));
        OnPropertyChanged(nameof(ShowArrowSecondary));
    }

    public IStateChangingActionContext GetDeleteAction()
    {
        return TrackableSetItem.RemoveSelf();
    }

    private bool isEditing;

    /// <summary>
    /// The setter raises IsVisible rather than IsEditing, because visibility is computed from this
    /// flag.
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
    /// Reads false while editing even if the record is visible. The setter writes only the record
    /// flag, so setting true during editing still reads false until editing ends.
    /// </summary>
    public bool IsVisible
    {
        get => TrackableSetItem.Value.IsVisible && !IsEditing;
        set
        {
            // The clone keeps the stored value unchanged until SetState commits the new one. The
            // setters below follow the same pattern.
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.IsVisible = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    /// <summary>
    /// Source-generated IsParentVisible; it is not combined into IsVisible here.
    /// </summary>
    [ObservableProperty] private bool isParentVisible;


    public System.Drawing.Color Color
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


    public bool ShowArrow
    {
        get => TrackableSetItem.Value.ShowArrow;
        set
        {
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.ShowArrow = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }

    public bool ShowArrowSecondary
    {
        get => TrackableSetItem.Value.ShowArrowSecondary;
        set
        {
            var newTool = Serializer.DeepClone(TrackableSetItem.Value);
            newTool.ShowArrowSecondary = value;
            TrackableSetItem.SetState(newTool).Do();
        }
    }


    public IRelayCommand EditToolCommand { get; }

    public IRelayCommand DeleteCommand { get; }

    public IRelayCommand CopyToolCommand { get; }

    public string Name => TrackableSetItem.Value.Name;


    /// <summary>
    /// Returns an empty list while an edit dialog is open, so no second edit, delete or copy can
    /// start from the menu.
    /// </summary>
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var menuItems = new List<ContextMenuItemModel>();
        if (IsEditing) return menuItems;

        menuItems.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Arrow Tool", IconLibraryMap.EditTool.Name));
        menuItems.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Arrow Tool", IconLibraryMap.ToolDelete.Name));
        menuItems.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Arrow Tool", IconLibraryMap.FileCopy.Name));

        return menuItems;
    }
}
