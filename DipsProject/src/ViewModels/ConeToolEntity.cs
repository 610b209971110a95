/*
 * View model for one stored cone tool. It reads the tool from a trackable set item and writes each
 * change back as a new state through SetState(...).Do(), never changing the stored value in place.
 * The set item's ValueChanged event re-raises property notifications, so bindings refresh after
 * any change, including ones made elsewhere. Editing works through a temporary cone tool from the
 * tool manager and a dialog. While the dialog is open, the entity reports itself hidden and offers
 * no menu items.
 */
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
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DipsProject.ViewModels
{
	public partial class ConeToolEntity : ObservableValidator, IEntityInstance<ConeToolEntityInfo>, IGroupableVisibilityObject, IVisibilityObject, IDisposable, IDeletableVisibilityObject, IContextMenuProvider
	{
		private readonly CommandBuilder _commandBuilder;

		public ConeToolEntity(ITrackableSetItem<ConeToolEntityInfo> objectReference, IOperationManager operationManager, IUndoRedoManager undoRedoManager, ToolManager toolManager)
		{
			_commandBuilder = new(operationManager, undoRedoManager);

			TrackableSetItem = objectReference;
			// Subscribed here and removed in Dispose; until Dispose runs, the set item keeps
			// notifying this view model.
			TrackableSetItem.ValueChanged += OnToolEntityInfoChanged;

			var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
			this.EditToolCommand = _commandBuilder.CreateCommand("Edit cone tool",
				complete =>
				{
					// IsEditing is set first so IsVisible turns false, which leaves only the
					// temporary copy shown while the dialog is open.
					this.IsEditing = true;
					var tempToolEntity = toolManager.AddTempConeTool(Tool, TempConeToolEntity.eConeGraphicallyDefine.None);
					tempToolEntity.EntityMode = eEntityMode.Edit;
					var dialogVM = new ConeDialogVM(tempToolEntity, true, true);

					// All cleanup runs on closing. The result is applied only when DialogResult is
					// true, then the temporary tool is removed and the entity is shown again.
					// complete() is called last to end the command.
					dialogVM.Closing += (o, e) =>
					{
						tempToolEntity.EntityMode = eEntityMode.Idle;
						if(dialogVM.DialogResult)
						{
							TrackableSetItem.SetState(dialogVM.GetModel()).Do();
						}
						toolManager.RemoveTempConeTool(tempToolEntity);
						this.IsEditing = false;
						dialogVM.Dispose();
						complete();
					};

					dialogLauncher.ShowDialog(dialogVM, false);
				});

			this.DeleteCommand = _commandBuilder.CreateCommand("Delete cone tool",
				() =>
				{
					GetDeleteAction().Do();
				});

			this.CopyToolCommand = _commandBuilder.CreateCommand("Copy cone tool",
				() =>
				{
					// Deep cloning gives the copy its own instance, so later edits to either tool
					// leave the other untouched.
					var newTool = toolManager.ConeTools.Append(ProtoReference<ConeToolEntityInfo>.Create(Serializer.DeepClone(Tool)));
					newTool.Rename("Copy cone tool").Do();
				});
		}

		public void Dispose()
		{
			TrackableSetItem.ValueChanged -= OnToolEntityInfoChanged;
			_commandBuilder.Dispose();
		}

		private void OnToolEntityInfoChanged(ConeToolEntityInfo tool)
		{
			OnPropertyChanged(nameof(this.Tool));
			OnPropertyChanged(nameof(this.IsVisible));
			OnPropertyChanged(nameof(this.Name));
			OnPropertyChanged(nameof(this.Color));
		}

		public ITrackableSetItem<ConeToolEntityInfo> TrackableSetItem { get; }

		public ConeToolEntityInfo Tool => TrackableSetItem.Value;

		public IStateChangingActionContext GetDeleteAction()
		{
			return TrackableSetItem.RemoveSelf();
		}

		[ObservableProperty]
		private bool isParentVisible;

		private bool isEditing;
		public bool IsEditing
		{
			get
			{
				return isEditing;
			}
			set
			{
				isEditing = value;
				OnPropertyChanged(nameof(this.IsVisible));
			}
		}

		public bool IsVisible
		{
			get => TrackableSetItem.Value.IsVisible && !IsEditing;
			set
			{
				// The stored value is cloned and the clone is changed, so the set item receives a
				// new state rather than a mutated old one.
				var temp = Serializer.DeepClone(TrackableSetItem.Value);
				temp.IsVisible = value;
				TrackableSetItem.SetState(temp).Do();
			}
		}

		public Color Color
		{
			get => TrackableSetItem.Value.Color;
			set
			{
				var temp = Serializer.DeepClone(TrackableSetItem.Value);
				temp.Color = value;
				TrackableSetItem.SetState(temp).Do();
			}
		}

		public IRelayCommand EditToolCommand { get; }
		public IRelayCommand DeleteCommand { get; }
		public IRelayCommand CopyToolCommand { get; }

		public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
		{
			var items = new List<ContextMenuItemModel>();
			// While editing, the list stays empty, so the tool cannot be edited again, deleted or
			// copied during the dialog.
			if (!IsEditing)
			{
				items.Add(ContextMenuBuilder.CreateEditItem(this.EditToolCommand, "Cone Tool", IconLibraryMap.EditTool.Name));
				items.Add(ContextMenuBuilder.CreateDeleteItem(this.DeleteCommand, "Cone Tool", IconLibraryMap.ToolDelete.Name));
				items.Add(ContextMenuBuilder.CreateCopyItem(this.CopyToolCommand, "Cone Tool", IconLibraryMap.FileCopy.Name));
			}
			return items;
		}

		#region GraphicallyEditableObject
		public string Name => TrackableSetItem.Value.Name;
		#endregion
	}
}
