/*
 * Presents one stored trend line tool, held in a trackable set item, with commands to edit, delete
 * and copy it. Every change goes through the set item as a state-changing action: setters clone
 * the current TrendLineToolEntityInfo, alter the copy and submit it with SetState. When the stored
 * value changes, the derived properties are announced again. Editing creates a temporary tool
 * through the ToolManager and hides this entity while the dialog is open. The dialog's model is
 * applied on close only if the dialog was accepted. Dispose detaches the entity from the set item
 * and releases the command builder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using System;
using System.ComponentModel.DataAnnotations;
using LORRAVIA.CommonCode;
using DipsAPI;
using ProtoBuf;
using AppAPI;
using LORRAVIA.IconLibrary;


namespace DipsProject.ViewModels
{
    public partial class TrendLineToolEntity : ObservableValidator, IEntityInstance<TrendLineToolEntityInfo>, IGroupableVisibilityObject, IVisibilityObject, IDisposable, IDeletableVisibilityObject, IContextMenuProvider
    {
        public ITrackableSetItem<TrendLineToolEntityInfo> TrackableSetItem { get; }
        public TrendLineToolEntityInfo Tool => TrackableSetItem.Value;

        private readonly CommandBuilder _commandBuilder;

        public TrendLineToolEntity(ITrackableSetItem<TrendLineToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager)
        {

            _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);


            TrackableSetItem = objectReference;
            TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

            EditToolCommand = _commandBuilder.CreateCommand(
            "Edit trend line tool",
            (Action complete) =>
            {
                // Hides this entity, through IsVisible, while the temporary copy is shown for
                // editing.
                IsEditing = true;

                var tempToolEntity = toolManager.AddTempTrendLineTool(Tool);
                tempToolEntity.EntityMode = EntityViewModels.eEntityMode.Edit;

                var dialogVM = new TrendLineDialogVM(tempToolEntity);
                // Closing reverses the edit setup in order. The temporary tool goes idle, an
                // accepted result is stored, the temporary tool is removed, this entity becomes
                // visible again and the dialog is disposed. The complete callback is invoked last
                // to finish the command.
                dialogVM.Closing += (o, e) =>
                {
                    tempToolEntity.EntityMode = EntityViewModels.eEntityMode.Idle;

                    if (dialogVM.DialogResult)
                    {
                        TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                    }

                    toolManager.RemoveTempTrendLineTool(tempToolEntity);

                    IsEditing = false;

                    dialogVM.Dispose();

                    complete.Invoke();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            });

            DeleteCommand = _commandBuilder.CreateCommand("Delete trend line tool", () =>
            {
                GetDeleteAction().Do();
            });

            CopyToolCommand = _commandBuilder.CreateCommand("Copy trend line tool", () =>
            {
                // The copy is a deep protobuf clone, so it shares no objects with the original and
                // keeps the original's name and settings.
                var newInfo = Serializer.DeepClone(Tool);
                // Appending the clone to the tool manager's set is itself a tracked action, and it
                // is renamed before it runs.
                toolManager.TrendLineTools.Append(ProtoReference<TrendLineToolEntityInfo>.Create(newInfo)).Rename("Copy trend line tool").Do();
            });
        }

        public void Dispose()
        {
            // Unsubscribing stops the set item from calling back into this entity after disposal.
            TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
            _commandBuilder.Dispose();
        }

        private void OnToolEntityInfoChanged(TrendLineToolEntityInfo tool)
        {
            OnPropertyChanged(nameof(Tool));
            OnPropertyChanged(nameof(IsVisible));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Color));
        }

        public IStateChangingActionContext GetDeleteAction()
        {
            return TrackableSetItem.RemoveSelf();
        }

        private bool isEditing = false;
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
            get
            {
                // Reports hidden while editing even when the stored tool is visible; setting
                // IsEditing raises this notification on each change.
                return TrackableSetItem.Value.IsVisible && !IsEditing;
            }
            set
            {
                // The stored value is not changed in place; a modified deep copy is submitted as
                // the new state instead.
                var tool = Serializer.DeepClone(TrackableSetItem.Value);
                tool.IsVisible = value;
                TrackableSetItem.SetState(tool).Do();
            }
        }

        public System.Drawing.Color Color
        {
            get => TrackableSetItem.Value.Color;

            set
            {
                var tool = Serializer.DeepClone(TrackableSetItem.Value);
                tool.Color = value;
                TrackableSetItem.SetState(tool).Do();
            }
        }

        public string Name { get => TrackableSetItem.Value.Name; }

        public IRelayCommand EditToolCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand CopyToolCommand { get; }

        public System.Collections.Generic.IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var menu = new System.Collections.Generic.List<ContextMenuItemModel>();

            // While editing, the menu is empty, so the tool cannot be edited, deleted or copied
            // again during the edit.
            if (!IsEditing)
            {
                menu.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Trend Line Tool", IconLibraryMap.EditTool.Name));
                menu.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Trend Line Tool", IconLibraryMap.ToolDelete.Name));
                menu.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Trend Line Tool", IconLibraryMap.FileCopy.Name));
            }

            return menu;
        }

        [ObservableProperty] private bool isParentVisible;
    }
}
