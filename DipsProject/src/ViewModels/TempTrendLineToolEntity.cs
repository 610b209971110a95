/*
 * Stands for a trend line tool while it is being added or edited, wrapping the
 * TrendLineToolEntityInfo under edit. Its context menu offers Done and Cancel only in Add or Edit
 * mode. Either command returns the entity to Idle and reports the outcome through the Added
 * callback: true for Done and false for Cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsAPI.CoreTypes;
using Silk.NET.OpenGL;
using System;
using System.Numerics;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Used to display for add/edit trend line tool
    /// </summary>
    public partial class TempTrendLineToolEntity : ObservableValidator, EntityViewModels.IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
    {
        public readonly TrendLineToolEntityInfo Model;

        [ObservableProperty] private EntityViewModels.eEntityMode entityMode;

        /// <summary>
        /// Receives the result of Done or Cancel; when no handler is attached, nothing is reported.
        /// </summary>
        public Action<bool> Added;
        public Action<TrendLineToolEntityInfo> SourceEdited;
        public Action<AngleData> GraphicallyEdited;
        [ObservableProperty] private bool isVisible = true;
        public TempTrendLineToolEntity(TrendLineToolEntityInfo modelInfo)
        {
            Model = modelInfo;
        }

        /// <summary>
        /// The suffix sets the temporary copy apart from the stored tool of the same name.
        /// </summary>
        public string Name { get => $"{Model.Name} (Editing)"; }

        public System.Collections.Generic.IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var menu = new System.Collections.Generic.List<ContextMenuItemModel>();

            if (EntityMode == EntityViewModels.eEntityMode.Add || EntityMode == EntityViewModels.eEntityMode.Edit)
            {
                menu.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
                menu.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
            }

            return menu;
        }

        [RelayCommand]
        private void Done()
        {
            // The mode returns to Idle before the callback runs, so the handler sees the entity as
            // idle and its context menu is empty from then on.
            EntityMode = EntityViewModels.eEntityMode.Idle;
            Added?.Invoke(true);
        }

        [RelayCommand]
        private void Cancel()
        {
            EntityMode = EntityViewModels.eEntityMode.Idle;
            Added?.Invoke(false);
        }
    }
}
