/*
 * Acts as the view model for one stored measure-angle tool, reading everything from its trackable
 * set item and writing changes back as modified clones through SetState. Value changes from the
 * item are raised again as property changes, including the two angles derived from the tool's
 * poles. Editing runs through a temporary tool from the tool manager and a modeless dialog. The
 * stored tool is hidden until the dialog closes, and only an accepted dialog commits its model.
 * Dispose drops the ValueChanged subscription and the command builder.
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

public partial class MeasureAngleToolEntity : ObservableValidator, IEntityInstance<MeasureAngleToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
{
    public MeasureAngleToolEntity(ITrackableSetItem<MeasureAngleToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager, DynamicValue<eOrientationConvention> reportingOrientationConvention)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

        TrackableSetItem = objectReference;

        TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

      // The dialog launcher is requested once through the messenger and reused by every edit.
      var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        // The command is given a complete callback and calls it only from the dialog's Closing
        // handler, so the edit finishes when the modeless dialog closes, not when ShowDialog
        // returns.
        EditToolCommand = _commandBuilder.CreateCommand("Edit measure angle tool", complete =>
        {
          // Setting this first makes IsVisible false for the stored tool while the temporary copy
          // is being edited.
          IsEditing = true;

          var tempToolEntity = toolManager.AddTempMeasureAngleTool(Tool);

          tempToolEntity.EntityMode = eEntityMode.Edit;

          var dialogVM = new MeasureAngleDialogVM(tempToolEntity, reportingOrientationConvention);

          dialogVM.Closing += (o, e) =>
          {
            tempToolEntity.EntityMode = eEntityMode.Idle;

            // A cancelled dialog leaves the stored tool unchanged; the model is read here, before
            // the dialog is disposed below.
            if (dialogVM.DialogResult)
            {
              TrackableSetItem.SetState(dialogVM.GetModel()).Do();
            }

            toolManager.RemoveTempMeasureAngleTool(tempToolEntity);

            IsEditing = false;

            dialogVM.Dispose();
            complete();
          };

          // Pass false for isModal since we want to be able to use the pole entityis for this tool to define the angle
          dialogLauncher.ShowDialog(dialogVM, false, false);
        });

        DeleteCommand = _commandBuilder.CreateCommand("Delete measure angle tool", () =>
        {
          GetDeleteAction().Do();
        });

        CopyToolCommand = _commandBuilder.CreateCommand("Copy measure angle tool", () =>
        {
          // The deep clone gives the copy its own data, so later edits to either tool do not reach
          // the other.
          toolManager.MeasureAngleTools.Append(ProtoReference<MeasureAngleToolEntityInfo>.Create(Serializer.DeepClone(Tool))).Rename("Copy measure angle tool").Do();
        });
    }

    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;

        _commandBuilder.Dispose();
    }

    public static double ComputeAcuteAngle(DipsData.BearingData.TrendPlunge pole1, DipsData.BearingData.TrendPlunge pole2)
    {
      return DipsData.BearingData.TrendPlunge.MeasureAngle(pole1, pole2, true);
    }

    public static double ComputeObtuseAngle(DipsData.BearingData.TrendPlunge pole1, DipsData.BearingData.TrendPlunge pole2)
    {
      // Returns the supplement of the acute angle, in radians given Math.PI; an acute angle of 0.5
      // gives about 2.64.
      return Math.PI - ComputeAcuteAngle(pole1, pole2);
    }

    public double AcuteAngle => ComputeAcuteAngle(Tool.Pole1.ToData(), Tool.Pole2.ToData());

    public double ObtuseAngle => ComputeObtuseAngle(Tool.Pole1.ToData(), Tool.Pole2.ToData());

    /// <summary>
    /// Every property read from the item's value is raised again, including the angles computed
    /// from the poles.
    /// </summary>
    private void OnToolEntityInfoChanged(MeasureAngleToolEntityInfo tool)
    {
        OnPropertyChanged(nameof(Tool));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
        OnPropertyChanged(nameof(AcuteAngle));
        OnPropertyChanged(nameof(ObtuseAngle));
    }

    public ITrackableSetItem<MeasureAngleToolEntityInfo> TrackableSetItem { get; }

    public MeasureAngleToolEntityInfo Tool => TrackableSetItem.Value;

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
        // IsVisible depends on this flag, so bindings are told that it changed too.
        OnPropertyChanged(nameof(IsVisible));
      }
    }

    public bool IsVisible
    {
      // True only when the stored flag is set and no edit is running.
      get => TrackableSetItem.Value.IsVisible && !IsEditing;
      set
      {
        // The stored value is cloned and replaced through SetState instead of being changed in
        // place.
        var toolInfo = Serializer.DeepClone(TrackableSetItem.Value);
        toolInfo.IsVisible = value;
        TrackableSetItem.SetState(toolInfo).Do();
      }
    }

    public System.Drawing.Color Color
    {
      get => TrackableSetItem.Value.Color;
      set
      {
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

        // While editing, the menu is empty, so no second edit, delete or copy can start.
        if (!IsEditing)
        {
            items.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Measure Angle Tool", IconLibraryMap.EditTool.Name));
            items.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Measure Angle Tool", IconLibraryMap.ToolDelete.Name));
            items.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Measure Angle Tool", IconLibraryMap.FileCopy.Name));
        }

        return items;
    }

    /// <summary>
    /// The toolkit generates an IsParentVisible property with change notification from this field.
    /// </summary>
    [ObservableProperty]
    private bool isParentVisible;

    private readonly CommandBuilder _commandBuilder;
}
