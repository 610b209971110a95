using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System;
using System.Collections.Generic;

namespace DipsProject.ViewModels;

public partial class TempLineToolEntity
    : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
{
    /// <summary>
    /// The tool info being edited. Name and the menu are built from it. It is set once, in the
    /// constructor.
    /// </summary>
    public readonly LineToolEntityInfo Model;
    
    /// <summary>
    ///     Gets or sets the entity mode.
    /// </summary>
    [ObservableProperty]
    private eEntityMode entityMode;

    /// <summary>
    ///     Defines an action to perform when if the entity is added.
    /// </summary>
    public Action<bool> Added;

    /// <summary>
    ///     Defines an action to take when the model is edited within the dialog.
    /// </summary>
    public Action<LineToolEntityInfo> SourceEdited;
    
    /// <summary>
    ///     Defines an action to take when the entity is edited graphically.
    /// </summary>
    public Action<(AnchorPoint point1, AnchorPoint point2)> GraphicallyEdited;
    
    /// <inheritdoc />
    [ObservableProperty]
    private bool isVisible = true;
    
    /// <summary>
    ///     Initializes a new instance of the <see cref="TempLineToolEntity" /> class.
    /// </summary>
    public TempLineToolEntity(LineToolEntityInfo modelInfo)
    {
        Model = modelInfo;
    }

    /// <inheritdoc />
    public string Name => $"{Model.Name} (Editing)";

    /// <inheritdoc />
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        // Done and Cancel are offered only while adding or editing. In Idle the menu is empty, so
        // an entity that is already finished cannot be finished a second time.
        bool EntityModeIsAddOrEdit()
            => EntityMode switch
            {
                    eEntityMode.Add => true,
                    eEntityMode.Edit => true,
                    _ => false,
            };

        List<ContextMenuItemModel> items = [];
        
        if (EntityModeIsAddOrEdit())
        {
            items.Add(
                ContextMenuBuilder.CreateDoneItem(
                    DoneCommand,
                    IconLibraryMap.EditCheck.Name));
                    
            items.Add(
                ContextMenuBuilder.CreateCancelItem(
                    CancelCommand,
                    IconLibraryMap.EditCancel.Name));
        }
        
        return items;
    }

    /// <summary>
    ///     Gets the done command.
    /// </summary>
    [RelayCommand]
    private void Done()
    {
        EntityMode = eEntityMode.Idle;
        // The mode is set to Idle before the listener is called, so the listener sees a finished
        // entity. Added is optional and may be null.
        Added?.Invoke(true);
    }
    
    /// <summary>
    ///     Gets the cancel command.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        EntityMode = eEntityMode.Idle;
        Added?.Invoke(false);
    }
}
