/*
 * Holds a pole window under edit together with its color, ID and mode. In Add or Edit mode its
 * context menu offers Done and Cancel. Either command returns the mode to Idle and reports the
 * outcome through the Added callback, true for Done and false for Cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System.Drawing;

namespace DipsProject.ViewModels
{
    public partial class TempWindowEntity : ObservableValidator, IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
    {
       [ObservableProperty]
        private IPoleWindow window;

       [ObservableProperty]
       private Color color;

        [ObservableProperty]
        private eEntityMode entityMode;

        [ObservableProperty]
        private string entityID;

        /// <summary>
        /// Optional: both commands null-check it, so an entity without a subscriber still returns
        /// to Idle.
        /// </summary>
        public Action<bool> Added;
        public Action<IPoleWindow> SourceEdited;
        public Action<IPoleWindow> GraphicallyEdited;
        public Action DrawingStarted;

        public TempWindowEntity(Color color, string id, IPoleWindow window)
        {
            Color = color;
            EntityID = id;
            Window = window;
        }

        /// <summary>
        /// Shows the ID with an editing suffix; an ID of J1 gives "J1 (Editing)".
        /// </summary>
        public string Name { get => $"{EntityID} (Editing)"; }

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var items = new List<ContextMenuItemModel> { };

            // In Idle or any other mode the menu is empty.
            if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
            {
                items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
                items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
            }

            return items;
        }

        [RelayCommand]
        void Done()
        {
            // The mode is set before the callback runs, so a handler already sees Idle.
            EntityMode = eEntityMode.Idle;
            Added?.Invoke(true);
        }

        [RelayCommand]
        void Cancel()
        {
            EntityMode = eEntityMode.Idle;
            Added?.Invoke(false);
        }

        [ObservableProperty]
        bool isVisible = true;

        [ObservableProperty]
        bool isParentVisible = true;
    }
}
