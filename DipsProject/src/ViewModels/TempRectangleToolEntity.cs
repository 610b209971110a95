/*
 * Represents a rectangle tool record while it is being added or edited, exposing its model, a
 * visibility flag starting at true, and an entity mode. The context menu offers Done and Cancel
 * only in the Add and Edit modes. Both commands return the mode to Idle and then report the
 * outcome through the Added callback: true for Done, false for Cancel.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using ProtoBuf;

namespace DipsProject.ViewModels
{
    public partial class TempRectangleToolEntity : ObservableValidator, IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
    {
        /// <summary>
        /// Readonly fixes only the reference; the record it points to can still be changed by any
        /// code that holds it.
        /// </summary>
        public readonly RectangleToolEntityInfo Model;
        [ObservableProperty]
        private bool isVisible = true;
        [ObservableProperty]
        private eEntityMode entityMode;
        public TempRectangleToolEntity(RectangleToolEntityInfo modelInfo)
        {
            this.Model = modelInfo;
        }
        /// <summary>
        /// Example: a model named Box is shown as Box (Editing).
        /// </summary>
        public string Name => $"{Model.Name} (Editing)";
        public Action<bool> Added;
        public Action<RectangleToolEntityInfo> SourceEdited;
        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var result = new List<ContextMenuItemModel>();

            // In Idle mode, which includes the state after Done or Cancel, the menu is empty.
            if (this.EntityMode == eEntityMode.Add || this.EntityMode == eEntityMode.Edit)
            {
                result.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
                result.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
            }

            return result;
        }
        public Action<(Vector2D Start, Vector2D End)> GraphicallyEdited;

        [RelayCommand]
        private void Done()
        {
            // The mode is reset before the callback, so a handler reading EntityMode already sees
            // Idle.
            EntityMode = eEntityMode.Idle;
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
