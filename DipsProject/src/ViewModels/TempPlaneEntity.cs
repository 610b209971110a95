/*
 * Holds an editable temporary copy of a plane, with its color, ID, visibility and mode as
 * observable properties. Done and Cancel both return the mode to Idle and report through Added
 * with true or false. The context menu offers them only in Add or Edit mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsData;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels.EntityViewModels;
using CommunityToolkit.Mvvm.Input;

using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;




namespace DipsProject.ViewModels;


public partial class TempPlaneEntity : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
{
    [ObservableProperty]
    private Plane plane;

    [ObservableProperty]
    private Color color;

    [ObservableProperty]
    private bool isVisible = true;

    [ObservableProperty]
    private eEntityMode entityMode;

    [ObservableProperty]
    private string planeID;

    /// <summary>
    /// Invoked with true by Done and false by Cancel; nothing is sent if it is null.
    /// </summary>
    public Action<bool> Added;

    public Action<Plane> SourceEdited;
    public Action<Plane> GraphicallyEdited;


    public TempPlaneEntity(Color color,string id, Plane plane)
    {
        Color = color;
        PlaneID = id;
        Plane = plane;
    }






    /// <summary>
    /// Shows the ID with an editing suffix, e.g. "J1 (Editing)".
    /// </summary>
    public string Name => $"{PlaneID} (Editing)";


    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        List<ContextMenuItemModel> items = new List<ContextMenuItemModel>();

        // In any other mode the menu is empty.
        if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
        {
            items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
            items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
        }

        return items;
    }


    [RelayCommand]
    private void Done()
    {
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
