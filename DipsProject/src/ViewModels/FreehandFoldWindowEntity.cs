/*
 * View-model for a freehand fold window made of a primary and a secondary polygon, both held in
 * one tracked FoldEntityInfo record. The constructor builds two nested FoldWindowEntity children
 * over the same record, colour, options and vector mode. It then subscribes itself to those same
 * sources and registers with the visibility manager, so the parent and both children react to each
 * change. Editing and parent-visibility flags are pushed down to the children. The edit command
 * hides everything, edits two temporary windows in a dialog, and on close writes any accepted
 * result back, removes the temporaries and clears the editing flags before completing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using eVectorMode = DipsAPI.eVectorMode;

namespace DipsProject.ViewModels;

public class FreehandFoldWindowEntity : ObservableValidator, IFoldWindowEntity, IDeletableVisibilityObject, IContextMenuProvider
{
    private readonly CommandBuilder _commandBuilder;

    public FreehandFoldWindowEntity(
        ITrackableSetItem<FoldEntityInfo> objectReference,
        SettableState<Color> color,
        SettableState<FoldWindowEntityVisibility> options,
        IVisibilityObjectManager manager,
        IOperationManager operationManager,
        IUndoRedoManager undoRedoManager,
        FoldManager foldManager,
        DynamicValue<eOrientationConvention> reportingOrientationConvention,
        StateTrackedSet<FoldEntityInfo> folds,
        DynamicValue<eVectorMode> vectorMode)
    {
        // Commands built here use the operation and undo managers; the builder is disposed in
        // Dispose.
        this._commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

        // Each child registers itself with the manager in its base constructor, so one fold adds
        // three objects: both children and this parent.
        this.PrimaryWindowEntity = new PrimaryFreehandFoldWindowEntity(objectReference, color, options, manager, vectorMode);
        this.SecondaryWindowEntity = new SecondaryFreehandFoldWindowEntity(objectReference, color, options, manager, vectorMode);

        this.TrackableSetItem = objectReference;
        this.TrackableSetItem.ValueChanged += OnFoldEntityInfoChanged;

        this.options = options;
        this.options.ValueChanged += OnOptionsChanged;

        this.color = color;
        this.color.ValueChanged += OnColorChanged;

        this.vectorMode = vectorMode;
        this.vectorMode.ValueChanged += OnVectorModeChanged;

        VisibilityObjectManager = manager;
        VisibilityObjectManager.Add(this);

        // The dialog launcher is fetched once, by a request message sent through the default
        // messenger.
        IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        this.EditFoldCommand = this._commandBuilder.CreateCommand(
            "Edit freehand fold window",
            (complete) =>
            {
                // The group of this entity must contain a FoldEntity; First() throws
                // InvalidOperationException otherwise.
                var foldEntity = VisibilityObjectManager.GetAllGroupedObjects(this, false).OfType<FoldEntity>().First();
                // Editing hides this entity and both children, since IsVisible requires that they
                // are not being edited; the fold entity is flagged too.
                this.IsEditing = true;
                foldEntity.IsEditing = true;

                // Temporary windows copy the current colour, name and each polygon, so the dialog
                // edits copies and the stored record changes only on acceptance.
                var tempPrimaryFoldWindowInfo = new EntityManager.TempFoldWindowInfo(Color, Name, PrimaryWindowEntity.Window);
                var tempPrimaryFoldWindowEntity = foldManager.AddTempFoldWindow(tempPrimaryFoldWindowInfo);

                var tempSecondaryFoldWindowInfo = new EntityManager.TempFoldWindowInfo(Color, Name, SecondaryWindowEntity.Window);
                var tempSecondaryFoldWindowEntity = foldManager.AddTempFoldWindow(tempSecondaryFoldWindowInfo);

                tempPrimaryFoldWindowEntity.EntityMode = eEntityMode.Idle;
                tempSecondaryFoldWindowEntity.EntityMode = eEntityMode.Idle;

                var dialogVM = new FreehandFoldWindowDialogVM(
                    tempPrimaryFoldWindowEntity,
                    tempSecondaryFoldWindowEntity,
                    reportingOrientationConvention,
                    name =>
                {
                    // Name check used by the dialog: it excludes this fold by proto reference and
                    // then compares IDs ignoring case. For example, "f1" is rejected when another
                    // fold is "F1", but keeping this fold's own name is accepted.
                    bool isDuplicate = folds.GetAllTrackedStates
                        .Where(x => !x.GetProtoReference().Equals(TrackableSetItem.GetProtoReference()))
                        .Any(x => string.Equals(x.Value.ID, name, System.StringComparison.OrdinalIgnoreCase));
                    return !isDuplicate;
                }
                );

                dialogVM.Closing += (o, e) =>
                {
                    tempPrimaryFoldWindowEntity.EntityMode = eEntityMode.Idle;
                    tempSecondaryFoldWindowEntity.EntityMode = eEntityMode.Idle;

                    // Cancelling leaves the record untouched. On acceptance the colour is taken
                    // from the fold entity and not from the dialog.
                    if (dialogVM.DialogResult)
                    {
                        // A whole new record replaces the old one, which fires
                        // OnFoldEntityInfoChanged here and in both children.
                        this.TrackableSetItem.SetState(new FoldEntityInfo
                        {
                            Color = foldEntity.Color,
                            ID = dialogVM.Name,
                            FoldWindowEntityInfo = dialogVM.GetModel()
                        }).Do();
                    }

                    // Temporaries are removed whether or not the dialog was accepted.
                    foldManager.RemoveTempFoldWindow(tempPrimaryFoldWindowEntity);
                    foldManager.RemoveTempFoldWindow(tempSecondaryFoldWindowEntity);

                    this.IsEditing = false;
                    foldEntity.IsEditing = false;
                    // complete() runs only after cleanup and the flag reset, so the command ends
                    // with everything visible again.
                    complete();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            },
            () => vectorMode.Value == eVectorMode.Pole);

        // Deleting removes this record from its tracked set through RemoveSelf.
        this.DeleteCommand = this._commandBuilder.CreateCommand(
            "Delete fold",
            () => GetDeleteAction().Do());
    }

    /// <summary>
    /// Unsubscribes the parent's own handlers and releases the command builder.
    /// </summary>
    public void Dispose()
    {
        this.TrackableSetItem.ValueChanged -= OnFoldEntityInfoChanged;
        this.options.ValueChanged -= OnOptionsChanged;
        this.color.ValueChanged -= OnColorChanged;
        this.vectorMode.ValueChanged -= OnVectorModeChanged;

        this._commandBuilder.Dispose();
    }

    public ITrackableSetItem<FoldEntityInfo> TrackableSetItem { get; }


    /// <summary>
    /// Parent editing flag; its setter copies the value into both children.
    /// </summary>
    private bool isEditing;

    private readonly SettableState<FoldWindowEntityVisibility> options;

    private readonly DynamicValue<eVectorMode> vectorMode;

    public readonly SettableState<Color> color;

    public IStateChangingActionContext GetDeleteAction() => this.TrackableSetItem.RemoveSelf();

    /// <summary>
    /// The setter writes into the record returned by Value and then submits that record back
    /// through SetState.
    /// </summary>
    public WrappedFreehandWindow WrappedFreehandWindow
    {
        get => this.TrackableSetItem.Value.FoldWindowEntityInfo.WrappedFreehandFoldWindow;
        set
        {
            var foldEntityInfo = this.TrackableSetItem.Value;
            foldEntityInfo.FoldWindowEntityInfo.WrappedFreehandFoldWindow = value;
            this.TrackableSetItem.SetState(foldEntityInfo).Do();
        }
    }

    public PrimaryFreehandFoldWindowEntity PrimaryWindowEntity { get; }

    public SecondaryFreehandFoldWindowEntity SecondaryWindowEntity { get; }

    /// <summary>
    /// Built fresh on each read from the two children's windows. The casts hold because both child
    /// overrides return DipsData.FeatureAnalysis.FreehandWindow.
    /// </summary>
    public IPoleWindow Window => new FreehandWindowWrapped((DipsData.FeatureAnalysis.FreehandWindow)this.PrimaryWindowEntity.Window, (DipsData.FeatureAnalysis.FreehandWindow)this.SecondaryWindowEntity.Window);

    public bool IsEditing
    {
        get => isEditing;
        set
        {
            isEditing = value;

            this.PrimaryWindowEntity.IsEditing = value;
            this.SecondaryWindowEntity.IsEditing = value;

            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsVisible
    {
        get => this.options.Value.IsVisible && !this.IsEditing && this.vectorMode.Value == eVectorMode.Pole;
        set
        {
            var newOptions = ProtoBuf.Serializer.DeepClone(this.options.Value);
            newOptions.IsVisible = value;
            this.options.SetState(newOptions).Do();
        }
    }

    /// <summary>
    /// Reads the primary child only; the setter writes both children, so they stay equal when set
    /// through here.
    /// </summary>
    public bool IsParentVisible
    {
        get => this.PrimaryWindowEntity.IsParentVisible;
        set
        {
            this.PrimaryWindowEntity.IsParentVisible = value;
            this.SecondaryWindowEntity.IsParentVisible = value;
            OnPropertyChanged(nameof(IsParentVisible));
        }
    }

    private void OnFoldEntityInfoChanged(FoldEntityInfo foldEntityInfo)
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Window));
    }

    private void OnOptionsChanged(FoldWindowEntityVisibility options)
    {
        OnPropertyChanged(nameof(IsVisible));
    }

    private void OnVectorModeChanged(eVectorMode mode)
    {
        OnPropertyChanged(nameof(IsVisible));
    }

    private void OnColorChanged(Color color)
    {
        OnPropertyChanged(nameof(Color));
    }

    public Color Color
    {
        get => this.color.Value;
        set => this.color.SetState(value).Do();
    }

    public IRelayCommand EditFoldCommand { get; }

    public IRelayCommand DeleteCommand { get; }

    /// <summary>
    /// Same ID source as both children, so all three show one name.
    /// </summary>
    public string Name => this.WrappedFreehandWindow.ID;

    /// <summary>
    /// Child view-model exposing the primary polygon of the shared wrapped window.
    /// </summary>
    public class PrimaryFreehandFoldWindowEntity(
    ITrackableSetItem<FoldEntityInfo> objectReference,
    SettableState<Color> color,
    SettableState<FoldWindowEntityVisibility> options,
    IVisibilityObjectManager manager,
    DynamicValue<eVectorMode> vectorMode)
        : FoldWindowEntity(objectReference, color, options, manager, vectorMode)
    {
        public WrappedFreehandWindow WrappedFreehandWindow =>
            this.TrackableSetItem.Value.FoldWindowEntityInfo.WrappedFreehandFoldWindow;

        public DipsAPI.FreehandWindow FreehandWindow
        {
            get => this.TrackableSetItem.Value.FoldWindowEntityInfo.WrappedFreehandFoldWindow.PrimaryWindow;
            set
            {
                // Edits the current record in place, submits it, then announces Name and Window
                // directly as well as through the record change handler.
                var foldEntityInfo = this.TrackableSetItem.Value;
                foldEntityInfo.FoldWindowEntityInfo.WrappedFreehandFoldWindow.PrimaryWindow = value;
                this.TrackableSetItem.SetState(foldEntityInfo).Do();
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Window));
            }
        }

        public override string Name => this.WrappedFreehandWindow.ID;

        /// <summary>
        /// Converts each API polygon point with ToData and keeps the IsWrapped flag; a new window
        /// is built on each read.
        /// </summary>
        public override IPoleWindow Window => new DipsData.FeatureAnalysis.FreehandWindow(
            this.FreehandWindow.Polygon.Select(x => x.ToData()).ToList(),
            this.FreehandWindow.IsWrapped
        );
    }

    /// <summary>
    /// Child view-model exposing the secondary polygon of the same wrapped window.
    /// </summary>
    public class SecondaryFreehandFoldWindowEntity(
    ITrackableSetItem<FoldEntityInfo> objectReference,
    SettableState<Color> color,
    SettableState<FoldWindowEntityVisibility> options,
    IVisibilityObjectManager manager,
    DynamicValue<eVectorMode> vectorMode)
        : FoldWindowEntity(objectReference, color, options, manager, vectorMode)
    {
        public WrappedFreehandWindow WrappedFreehandWindow =>
            this.TrackableSetItem.Value.FoldWindowEntityInfo.WrappedFreehandFoldWindow;

        public DipsAPI.FreehandWindow FreehandWindow
        {
            get => this.TrackableSetItem.Value.FoldWindowEntityInfo.WrappedFreehandFoldWindow.SecondaryWindow;
            set
            {
                // Same update pattern as the primary child, applied to SecondaryWindow.
                var foldEntityInfo = this.TrackableSetItem.Value;
                foldEntityInfo.FoldWindowEntityInfo.WrappedFreehandFoldWindow.SecondaryWindow = value;
                this.TrackableSetItem.SetState(foldEntityInfo).Do();
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Window));
            }
        }

        public override string Name => this.WrappedFreehandWindow.ID;

        public override IPoleWindow Window => new DipsData.FeatureAnalysis.FreehandWindow(
            this.FreehandWindow.Polygon.Select(x => x.ToData()).ToList(),
            this.FreehandWindow.IsWrapped
        );
    }

    public IVisibilityObjectManager VisibilityObjectManager { get; }

    /// <summary>
    /// The list is empty while editing, so no edit or delete can start during an open edit;
    /// otherwise it holds the edit and delete items.
    /// </summary>
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        List<ContextMenuItemModel> result = [];
        if (!this.IsEditing)
        {
            result.Add(ContextMenuBuilder.CreateEditItem(this.EditFoldCommand, "Fold Window", DipsIconLibraryMap.FoldAnalysisEdit.Name));
            result.Add(ContextMenuBuilder.CreateDeleteItem(this.DeleteCommand, "Fold Window", DipsIconLibraryMap.FoldAnalysisDelete.Name));
        }
        return result;
    }
}
