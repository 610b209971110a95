/*
 * Wraps a TextToolEntityInfo that is being added or edited, naming it after the model with an
 * editing suffix. Its context menu offers a cancel item only in Add or Edit mode. Running Cancel
 * returns the entity to Idle and reports false through the Added callback. The Added, SourceEdited
 * and GraphicallyEdited delegates are public fields for a caller to assign.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System;
using System.Collections.Generic;

namespace DipsProject.ViewModels
{
    public partial class TempTextToolEntity : ObservableValidator, IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
    {
        public readonly TextToolEntityInfo Model;
        /// <summary>
        /// These delegates are fields rather than events, and Cancel calls Added with a
        /// null-conditional invoke because it may be unassigned.
        /// </summary>
        public System.Action<bool> Added;
        public System.Action<TextToolEntityInfo> SourceEdited;
        public System.Action<AnchorPoint> GraphicallyEdited;

        [ObservableProperty]
        private bool isVisible = true;

        [ObservableProperty]
        private eEntityMode entityMode;

        public TempTextToolEntity(TextToolEntityInfo modelInfo)
        {
            Model = modelInfo;
        }

        public string Name => $"{Model.Name} (Editing)";

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            List<ContextMenuItemModel> contextMenuItemModels = new();

            // In Idle or any other mode, the method returns an empty list rather than null.
            if(EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
            {
                // CancelCommand is the command that RelayCommand generates from the Cancel method
                // below.
                contextMenuItemModels.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
            }

            return contextMenuItemModels;
        }

        [RelayCommand]
        private void Cancel()
        {
            // The mode is reset before Added fires, so a handler reading EntityMode sees Idle.
            EntityMode = eEntityMode.Idle;
            Added?.Invoke(false);
        }
    }
}
