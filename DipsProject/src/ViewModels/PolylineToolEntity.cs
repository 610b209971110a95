/*
 * Wraps one tracked polyline tool record for the view. Properties read straight from the record's
 * current value, and each setter deep-clones that value, changes one field and submits the clone
 * through SetState(...).Do(). Edit, delete and copy commands are all built through one
 * CommandBuilder. Editing shows a temporary copy of the tool from the ToolManager together with a
 * dialog, and writes the dialog's model back only when the dialog reports success. When the record
 * raises ValueChanged, notifications for the derived properties refresh bindings, and Dispose must
 * be called to detach from that event.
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
    public partial class PolylineToolEntity : ObservableValidator, IEntityInstance<PolylineToolEntityInfo>, IGroupableVisibilityObject, IContextMenuProvider
    {
        /// <summary>
        /// Creates all three commands of this view model and is disposed together with it in
        /// Dispose.
        /// </summary>
        private readonly CommandBuilder _commandBuilder;
        public PolylineToolEntity(ITrackableSetItem<PolylineToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager)
        {
            _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
            this.TrackableSetItem = objectReference;
            TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;
            // The dialog launcher is requested once over the default messenger and captured by the
            // edit command for every later run.
            IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            // This body receives a completion callback, which is called only at the end of the
            // dialog's Closing handler, after the result is applied and the temporary tool is
            // removed.
            this.EditToolCommand = _commandBuilder.CreateCommand("Edit polyline tool", (complete) =>
            {
                // Set first so IsVisible turns false and the stored tool is hidden while its
                // temporary copy is shown for editing.
                this.IsEditing = true;

                TempPolylineToolEntity tempToolEntity = toolManager.AddTempPolylineTool(Tool);
                tempToolEntity.EntityMode = eEntityMode.Edit;

                PolylineToolDialogVM dialogVM = new PolylineToolDialogVM(tempToolEntity);
                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = eEntityMode.Idle;
                    // A dialog closed without success leaves the record unchanged; only the
                    // temporary copy is discarded.
                    if (dialogVM.DialogResult)
                        this.TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                    toolManager.RemoveTempPolylineTool(tempToolEntity);
                    this.IsEditing = false;
                    dialogVM.Dispose();
                    complete();
                };

                dialogLauncher.ShowDialog(dialogVM);
            });
            this.DeleteCommand = _commandBuilder.CreateCommand("Delete polyline tool", () =>
            {
                GetDeleteAction().Do();
            });
            this.CopyToolCommand = _commandBuilder.CreateCommand("Copy polyline tool", () => 
            {
                // The protobuf deep clone gives the new entry its own object graph, so later edits
                // to either tool do not touch the other.
                var newTool = Serializer.DeepClone(Tool);
                toolManager.PolylineTools.Append(ProtoReference<PolylineToolEntityInfo>.Create(newTool)).Rename("Copy polyline tool").Do();
            });
        }
        public void Dispose()
        {
            // Detaches from the record's event so the record no longer calls into this instance;
            // every constructed instance needs this call.
            TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
            _commandBuilder.Dispose();
        }
        /// <summary>
        /// Raises notifications for every property read from the record's value, since none of them
        /// keeps its own copy.
        /// </summary>
        private void OnToolEntityInfoChanged(PolylineToolEntityInfo tool)
        {
            this.OnPropertyChanged(nameof(Tool));
            this.OnPropertyChanged(nameof(IsVisible));
            this.OnPropertyChanged(nameof(Name));
            this.OnPropertyChanged(nameof(Color));
            this.OnPropertyChanged(nameof(LineWidth));
        }
        public ITrackableSetItem<PolylineToolEntityInfo> TrackableSetItem { get; }
        public PolylineToolEntityInfo Tool => TrackableSetItem.Value;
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
                isEditing = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
        public bool IsVisible
        {
            // Example: a stored IsVisible of true with IsEditing true gives false; once editing
            // ends, the same record gives true again.
            get => TrackableSetItem.Value.IsVisible && !IsEditing;
            set
            {
                // The value is cloned rather than changed in place so the new state reaches the
                // record only through SetState. While editing, setting true is stored, but the
                // getter still returns false.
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
        public IRelayCommand EditToolCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand CopyToolCommand { get; }
        public string Name => TrackableSetItem.Value.Name;

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            List<ContextMenuItemModel> result = new List<ContextMenuItemModel>();

            // While editing, the list is empty, so edit, delete and copy cannot start while the
            // dialog is open.
            if (!this.IsEditing)
            {
                result.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Polyline Tool", IconLibraryMap.EditTool.Name));
                result.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Polyline Tool", IconLibraryMap.ToolDelete.Name));
                result.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Polyline Tool", IconLibraryMap.FileCopy.Name));
            }

            return result;
        }
    }
}
