/*
 * Wraps a polyline being added or edited in a temporary entity. It offers Done and Cancel in its
 * context menu only in Add or Edit mode. Both commands return to Idle and then report the outcome
 * through Added: true for Done, false for Cancel. Unlike the polygon variant, Done has no
 * vertex-count condition and is always executable.
 */
namespace DipsProject.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

public partial class TempPolylineToolEntity : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
{
    public readonly PolylineToolEntityInfo Model;

    public TempPolylineToolEntity(PolylineToolEntityInfo modelInfo)
    {
        Model = modelInfo;
    }

    [ObservableProperty]
    private bool isVisible = true;
        
    [ObservableProperty]
    private eEntityMode entityMode;

    /// <summary>
    /// With a model named "Route" this yields "Route (Editing)".
    /// </summary>
    public string Name => $"{Model.Name} (Editing)";

    public Action<bool>? Added;

    public Action<PolylineToolEntityInfo>? SourceEdited;

    public Action<Vector2D[]>? GraphicallyEdited;

    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        var items = new List<ContextMenuItemModel>();

        // In Idle the menu is empty.
        if (EntityMode == eEntityMode.Add || EntityMode == eEntityMode.Edit)
        {
            items.Add(ContextMenuBuilder.CreateDoneItem(DoneCommand, IconLibraryMap.EditCheck.Name));
            items.Add(ContextMenuBuilder.CreateCancelItem(CancelCommand, IconLibraryMap.EditCancel.Name));
        }
        return items;
    }

    /// <summary>
    /// No CanExecute condition, so Done is enabled whatever the number of vertices.
    /// </summary>
    [RelayCommand]
    private void Done()
    {
        // Mode is reset before Added fires, so handlers already see Idle.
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
