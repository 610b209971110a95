using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System;
using System.Collections.Generic;

namespace DipsProject.ViewModels {
    /// <summary>
    /// Entity for temporary view only representation of a plane intersection calculator tool, does not show up in tool manager UI/save with tool.
    /// </summary>
    public partial class TempPlaneIntersectionCalculatorToolEntity : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider {
        public readonly PlaneIntersectionCalculatorToolEntityInfo Model;

        [ObservableProperty] private eEntityMode entityMode;

        [ObservableProperty] private bool isVisible = true;
        
        /// <summary>
        /// The suffix marks this preview apart from the saved tool of the same name.
        /// </summary>
        public string Name => $"{Model.Name} (Editing)";

        /// <summary>
        /// Invoked once the user has either added or canceled the Add action. Event value is true if user is added, false if user cancels
        /// </summary>
        public Action<bool> Added;

        /// <summary>
        /// Invoked once the user has edited the PlaneIntersectionCalculatorToolEntityInfo.
        /// </summary>
        public Action<PlaneIntersectionCalculatorToolEntityInfo> SourceEdited;

        /// <summary>
        /// Action to invoke after graphical edit is complete - done pressed, or escape is used.
        /// Invokes the GraphicallyEdited with the updated pole values.
        /// </summary>
        public Action<(TrendPlunge pole1, TrendPlunge pole2)> GraphicallyEdited;

        public TempPlaneIntersectionCalculatorToolEntity(PlaneIntersectionCalculatorToolEntityInfo modelInfo) {
            Model = modelInfo;
        }

        public Func<bool> GetIsReadyToComplete { get; set; }

        [RelayCommand(CanExecute = nameof(CanDone))]
        void Done() {
            EntityMode = eEntityMode.Idle;
            Added?.Invoke(true);
        }

        /// <summary>
        /// Done stays disabled until a readiness check is assigned; with no GetIsReadyToComplete it
        /// returns false.
        /// </summary>
        bool CanDone() => GetIsReadyToComplete?.Invoke() ?? false;

        [RelayCommand]
        void Cancel() {
            // Cancel resets the mode before reporting false, matching Done, so listeners always
            // see the entity idle.
            EntityMode = eEntityMode.Idle;
            Added?.Invoke(false);
        }

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems() {
            List<ContextMenuItemModel> contextMenuItems = [];

            // Done and Cancel are offered only while adding or editing; in Idle the menu is empty.
            if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit) {
                contextMenuItems.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
                contextMenuItems.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
            }
            return contextMenuItems;
        }
    }
}
