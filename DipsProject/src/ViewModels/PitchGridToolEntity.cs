/*
 * Backs one stored pitch grid tool in the view. Property values come from its trackable set item,
 * and visibility or color changes are written back as modified clones. An edit adds a temporary
 * tool through the tool manager and opens a modeless pitch grid dialog on it. On closing, the edit
 * commits the dialog's model only if it was accepted, then removes the temporary tool. Delete and
 * copy act on the tool set through the same command builder.
 */
using System.Drawing;
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels;

public partial class PitchGridToolEntity : ObservableValidator, IEntityInstance<PitchGridToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    public PitchGridToolEntity(ITrackableSetItem<PitchGridToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

        TrackableSetItem = objectReference;

        // This subscription keeps a reference to this object until Dispose removes it.
        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        // complete is called only once the dialog closes, so the command spans the whole modeless
        // edit.
        EditToolCommand = _commandBuilder.CreateCommand("Edit pitch grid tool", complete =>
        {
          IsEditing = true;

          var tempToolEntity = toolManager.AddTempPitchGridTool(Tool);

          // The temporary entity is put in Edit mode for the dialog, and is returned to Idle first
          // when the dialog closes.
          tempToolEntity.EntityMode = eEntityMode.Edit;

          var dialogVM = new PitchGridDialogVM(tempToolEntity);

          dialogVM.Closing += (o, e) =>
          {
            tempToolEntity.EntityMode = eEntityMode.Idle;

            if (dialogVM.DialogResult)
            {
              TrackableSetItem.SetState(dialogVM.GetModel()).Do();
            }

            // The temporary tool is removed whether or not the dialog was accepted.
            toolManager.RemoveTempPitchGridTool(tempToolEntity);

            IsEditing = false;

            // Disposal comes after GetModel above has read the result.
            dialogVM.Dispose();
            complete();
          };

          dialogLauncher.ShowDialog(dialogVM, false, false);
        });

        DeleteCommand = _commandBuilder.CreateCommand("Delete pitch grid tool", () =>
        {
          // Removal goes through the same action that GetDeleteAction returns to other callers.
          GetDeleteAction().Do();
        });

        CopyToolCommand = _commandBuilder.CreateCommand("Copy pitch grid tool", () =>
        {
          toolManager.PitchGridTools.Append(ProtoReference<PitchGridToolEntityInfo>.Create(Serializer.DeepClone(Tool))).Rename("Copy pitch grid tool").Do();
        });
    }

    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
        _commandBuilder.Dispose();
    }

    /// <summary>
    /// Raised for every new value of the item, so bindings to the derived properties refresh.
    /// </summary>
    private void OnToolEntityInfoChanged(PitchGridToolEntityInfo tool)
    {
        OnPropertyChanged(nameof(Tool));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
    }

    public ITrackableSetItem<PitchGridToolEntityInfo> TrackableSetItem { get; }

    public PitchGridToolEntityInfo Tool => TrackableSetItem.Value;

    public IStateChangingActionContext GetDeleteAction() =>
      TrackableSetItem.RemoveSelf();

    bool isEditing = false;
    public bool IsEditing
    {
      get
      {
        return isEditing;
      }

      set
      {
        isEditing = value;
        OnPropertyChanged(nameof(IsVisible));
      }
    }

    public bool IsVisible
    {
      // Returns false during an edit even if the stored tool is visible.
      get => TrackableSetItem.Value.IsVisible && !IsEditing;
      set
      {
            var toolInfo = Serializer.DeepClone(TrackableSetItem.Value);
            toolInfo.IsVisible = value;
            TrackableSetItem.SetState(toolInfo).Do();
      }
    }

    public Color Color
    {
      get => TrackableSetItem.Value.Color;
      set
      {
            // Changing a clone leaves the current stored value untouched until SetState applies
            // the new one.
            var toolInfo = Serializer.DeepClone(TrackableSetItem.Value);
            toolInfo.Color = value;
            TrackableSetItem.SetState(toolInfo).Do();
      }
    }

    public IRelayCommand EditToolCommand { get; }

    public IRelayCommand DeleteCommand { get; }

    public IRelayCommand CopyToolCommand { get; }

    public string Name => TrackableSetItem.Value.Name;

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var items = new List<ContextMenuItemModel>();

        // Edit, delete and copy are offered only when no edit is in progress; otherwise the list
        // is empty.
        if (!IsEditing)
        {
            items.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Pitch Grid Tool", IconLibraryMap.EditTool.Name));
            items.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Pitch Grid Tool", IconLibraryMap.ToolDelete.Name));
            items.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Pitch Grid Tool", IconLibraryMap.FileCopy.Name));
        }

        return items;
    }

    [ObservableProperty]
    private bool isParentVisible;

    private readonly CommandBuilder _commandBuilder;
}
