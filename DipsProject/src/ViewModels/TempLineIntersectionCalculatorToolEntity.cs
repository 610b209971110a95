/*
 * Holds a line intersection calculator tool's model info while it is being added or edited,
 * exposing its visibility and entity mode as observable properties. The owner supplies
 * GetIsReadyToComplete to enable Done and subscribes to Added. Done and Cancel both return the
 * mode to Idle and then invoke Added with true or false respectively. The context menu offers Done
 * and Cancel only in Add or Edit mode; in any other mode it is empty.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels
{
	public partial class TempLineIntersectionCalculatorToolEntity : ObservableValidator, IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
    {
        public readonly LineIntersectionCalculatorToolEntityInfo Model;

        public TempLineIntersectionCalculatorToolEntity(LineIntersectionCalculatorToolEntityInfo modelInfo)
        {
            Model = modelInfo;
		}

		public string Name => $"{Model.Name} (Editing)";

		[ObservableProperty] private bool isVisible = true;

		[ObservableProperty] private eEntityMode entityMode;

		public Func<bool>? GetIsReadyToComplete { get; set; }

		public Action<bool>? Added;
		public Action<LineIntersectionCalculatorToolEntityInfo>? SourceEdited;

		public Action<(TrendPlunge, TrendPlunge)>? GraphicallyEdited;

		public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
		{
			List<ContextMenuItemModel> result = new();

			if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
			{
				result.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
				result.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
			}

			return result;
		}

		[RelayCommand(CanExecute = "CanDone")]
		void Done()
		{
			EntityMode = eEntityMode.Idle;
			Added?.Invoke(true);
		}

		/// <summary>
		/// Done stays disabled until the owner sets GetIsReadyToComplete.
		/// </summary>
		bool CanDone() => GetIsReadyToComplete?.Invoke() ?? false;

		[RelayCommand]
		void Cancel()
		{
			EntityMode = eEntityMode.Idle;
			Added?.Invoke(false);
		}
	}
}
