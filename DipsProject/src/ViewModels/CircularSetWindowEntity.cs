/*
 * Adds edit and delete commands to a set window entity with a circular window. Editing flags this
 * entity and its grouped set entity, then shows a dialog on a temporary set window built from the
 * current color, name, window and settings. On confirmation, the tracked set record is replaced
 * with one built from the dialog's name and model and the set entity's color. Edit is enabled only
 * in pole vector mode.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels.AnnotativeTools;
using LORRAVIA.CommonCode;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.Commands;

namespace DipsProject.ViewModels;

public class CircularSetWindowEntity : SetWindowEntity, IDeletableVisibilityObject, IContextMenuProvider
{
    private readonly CommandBuilder _commandBuilder;

    public CircularSetWindowEntity(ITrackableSetItem<SetEntityInfo> objectReference, SettableState<System.Drawing.Color> color, SettableState<SetWindowEntityVisibility> options,
        IVisibilityObjectManager manager, IOperationManager operationManager, IUndoRedoManager undoRedoManager, 
        SetManager setManager, DynamicValue<eOrientationConvention> reportingOrientationConvention, StateTrackedSet<SetEntityInfo> sets, 
        DynamicValue<eVectorMode> vectorMode) : base(objectReference, color, options, manager, vectorMode)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        EditSetCommand = _commandBuilder.CreateCommand("Edit circular set window", complete =>
        {
            IsEditing = true;
            // Takes the first SetEntity in this entity's group; First throws if the group holds
            // none.
            var setEntity = VisibilityObjectManager.GetAllGroupedObjects(this, false).OfType<SetEntity>().First();
            setEntity.IsEditing = true;

            var tempSetWindowInfo = new EntityManager.TempSetWindowInfo(Color, Name, Window, Settings);
            var tempSetWindowEntity = setManager.AddTempSetWindow(tempSetWindowInfo);
            tempSetWindowEntity.EntityMode = eEntityMode.Edit;

            var dialogVM = new CircularSetWindowDialogVM(tempSetWindowEntity, Settings, reportingOrientationConvention,
                name =>
                {
                    bool NamesEqual(ITrackableSetItem<SetEntityInfo> x)
                    {
                        return string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase);
                    }

                    // The name is valid when no other tracked set has the same ID ignoring case;
                    // the set being edited is excluded by proto reference. Example: with sets "J1"
                    // and "j2", editing J1, "J2" fails because of j2, while "j1" passes.
                    return !sets.GetAllTrackedStates.Where(x => !x.GetProtoReference().Equals(TrackableSetItem.GetProtoReference())).Any(NamesEqual);
                });
            dialogVM.Closing += (o, e) =>
            {
                tempSetWindowEntity.EntityMode = eEntityMode.Idle;
                if (dialogVM.DialogResult)
                {
                    // A new record is built, so fields not listed here are not carried over from
                    // the old record.
                    TrackableSetItem.SetState(new SetEntityInfo()
                    {
                        Color = setEntity.Color,
                        ID = dialogVM.Name,
                        SetWindowEntityInfo = dialogVM.GetModel()
                    }).Do();
                }

                setManager.RemoveTempSetWindow(tempSetWindowEntity);
                IsEditing = false;
                setEntity.IsEditing = false;
                dialogVM.Dispose();
                complete();
            };
            dialogLauncher.ShowDialog(dialogVM);
        }, () => vectorMode.Value == eVectorMode.Pole);
        // If GetDeleteAction returns null, the delete does nothing.
        DeleteCommand = _commandBuilder.CreateCommand("Delete set", () => GetDeleteAction()?.Do());
    }

    public override void Dispose()
    {
        base.Dispose();
        _commandBuilder.Dispose();
    }

    public IStateChangingActionContext GetDeleteAction()
    {
        return TrackableSetItem.RemoveSelf();
    }

    public IRelayCommand EditSetCommand { get; }

    public IRelayCommand DeleteCommand { get; }

    public DipsAPI.CircularWindow CircularWindow
    {
        get => TrackableSetItem.Value.SetWindowEntityInfo.CircularSetWindow;

        // Modifies the object returned by Value and hands that same instance to SetState. It then
        // raises the properties that are derived from the window.
        set
        {
            var setEntityInfo = TrackableSetItem.Value;
            setEntityInfo.SetWindowEntityInfo.CircularSetWindow = value;
            TrackableSetItem.SetState(setEntityInfo).Do();
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Window));
            OnPropertyChanged(nameof(Settings));
        }
    }

    /// <summary>
    /// Builds a new data-layer window on every read from the center and the cone angle in radians.
    /// </summary>
    public override IPoleWindow Window => new DipsData.FeatureAnalysis.CircularWindow(CircularWindow.Center.ToData(), CircularWindow.ConeAngle.AngleRadians);

    /// <summary>
    /// Hides the base method: calls through SetWindowEntity reach the base version, while calls
    /// through IContextMenuProvider, which this class lists directly, reach this one. Returns an
    /// empty list while editing.
    /// </summary>
    public new IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var menuItems = new List<ContextMenuItemModel>();
        if (IsEditing) return menuItems;

        menuItems.Add(ContextMenuBuilder.CreateEditItem(EditSetCommand, "Circular Set Window", DipsIconLibraryMap.SetFreehandWindow.Name));
        menuItems.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Circular Set Window", DipsIconLibraryMap.SetDelete.Name));

        return menuItems;
    }
}
