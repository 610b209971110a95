/*
 * Holds the pitch grid model being edited and shows Done and Cancel in the context menu while in
 * Add or Edit mode. Either command sets the mode back to Idle and reports the outcome through
 * Added: true for Done, false for Cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels
{
    public partial class TempPitchGridToolEntity : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
    {
        public readonly PitchGridToolEntityInfo Model;

        [ObservableProperty]
        private bool isVisible = true; // needed for IGraphicallyEditableObject

        [ObservableProperty]
        private eEntityMode entityMode;

        public Action<bool>? Added;
        public Action<PitchGridToolEntityInfo>? SourceEdited;
        public Action<TrendPlunge>? GraphicallyEdited;

        public TempPitchGridToolEntity(PitchGridToolEntityInfo modelInfo)
        {
            Model = modelInfo;
        }

        /// <summary>
        /// The suffix marks this as the editing copy beside the stored tool's name.
        /// </summary>
        public string Name => Model.Name + " (Editing)";

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var items = new List<ContextMenuItemModel>();

            // In Idle mode no menu items are offered.
            if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
            {
                items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
                items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
            }

            return items;
        }

        /// <summary>
        /// The RelayCommand attribute generates DoneCommand, which the menu above uses, from this
        /// method.
        /// </summary>
        [RelayCommand]
        private void Done()
        {
            EntityMode = eEntityMode.Idle;

            // Invoked after the mode change, so a handler already sees Idle; with no handler
            // nothing happens.
            Added?.Invoke(true);
        }

        [RelayCommand]
        private void Cancel()
        {
            EntityMode = eEntityMode.Idle;

            Added?.Invoke(false);
        }
    }
}
