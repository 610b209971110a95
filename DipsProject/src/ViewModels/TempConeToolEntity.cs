/*
 * Temporary editing object for a cone tool. It holds the tool data in Model and shows its name
 * with an "(Editing)" suffix. Done and Cancel set the mode to Idle and report true or false
 * through Added. Both appear in the context menu only in Add or Edit mode.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels
{
	public partial class TempConeToolEntity : ObservableValidator, IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
	{
		/// <summary>
		/// Selects which cone property, if any, is defined graphically; ConeToolEntity passes None
		/// when it edits through the dialog.
		/// </summary>
		public enum eConeGraphicallyDefine
		{
			None,
			Center,
			Angle
		}

		#region Notifications
		public Action<bool>? Added;
		public Action<ConeToolEntityInfo>? SourceEdited;
		public Action<ICone>? GraphicallyEdited;
		#endregion

		#region Visibility
		[ObservableProperty]
		private bool isVisible = true;
		#endregion

		#region Data

		/// <summary>
		/// Readonly fixes only the reference; the tool data it points to can still change.
		/// </summary>
		public readonly ConeToolEntityInfo Model;
		public string Name => $"{Model.Name} (Editing)";
		public eConeGraphicallyDefine? GraphicallyDefine { get; set; }

		[ObservableProperty]
		private eEntityMode entityMode;
		#endregion

		public TempConeToolEntity(ConeToolEntityInfo modelInfo, eConeGraphicallyDefine graphicallyDefine)
		{
			Model		= modelInfo;
			GraphicallyDefine	= graphicallyDefine;
		}

		#region Commands
		[RelayCommand]
		private void Done()
		{
			this.EntityMode = eEntityMode.Idle;
			Added?.Invoke(true);
		}

		[RelayCommand]
		private void Cancel()
		{
			this.EntityMode = eEntityMode.Idle;
			Added?.Invoke(false);
		}
		#endregion

		#region IContextMenuProvider
		public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
		{
			List<ContextMenuItemModel> items = new();

			if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
			{
				items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
				items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
			}

			return items;
		}
		#endregion
	}
}
