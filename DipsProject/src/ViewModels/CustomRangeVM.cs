/*
 * Exposes a custom numeric range for editing. Min, Max and the apply flag are read from and
 * written to the base class's edit copy, which is checked by the supplied validator. Logarithmic
 * mode changes the Min and Max labels to exponent wording.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI.CoreTypes;
using FluentValidation;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels;

public partial class CustomRangeVM : ValidateableVMBase<CustomRange>
{
    public CustomRangeVM(CustomRange model, AbstractValidator<CustomRange> validator) : base(model, validator)
    {
    }

    public bool ApplyCustomRange
    {
        get => editCopy.ApplyCustomRange;
        // This SetProperty overload writes through the callback and raises change notification
        // only when the value differs.
        set => SetProperty(editCopy.ApplyCustomRange, value, editCopy, (m, v) => m.ApplyCustomRange = v);
    }
    
    [UseModelValidationRules(nameof(CustomRange.Min))]
    public double Min
    {
        get => editCopy.Min;
        set => SetProperty(editCopy.Min, value, editCopy, (m, v) => m.Min = v);
    }
    
    [UseModelValidationRules(nameof(CustomRange.Max))]
    public double Max
    {
        get => editCopy.Max;
        set => SetProperty(editCopy.Max, value, editCopy, (m, v) => m.Max = v);
    }
    
    [ObservableProperty]
    private bool isEnabled = true;

    [ObservableProperty]
    private bool isLogarithmicMode;

    public string MinLabel => IsLogarithmicMode ? "Min Exponent:" : "Minimum:";
    
    public string MaxLabel => IsLogarithmicMode ? "Max Exponent:" : "Maximum:";

    /// <summary>
    /// The labels are computed, so they need explicit notifications when the mode changes.
    /// </summary>
    partial void OnIsLogarithmicModeChanged(bool value)
    {
        OnPropertyChanged(nameof(MinLabel));
        OnPropertyChanged(nameof(MaxLabel));
    }
}
