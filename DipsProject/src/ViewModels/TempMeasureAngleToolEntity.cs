using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System;
using System.Collections.Generic;

namespace DipsProject.ViewModels;

public partial class TempMeasureAngleToolEntity
    : ObservableValidator, IGraphicallyEditableObject, IContextMenuProvider
{
    public readonly MeasureAngleToolEntityInfo Model;
    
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
    public Action<MeasureAngleToolEntityInfo> SourceEdited;
    
    /// <summary>
    ///     Defines an action to take when the entity is edited graphically.
    /// </summary>
    public Action<(TrendPlunge point1, TrendPlunge point2)> GraphicallyEdited;
    
    /// <inheritdoc />
    [ObservableProperty]
    private bool isVisible = true;
    
    /// <summary>
    ///     Initializes a new instance of the <see cref="TempMeasureAngleToolEntity" /> class.
    /// </summary>
    public TempMeasureAngleToolEntity(MeasureAngleToolEntityInfo modelInfo)
    {
        Model = modelInfo;
    }

    /// <inheritdoc />
    public string Name => $"{Model.Name} (Editing)";

    /// <summary>
    ///     Allows the parent to control when the entity can be completed.
    /// </summary>
    public Func<bool> GetIsReadyToComplete { get; set; }
    
    /// <inheritdoc />
    public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
    {
        bool EntityModeIsAddOrEdit()
            => EntityMode switch
            {
                eEntityMode.Add => true,
                eEntityMode.Edit => true,
                _ => false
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
    [RelayCommand(CanExecute = nameof(CanDone))]
    private void Done()
    {
        EntityMode = eEntityMode.Idle;
        Added?.Invoke(true);
    }

    /// <summary>
    /// Done is blocked until the parent supplies GetIsReadyToComplete and it returns true. If it is
    /// null, the command stays disabled.
    /// </summary>
    private bool CanDone()
        => GetIsReadyToComplete?.Invoke() ?? false;
    
    /// <summary>
    ///     Gets the cancel command.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // Cancel has no readiness check, so the user can always leave add or edit mode. Added gets
        // false.
        EntityMode = eEntityMode.Idle;
        Added?.Invoke(false);
    }
}
