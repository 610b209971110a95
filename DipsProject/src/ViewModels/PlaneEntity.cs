/*
 * Acts as the view model for one user plane, reading and writing its state through three tracked
 * holders: the plane record in TrackableSetItem, the color in a SettableState<Color> and the
 * display options in a SettableState<PlaneEntityVisibility>. Each setter builds a new value and
 * commits it with SetState(...).Do(). The holders' ValueChanged events come back through handlers
 * that raise property notifications, so bindings refresh after the commit and not at assignment.
 * The constructor builds the commands for editing lineations, editing the plane and deleting, and
 * editing the plane shows a temporary plane while a dialog is open. Dispose detaches the three
 * handlers and disposes the command builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipsAPI;
using LORRAVIA.CommonCode;
using System.Drawing;
using CommunityToolkit.Mvvm.Input;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.Commands;
using System.ComponentModel.DataAnnotations;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ProtoBuf;

namespace DipsProject.ViewModels;

public partial class PlaneEntity : ObservableValidator, IPlaneEntity, IContextMenuProvider
{
    public Plane UserPlane
    {
        get
        {
            return TrackableSetItem.Value.Plane;
        }
        set
        {
            // Changes only the Plane of the current info and keeps its other fields, then commits
            // through the item; Name and Plane are re-raised when the item's ValueChanged fires.
            PlaneEntityInfo newObject = TrackableSetItem.Value;
            newObject.Plane = value;
            TrackableSetItem.SetState(newObject).Do();
        }
    }
    public ITrackableSetItem<PlaneEntityInfo> TrackableSetItem { get; }
    /// <summary>
    /// Returns the removal action without running it; DeleteCommand calls Do on it.
    /// </summary>
    public IStateChangingActionContext GetDeleteAction()
    {
        return TrackableSetItem.RemoveSelf();
    }
    private readonly CommandBuilder _commandBuilder;
    private readonly SettableState<PlaneEntityVisibility> options;
    /// <summary>
    /// True while the edit-plane dialog is open; it hides this entity through IsVisible and empties
    /// its context menu.
    /// </summary>
    private bool isEditing = false;
    [ObservableProperty]
    private bool isParentVisible;
    public readonly SettableState<Color> color;
    /// <summary>
    /// The lineation list from the last notification, compared in OnOptionsChanged so that
    /// Lineations is raised only when its data changed.
    /// </summary>
    private List<Lineation> _previousLineations;
    public PlaneEntity(
        ITrackableSetItem<PlaneEntityInfo> objectReference,
        SettableState<Color> color,
        SettableState<PlaneEntityVisibility> options,
        IOperationManager operationManager,
        IUndoRedoManager undoRedoManager,
        UserPlaneManager userPlaneManager,
        DynamicValue<eOrientationConvention> reportingOrientationConvention,
        StateTrackedSet<PlaneEntityInfo> userPlanes,
        bool canEditUserPlane)
    {
        _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
        TrackableSetItem = objectReference;
        TrackableSetItem.ValueChanged += OnPlaneEntityInfoChanged;
        this.options = options;
        this.options.ValueChanged += OnOptionsChanged;
        this.color = color;
        this.color.ValueChanged += OnColorChanged;

        // Seeded with the current list so that a first options change that only toggles visibility
        // does not raise Lineations.
        _previousLineations = options.Value.Options.Lineations;

        // Gets the dialog launcher from the default weak-reference messenger once; both dialog
        // commands capture this instance.
        IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

        // The command is given a complete callback, which is called from Closing so the operation
        // ends whether the dialog is accepted or cancelled.
        this.EditLineationsCommand = _commandBuilder.CreateCommand("Edit lineations", (complete) =>
        {
            LineationsDialogVM vm = new LineationsDialogVM(this.Lineations);

            vm.Closing += (o, e) =>
            {
                if(vm.DialogResult)
                {
                    // Assigning Lineations commits a cloned options state, which then fires
                    // OnOptionsChanged.
                    this.Lineations = vm.LineationList.Select(x => x.Lineation).ToList();
                }
                complete();
            };

            dialogLauncher.ShowDialog(vm, waitForClose: true);
        });

        this.EditPlaneCommand = _commandBuilder.CreateCommand("Edit user plane",
            (complete) =>
            {
                // Hides this entity while a temporary copy of the plane is shown for editing.
                this.IsEditing = true;
                EntityManager.TempUserPlaneInfo tempUserPlaneInfo = new EntityManager.TempUserPlaneInfo(this.Color, this.Name, this.Plane);
                TempPlaneEntity tempPlaneEntity = userPlaneManager.AddTempUserPlane(tempUserPlaneInfo);
                tempPlaneEntity.EntityMode = eEntityMode.Edit;
                UserPlaneDialogVM dialogVM = new UserPlaneDialogVM(
                    ent: tempPlaneEntity,
                    convention: reportingOrientationConvention,
                    nameValidator: (name) =>
                    {
                        // A name is valid when no other tracked plane has the same ID, ignoring
                        // case; this item is left out so keeping its current name passes. For
                        // example, if another plane is "J1", then "j1" is rejected.
                        return !userPlanes.GetAllTrackedStates.Where(x => x != this.TrackableSetItem).Where(x => string.Equals(x.Value.Plane.ID, name, StringComparison.OrdinalIgnoreCase)).Any();
                    });

                dialogVM.Closing += (o, e) =>
                {
                    tempPlaneEntity.EntityMode = eEntityMode.Idle;
                    if (dialogVM.DialogResult)
                    {
                        // Replaces the whole record with the dialog's color, name and pole
                        // bearing, with Quantity and Weight set to 1.
                        this.TrackableSetItem.SetState(new PlaneEntityInfo()
                        {
                            Color = dialogVM.EntityColor,
                            Plane = new DipsAPI.Plane()
                            {
                                ID = dialogVM.Name,
                                Pole = dialogVM.PlaneOrientation.Bearing.ToAPI(),
                                Quantity = 1,
                                Weight = 1
                            }
                        }).Do();
                    }
                    // Runs on both accept and cancel, so the temporary plane is removed and this
                    // entity is shown again.
                    userPlaneManager.RemoveTempUserPlane(tempPlaneEntity);
                    this.IsEditing = false;

                    dialogVM.Dispose();
                    complete();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            },
            () => canEditUserPlane);

        this.DeleteCommand = _commandBuilder.CreateCommand("Delete user plane",
            () => this.GetDeleteAction().Do());
    }
    public void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnPlaneEntityInfoChanged;
        options.ValueChanged -= OnOptionsChanged;
        color.ValueChanged -= OnColorChanged;
        _commandBuilder.Dispose();
    }
    private void OnPlaneEntityInfoChanged(PlaneEntityInfo planeEntityInfo)
    {
        // Raised on every change of the tracked record, whatever its source, because Name and
        // Plane both derive from it.
        this.OnPropertyChanged(nameof(Name));
        this.OnPropertyChanged(nameof(Plane));
    }

    private void OnOptionsChanged(PlaneEntityVisibility options)
    {
        this.OnPropertyChanged(nameof(this.IsVisible));
        this.OnPropertyChanged(nameof(this.ShowPlane));
        this.OnPropertyChanged(nameof(this.ShowMarkerTicks));
        this.OnPropertyChanged(nameof(this.ShowPole));
        this.OnPropertyChanged(nameof(this.ShowDaylightEnvelope));
        this.OnPropertyChanged(nameof(this.ShowPoleLabel));
        this.OnPropertyChanged(nameof(this.ShowPlaneLabel));
        this.OnPropertyChanged(nameof(this.ShowLineations));
        // Only notify Lineations changed if the lineations data actually changed,
        // not just visibility (ShowLineations).
        var currentLineations = options.Options.Lineations;
        // A null previous list always forces a notification; the snapshot is updated only when a
        // notification is raised.
        if (_previousLineations == null || !LineationsEqual(_previousLineations, currentLineations))
        {
            this.OnPropertyChanged(nameof(this.Lineations));
            _previousLineations = currentLineations;
        }
    }
    public bool IsEditing
    {
        get { return isEditing; }
        // Raises IsVisible, because the visible state depends on this flag.
        set { isEditing = value; OnPropertyChanged(nameof(this.IsVisible)); }
    }
    public bool IsVisible
    {
        get
        {
            // Shown only when the stored visibility is on and no edit is in progress.
            return options.Value.IsVisible && IsEditing == false;
        }
        set
        {
            // A protobuf deep clone is modified and committed, so the held state object is never
            // changed in place.
            PlaneEntityVisibility newValue = Serializer.DeepClone(options.Value);
            newValue.IsVisible = value;
            options.SetState(newValue).Do();
        }
    }
    /// <summary>
    /// True only when both the parent and this entity are visible.
    /// </summary>
    public bool IsEffectivelyVisible => IsParentVisible && IsVisible;
    public DipsData.FeatureAnalysis.Plane Plane
    {
        get
        {
            // Builds a new data-layer plane from the pole on each read.
            return new DipsData.FeatureAnalysis.Plane(this.UserPlane.Pole.ToData());
        }
    }
    private void OnColorChanged(Color color)
    {
        OnPropertyChanged(nameof(this.Color));
    }
    public Color Color
    {
        get { return color.Value; }
        set { color.SetState(value).Do(); }
    }
    public bool ShowPlane
    {
        get
        {
            return options.Value.Options.PlaneOptions.ShowPlane;
        }
        set
        {
            // Uses the same clone, modify and commit pattern as the other option setters, which
            // leads back to OnOptionsChanged.
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.PlaneOptions.ShowPlane = value;
            options.SetState(newOptions).Do();
        }
    }
    public bool ShowMarkerTicks
    {
        get
        {
            return options.Value.Options.PlaneOptions.ShowMarkerTicks;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.PlaneOptions.ShowMarkerTicks = value;
            options.SetState(newOptions).Do();
        }
    }
    public bool ShowPole
    {
        get
        {
            return options.Value.Options.PlaneOptions.ShowPole;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.PlaneOptions.ShowPole = value;
            options.SetState(newOptions).Do();
        }
    }
    public bool ShowDaylightEnvelope
    {
        get
        {
            return options.Value.Options.PlaneOptions.ShowDaylightEnvelope;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.PlaneOptions.ShowDaylightEnvelope = value;
            options.SetState(newOptions).Do();
        }
    }
    public bool ShowPoleLabel
    {
        get
        {
            return options.Value.Options.PlaneOptions.ShowPoleLabel;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.PlaneOptions.ShowPoleLabel = value;
            options.SetState(newOptions).Do();
        }
    }
    public bool ShowPlaneLabel
    {
        get
        {
            return options.Value.Options.PlaneOptions.ShowPlaneLabel;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.PlaneOptions.ShowPlaneLabel = value;
            options.SetState(newOptions).Do();
        }
    }
    public bool ShowLineations
    {
        get
        {
            return options.Value.Options.ShowLineations;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.ShowLineations = value;
            options.SetState(newOptions).Do();
        }
    }

    public List<Lineation> Lineations
    {
        get
        {
            return options.Value.Options.Lineations;
        }
        set
        {
            PlaneEntityVisibility newOptions = Serializer.DeepClone(options.Value);
            newOptions.Options.Lineations = value;
            options.SetState(newOptions).Do();
        }
    }

    /// <summary>
    /// Compares the lists element by element in order: the counts must match, and each pair must
    /// have exactly equal angle radians and direction. A null list counts as unequal, so a null
    /// current list always causes a notification.
    /// </summary>
    private static bool LineationsEqual(List<Lineation> a, List<Lineation> b)
    {
        if (a == null || b == null || a.Count != b.Count) return false;
        for (int i = 0; i < a.Count; i++)
        {
            if (a[i].Angle.AngleRadians != b[i].Angle.AngleRadians ||
                a[i].Direction != b[i].Direction) return false;
        }
        return true;
    }

    public IRelayCommand EditPlaneCommand { get; }
    public IRelayCommand EditLineationsCommand { get; }

    public IRelayCommand DeleteCommand { get; }
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        List<ContextMenuItemModel> items = new List<ContextMenuItemModel>();
        // While editing, the menu is empty, so the plane cannot be edited again or deleted in the
        // middle of an edit.
        if (IsEditing == false)
        {
            items.Add(ContextMenuBuilder.CreateEditItem(this.EditPlaneCommand, "User Plane", DipsIconLibraryMap.UserPlaneEdit.Name));
            items.Add(ContextMenuBuilder.CreateDeleteItem(this.DeleteCommand, "User Plane", DipsIconLibraryMap.UserPlaneDelete.Name));
        }
        return items;

    }
    /// <summary>
    /// Name is the plane's ID, re-raised through OnPlaneEntityInfoChanged.
    /// </summary>
    public string Name => UserPlane.ID;
}
