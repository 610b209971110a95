/*
 * Holds an ellipse tool model while it is being added or edited, together with its mode and its
 * own visibility. Done and Cancel both return the mode to Idle and report the outcome through the
 * Added callback: true for Done and false for Cancel. The context menu offers those two commands
 * only while the mode is Add or Edit.
 */
using System.Collections.Generic;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.AnnotativeTools;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using Vector2D = DipsAPI.Vector2D;

namespace DipsProject.ViewModels;

public partial class TempEllipseToolEntity : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
{
    public readonly EllipseToolEntityInfo Model;

    [ObservableProperty] private eEntityMode entityMode;

    [ObservableProperty] private bool isVisible = true;

    public TempEllipseToolEntity(EllipseToolEntityInfo modelInfo)
    {
        Model = modelInfo;
    }

    /// <summary>
    /// For a model named "Ellipse 1", this gives "Ellipse 1 (Editing)".
    /// </summary>
    public string Name => $"{Model.Name} (Editing)";

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var items = new List<ContextMenuItemModel>();

        if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
        {
            // DoneCommand and CancelCommand are produced by the RelayCommand source generator from
            // the Done and Cancel methods below.
            items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand!, IconLibraryMap.EditCheck.Name));
            items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand!, IconLibraryMap.EditCancel.Name));
        }

        return items;
    }

    public System.Action<bool>? Added;
    public System.Action<EllipseToolEntityInfo>? SourceEdited;
    public System.Action<(Vector2D BPCenter, Vector2D BPPoint)>? GraphicallyEdited;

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
