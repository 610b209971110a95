/*
 * Wraps one tracked rectangle tool record for the view, covering its line format and its fill
 * format. Every getter reads from the record's current value. Every setter deep-clones that value,
 * changes one field and submits the clone through SetState(...).Do(), so the current object is
 * never mutated directly. The edit command puts a temporary copy from the ToolManager on screen
 * while a dialog runs, and applies the dialog's model only when the dialog succeeds. Copy appends
 * a cloned record to the manager's rectangle set. ValueChanged drives the change notifications,
 * and Dispose detaches from it.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Commands;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System.Linq;
using ProtoBuf;

namespace DipsProject.ViewModels
{
    public partial class RectangleToolEntity : ObservableValidator, IEntityInstance<RectangleToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
    {
        /// <summary>
        /// Builds the edit, delete and copy commands, and is disposed with this view model.
        /// </summary>
        private readonly CommandBuilder _commandBuilder;
        public RectangleToolEntity(ITrackableSetItem<RectangleToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager)
        {
            _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
            this.TrackableSetItem = objectReference;
            TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;
            // Fetched once at construction through the default messenger; the edit command reuses
            // this launcher each time it runs.
            IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            // The completion callback passed in here is invoked last in the Closing handler, after
            // the temporary tool is gone and IsEditing is cleared.
            this.EditToolCommand = _commandBuilder.CreateCommand("Edit rectangle tool", (complete) =>
            {
                this.IsEditing = true;

                // The temporary entity is built from the current record value, and its mode is set
                // to Edit before the dialog sees it.
                TempRectangleToolEntity tempToolEntity = toolManager.AddTempRectangleTool(Tool);
                tempToolEntity.EntityMode = eEntityMode.Edit;

                RectangleToolDialogVM dialogVM = new RectangleToolDialogVM(tempToolEntity);
                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;
                    // Only a successful dialog writes back; otherwise the record keeps its prior
                    // value and only the temporary tool is removed.
                    if (dialogVM.DialogResult)
                        this.TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                    toolManager.RemoveTempRectangleTool(tempToolEntity);
                    this.IsEditing = false;
                    dialogVM.Dispose();
                    complete();
                };

                dialogLauncher.ShowDialog(dialogVM);
            });
            this.DeleteCommand = _commandBuilder.CreateCommand("Delete rectangle tool", () =>
            {
                GetDeleteAction().Do();
            });
            this.CopyToolCommand = _commandBuilder.CreateCommand("Copy rectangle tool", () =>
            {
                // Cloning first keeps the copy's object graph separate from the original's, so
                // editing one never changes the other.
                var newTool = Serializer.DeepClone(Tool);
                toolManager.RectangleTools.Append(ProtoReference<RectangleToolEntityInfo>.Create(newTool)).Rename("Copy rectangle tool").Do();
            });
        }
        public void Dispose()
        {
            // Unsubscribes from the record so the record no longer calls into this instance; call
            // this once for each constructed instance.
            TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
            _commandBuilder.Dispose();
        }
        /// <summary>
        /// Notifies every record-derived property, including the two fill properties, whenever the
        /// record reports a new value.
        /// </summary>
        private void OnToolEntityInfoChanged(RectangleToolEntityInfo tool)
        {
            this.OnPropertyChanged(nameof(Tool));
            this.OnPropertyChanged(nameof(IsVisible));
            this.OnPropertyChanged(nameof(Name));
            this.OnPropertyChanged(nameof(Color));
            this.OnPropertyChanged(nameof(LineWidth));
            this.OnPropertyChanged(nameof(ApplyFill));
            this.OnPropertyChanged(nameof(FillColor));
        }
        public ITrackableSetItem<RectangleToolEntityInfo> TrackableSetItem { get; }
        public RectangleToolEntityInfo Tool => TrackableSetItem.Value;
        public IStateChangingActionContext GetDeleteAction()
        {
            return this.TrackableSetItem.RemoveSelf();
        }
        [ObservableProperty]
        private bool isParentVisible;
        private bool isEditing;
        public bool IsEditing
        {
            get => isEditing;
            set
            {
                // IsVisible is raised here because its getter combines the record flag with this
                // field.
                isEditing = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
        public bool IsVisible
        {
            // Example: a record with IsVisible true reads as false while IsEditing is true, so
            // only the temporary copy appears.
            get => TrackableSetItem.Value.IsVisible && !IsEditing;
            set
            {
                // The same clone, change and SetState pattern appears in every setter below; the
                // record's current object is never edited in place.
                var newValue = Serializer.DeepClone(TrackableSetItem.Value);
                newValue.IsVisible = value;
                TrackableSetItem.SetState(newValue).Do();
            }
        }
        public Color Color
        {
            get => TrackableSetItem.Value.LineFormat.LineColor;
            set
            {
                var newValue = Serializer.DeepClone(TrackableSetItem.Value);
                newValue.LineFormat.LineColor = value;
                TrackableSetItem.SetState(newValue).Do();
            }
        }
        public int LineWidth
        {
            get => TrackableSetItem.Value.LineFormat.LineWidth;
            set
            {
                var newValue = Serializer.DeepClone(TrackableSetItem.Value);
                newValue.LineFormat.LineWidth = value;
                TrackableSetItem.SetState(newValue).Do();
            }
        }
        public bool ApplyFill
        {
            get => TrackableSetItem.Value.FillFormat.ApplyFill;
            set
            {
                // ApplyFill and FillColor are stored separately, so setting one leaves the other
                // unchanged.
                var newValue = Serializer.DeepClone(TrackableSetItem.Value);
                newValue.FillFormat.ApplyFill = value;
                TrackableSetItem.SetState(newValue).Do();
            }
        }
        public Color FillColor
        {
            get => TrackableSetItem.Value.FillFormat.FillColor;
            set
            {
                var newValue = Serializer.DeepClone(TrackableSetItem.Value);
                newValue.FillFormat.FillColor = value;
                TrackableSetItem.SetState(newValue).Do();
            }
        }
        public IRelayCommand EditToolCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand CopyToolCommand { get; }
        public string Name => TrackableSetItem.Value.Name;

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            List<ContextMenuItemModel> result = new List<ContextMenuItemModel>();

            // Nothing is offered while editing, which keeps a second edit, a delete or a copy from
            // starting during the dialog.
            if (!this.IsEditing)
            {
                result.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Rectangle Tool", IconLibraryMap.EditTool.Name));
                result.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Rectangle Tool", IconLibraryMap.ToolDelete.Name));
                result.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Rectangle Tool", IconLibraryMap.FileCopy.Name));
            }

            return result;
        }
    }
}
