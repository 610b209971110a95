/*
 * Stands in for an arrow tool entity while it is being added or edited, and shows its name with an
 * "(Editing)" suffix. In Add or Edit mode its context menu offers Done and Cancel. Either command
 * returns the entity to Idle and reports through Added whether the work was accepted.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels;

public partial class TempArrowToolEntity(ArrowToolEntityInfo modelInfo) : ObservableValidator, IGraphicallyEditableObject, IVisibilityObject, IContextMenuProvider
{
    public readonly ArrowToolEntityInfo Model = modelInfo;

    /// <summary>
    /// The entity is visible by default, and the mode starts at the enum's default value.
    /// </summary>
    [ObservableProperty] private bool isVisible = true;
    [ObservableProperty] private eEntityMode entityMode;

    public string Name => $"{Model.Name} (Editing)";
    public Action<bool>? Added;
    public Action<ArrowToolEntityInfo>? SourceEdited;
    public Action<(AnchorPoint, AnchorPoint)>? GraphicallyEdited;

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var menus = new List<ContextMenuItemModel>();

        // In any other mode the menu is empty.
        if(EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
        {
            menus.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
            menus.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
        }
        return menus;
    }

    [RelayCommand]
    private void Done()
    {
        EntityMode = eEntityMode.Idle;
        // Done passes true to mean the edit is accepted, while Cancel passes false.
        Added?.Invoke(true);
    }

    [RelayCommand]
    private void Cancel()
    {
        EntityMode = eEntityMode.Idle;
        Added?.Invoke(false);
    }

}
