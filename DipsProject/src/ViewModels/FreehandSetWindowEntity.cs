/*
 * Presents one freehand set window as a pair of child entities, primary and secondary, built over
 * the same tracked set item, colour, visibility options and vector mode. Changes to those shared
 * states come back through `ValueChanged` handlers and are re-raised as property-change
 * notifications so bindings refresh. The edit command shows a dialog over two temporary windows
 * created through the set manager. It writes the dialog's name and model back to the tracked item
 * only when the dialog is accepted. On every close it removes the temporaries and clears the
 * editing flags.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using DevExpress.Mvvm;
using DipsAPI;
using DipsData.FeatureAnalysis;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace DipsProject.ViewModels;

public class FreehandSetWindowEntity : ObservableValidator, ISetWindowEntity, IContextMenuProvider
{
    /// <summary>
    /// Built over the operation and undo/redo managers; both commands come from it, and it is
    /// disposed in `Dispose`.
    /// </summary>
    private readonly CommandBuilder _commandBuilder;
    /// <summary>
    /// True only while the edit dialog is open; it forces `IsVisible` to false and empties the
    /// context menu.
    /// </summary>
    private bool isEditing = false;
    private readonly SettableState<SetWindowEntityVisibility> options;
    private readonly DynamicValue<eVectorMode> vectorMode;
    public readonly SettableState<Color> color;

    /// <summary>
    /// Subscribes to four `ValueChanged` events, which `Dispose` detaches again, and registers this
    /// entity with the visibility manager.
    /// </summary>
    public FreehandSetWindowEntity(ITrackableSetItem<SetEntityInfo> objectReference, SettableState<Color> color, SettableState<SetWindowEntityVisibility> options, IVisibilityObjectManager manager, IOperationManager operationManager, IUndoRedoManager undoRedoManager, EntityViewModels.SetManager setManager, DynamicValue<eOrientationConvention> reportingOrientationConvention, StateTrackedSet<SetEntityInfo> sets, DynamicValue<eVectorMode> vectorMode)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
        
        PrimaryWindowEntity = new PrimaryFreehandSetWindowEntity(objectReference, color, options, manager, vectorMode);
        SecondaryWindowEntity = new SecondaryFreehandSetWindowEntity(objectReference, color, options, manager, vectorMode);

        TrackableSetItem = objectReference;
        TrackableSetItem.ValueChanged += OnSetEntityInfoChanged;

        this.options = options;
        this.options.ValueChanged += OnOptionsChanged;

        this.color = color;
        this.color.ValueChanged += OnColorChanged;

        this.vectorMode = vectorMode;
        this.vectorMode.ValueChanged += OnVectorModeChanged;

        VisibilityObjectManager = manager;
        VisibilityObjectManager.Add(this);

        // The dialog launcher is requested once here, through the default weak-reference
        // messenger, and reused on every edit.
        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        // The execute delegate receives a `complete` callback that runs only when the dialog
        // closes. The command can execute only while the vector mode is `Pole`.
        EditSetCommand = _commandBuilder.CreateCommand(
            "Edit freehand set window",
            (complete) =>
            {
                // `First` throws if the manager groups no `SetEntity` with this entity.
                var setEntity = VisibilityObjectManager.GetAllGroupedObjects(this, false).OfType<SetEntity>().First();

                // Setting `IsEditing` hides this entity and both children while the temporary
                // copies are on screen.
                IsEditing = true;
                setEntity.IsEditing = true;

                // Each temporary window is seeded with the current colour, name, statistics
                // settings and the matching child's window.
                var primaryInfo = new EntityManager.TempSetWindowInfo(
                    Color,
                    Name,
                    PrimaryWindowEntity.Window,
                    Settings
                );
                var tempPrimarySetWindowEntity = setManager.AddTempSetWindow(primaryInfo);

                var secondaryInfo = new EntityManager.TempSetWindowInfo(
                    Color,
                    Name,
                    SecondaryWindowEntity.Window,
                    Settings
                );
                var tempSecondarySetWindowEntity = setManager.AddTempSetWindow(secondaryInfo);

                // Both temporaries start in `Idle` mode and are put back to `Idle` when the dialog
                // closes.
                tempPrimarySetWindowEntity.EntityMode = eEntityMode.Idle;
                tempSecondarySetWindowEntity.EntityMode = eEntityMode.Idle;
                
                // A name passes only if no other tracked set has the same ID, ignoring case; the
                // set being edited is skipped by proto reference. Example: while editing "J1" with
                // "j2" also present, typing "J2" fails but "j1" passes.
                var dialogVM = new FreehandSetWindowDialogVM(tempPrimarySetWindowEntity, tempSecondarySetWindowEntity, Settings, reportingOrientationConvention
                    , nameValidator: name =>
                        !sets.GetAllTrackedStates
                            .Where(x => !x.GetProtoReference().Equals(TrackableSetItem.GetProtoReference()))
                            .Any(x => string.Equals(x.Value.ID, name, System.StringComparison.OrdinalIgnoreCase))
                );

                // Runs on accept and on cancel, so the temporaries are removed and the editing
                // flags cleared either way; `complete` is called last.
                dialogVM.Closing += delegate(object? o, System.EventArgs e)
                {
                    tempPrimarySetWindowEntity.EntityMode = eEntityMode.Idle;
                    tempSecondarySetWindowEntity.EntityMode = eEntityMode.Idle;

                    // Only an accepted dialog replaces the state. The colour is taken from the
                    // grouped `SetEntity`, not from the dialog.
                    if (dialogVM.DialogResult)
                    {
                        TrackableSetItem.SetState(new SetEntityInfo()
                        {
                            Color = setEntity.Color,
                            ID = dialogVM.Name,
                            SetWindowEntityInfo = dialogVM.GetModel()
                        }).Do();
                    }

                    setManager.RemoveTempSetWindow(tempPrimarySetWindowEntity);
                    setManager.RemoveTempSetWindow(tempSecondarySetWindowEntity);

                    IsEditing = false;
                    setEntity.IsEditing = false;

                    complete();
                };

                dialogLauncher.ShowDialog(dialogVM);
            },
            () => vectorMode.Value == eVectorMode.Pole
        );

        // Deleting runs the same `RemoveSelf` action that `GetDeleteAction` returns to callers.
        DeleteCommand = _commandBuilder.CreateCommand(
            "Delete set",
            () => GetDeleteAction().Do()
        );
    }

    /// <summary>
    /// Detaches the four handlers attached in the constructor and disposes the command builder.
    /// </summary>
    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnSetEntityInfoChanged;
        options.ValueChanged -= OnOptionsChanged;
        color.ValueChanged -= OnColorChanged;
        vectorMode.ValueChanged -= OnVectorModeChanged;
        _commandBuilder.Dispose();
    }
    public ITrackableSetItem<SetEntityInfo> TrackableSetItem { get; }
    
    public IStateChangingActionContext GetDeleteAction() => TrackableSetItem.RemoveSelf();

    /// <summary>
    /// The setter changes the wrapped window on the current state value and then commits that value
    /// through `SetState(...).Do()`.
    /// </summary>
    public WrappedFreehandWindow WrappedFreehandWindow
    {
        get => TrackableSetItem.Value.SetWindowEntityInfo.WrappedFreehandSetWindow;
        set
        {
            var setEntityInfo = TrackableSetItem.Value;
            setEntityInfo.SetWindowEntityInfo.WrappedFreehandSetWindow = value;

            TrackableSetItem.SetState(setEntityInfo).Do();
        }
    }

    public PrimaryFreehandSetWindowEntity PrimaryWindowEntity { get; }

    public SecondaryFreehandSetWindowEntity SecondaryWindowEntity { get; }

    public IPoleWindow Window
    {
        get
        {
            // Builds a new wrapper on each read from both children's windows. The casts hold
            // because both child `Window` overrides return
            // `DipsData.FeatureAnalysis.FreehandWindow`.
            return new FreehandWindowWrapped((DipsData.FeatureAnalysis.FreehandWindow)PrimaryWindowEntity.Window, (DipsData.FeatureAnalysis.FreehandWindow)SecondaryWindowEntity.Window);
        }
    }

    public SetStatisticsSettings Settings => TrackableSetItem.Value.SetWindowEntityInfo.StatisticsSettings;

    /// <summary>
    /// Passes the flag to both children and raises `IsVisible`, because visibility depends on it.
    /// </summary>
    public bool IsEditing
    {
        get => isEditing;
        set
        {
            isEditing = value;
            PrimaryWindowEntity.IsEditing = value;
            SecondaryWindowEntity.IsEditing = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsVisible
    {
        // Hidden while editing, outside pole vector mode, or when switched off in the options.
        get => options.Value.IsVisible && !IsEditing && vectorMode.Value == eVectorMode.Pole;
        // Clones the options so the current state object stays unchanged until `SetState` commits
        // the new one. Setting true can still leave the entity hidden while editing or outside
        // `Pole` mode.
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.IsVisible = value;
            options.SetState(model).Do();
        }
    }

    /// <summary>
    /// Reads from the primary child only, but writes to both children so they stay in step.
    /// </summary>
    public bool IsParentVisible
    {
        get => PrimaryWindowEntity.IsParentVisible;
        set
        {
            PrimaryWindowEntity.IsParentVisible = value;
            SecondaryWindowEntity.IsParentVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// `Name`, `Window` and `Settings` are all read from the tracked value, so any change to it
    /// refreshes all three.
    /// </summary>
    private void OnSetEntityInfoChanged(SetEntityInfo setEntityInfo)
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Window));
        OnPropertyChanged(nameof(Settings));
    }

    private void OnOptionsChanged(SetWindowEntityVisibility options) => OnPropertyChanged(nameof(IsVisible));

    private void OnVectorModeChanged(eVectorMode mode) => OnPropertyChanged(nameof(IsVisible));

    private void OnColorChanged(Color color) => OnPropertyChanged(nameof(Color));
    public Color Color
    {
        get => color.Value;
        set => color.SetState(value).Do();
    }

    public IRelayCommand EditSetCommand { get;  }
    
    public IRelayCommand DeleteCommand { get; }


    public string Name => WrappedFreehandWindow.ID;

    public IVisibilityObjectManager VisibilityObjectManager { get; }

    /// <summary>
    /// Returns an empty list while editing, so edit and delete cannot be started again during an
    /// open dialog.
    /// </summary>
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var items = new List<ContextMenuItemModel>();
        if (!IsEditing)
        {
            items.Add(ContextMenuBuilder.CreateEditItem(EditSetCommand, "Freehand Set Window", DipsIconLibraryMap.SetFreehandWindow.Name));
            items.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Freehand Set Window", DipsIconLibraryMap.SetDelete.Name));
        }
        return items;
    }

    /// <summary>
    /// Draws the primary window of the wrapped pair. Its setter writes back to the shared tracked
    /// item and raises the derived properties.
    /// </summary>
    public class PrimaryFreehandSetWindowEntity : SetWindowEntity
    {
        public PrimaryFreehandSetWindowEntity(ITrackableSetItem<SetEntityInfo> objectReference, SettableState<Color> color, SettableState<SetWindowEntityVisibility> options, IVisibilityObjectManager manager, DynamicValue<eVectorMode> vectorMode) : base(objectReference, color, options, manager, vectorMode)
        {
        }
        
        public WrappedFreehandWindow WrappedFreehandWindow => TrackableSetItem.Value.SetWindowEntityInfo.WrappedFreehandSetWindow;
        public DipsAPI.FreehandWindow FreehandWindow
        {
            get => TrackableSetItem.Value.SetWindowEntityInfo.WrappedFreehandSetWindow.PrimaryWindow;
            set
            {
                var setEntityInfo = TrackableSetItem.Value;
                setEntityInfo.SetWindowEntityInfo.WrappedFreehandSetWindow.PrimaryWindow = value;

                TrackableSetItem.SetState(setEntityInfo).Do();
                
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Window));
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Converts each API polygon point with `ToData` into a new data-layer window on every
        /// read, keeping the `IsWrapped` flag.
        /// </summary>
        public override IPoleWindow Window => new DipsData.FeatureAnalysis.FreehandWindow(
            FreehandWindow.Polygon
                .Select(x => x.ToData())
                .ToList(), 
            FreehandWindow.IsWrapped
        );
    }

    /// <summary>
    /// Mirrors the primary entity but reads and writes `SecondaryWindow`.
    /// </summary>
    public class SecondaryFreehandSetWindowEntity : SetWindowEntity
    {
        public SecondaryFreehandSetWindowEntity(ITrackableSetItem<SetEntityInfo> objectReference, SettableState<Color> color, SettableState<SetWindowEntityVisibility> options, IVisibilityObjectManager manager, DynamicValue<eVectorMode> vectorMode) : base(objectReference, color, options, manager, vectorMode)
        {
        }
        
        public WrappedFreehandWindow WrappedFreehandWindow => TrackableSetItem.Value.SetWindowEntityInfo.WrappedFreehandSetWindow;
        public DipsAPI.FreehandWindow FreehandWindow
        {
            get => TrackableSetItem.Value.SetWindowEntityInfo.WrappedFreehandSetWindow.SecondaryWindow;
            set
            {
                var setEntityInfo = TrackableSetItem.Value;
                setEntityInfo.SetWindowEntityInfo.WrappedFreehandSetWindow.SecondaryWindow = value;

                TrackableSetItem.SetState(setEntityInfo).Do();
                
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Window));
                OnPropertyChanged(nameof(Settings));
            }
        }

        public override IPoleWindow Window => new DipsData.FeatureAnalysis.FreehandWindow(
            FreehandWindow.Polygon
                .Select(x => x.ToData())
                .ToList(), 
            FreehandWindow.IsWrapped
        );
    }
}
