/*
 * Holds one checkbox row for a legend options dialog: an observable name, checked flag and enabled
 * flag. A change to IsChecked raises IsCheckedChanged with the row's name, unless it came through
 * SetWithoutTriggeringEvent. That lets an owner mirror outside changes into the row without having
 * them echoed back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;
using System;

namespace DipsProject.ViewModels.Legends;

public partial class LegendOptionItemVM : ObservableObject
{
    #region Fields
    /// <summary>
    /// True only while SetWithoutTriggeringEvent is running, and read by OnIsCheckedChanged.
    /// </summary>
    private bool suppressEvent = false;
    [ObservableProperty]
    private string name;
    [ObservableProperty]
    private bool isChecked;

    [ObservableProperty]
    private bool isEnabled;


    #endregion

    public event Action<string, bool>? IsCheckedChanged;

    public LegendOptionItemVM(string name, bool isChecked, bool isEnabled)
    {
        this.name = name;
        // Fields are assigned directly, so no change notification or IsCheckedChanged fires during
        // construction.
        this.isChecked = isChecked;
        this.isEnabled = isEnabled;
    }

    /// <summary>
    /// Sets the IsChecked value without triggering the IsCheckedChanged event.
    /// Useful for synchronizing UI state with external changes.
    /// </summary>
    public void SetWithoutTriggeringEvent(bool value)
    {
        suppressEvent = true;
        IsChecked = value;
        suppressEvent = false;
    }

    /// <summary>
    /// The generated IsChecked setter calls this only when the value actually changes, so setting
    /// the same value raises nothing.
    /// </summary>
    partial void OnIsCheckedChanged(bool value)
    {
        if (!suppressEvent)
        {
            IsCheckedChanged?.Invoke(Name, value);
        }
    }
}
