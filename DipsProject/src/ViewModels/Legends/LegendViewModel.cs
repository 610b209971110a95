using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// View model containing all the elements needed to display a legend.
/// </summary>
public partial class LegendViewModel : ObservableObject
{
    /// <summary>
    /// Constructs the legend view model with a list of view model elements, which can be of object type.
    /// </summary>
    /// <param name="legnedItems">The legend view models.</param>
    public LegendViewModel(IEnumerable<LegendItemViewModel> legnedItems)
        => LegendVMs = new ObservableCollection<LegendItemViewModel>(legnedItems);

    /// <summary>
    /// The view elements representing a legend entry.
    /// </summary>
    public ObservableCollection<LegendItemViewModel> LegendVMs { get; }

    /// <summary>
    /// The user control responsible for allowing editing of this legend instance.
    /// Null if the legend options are not editable.
    /// </summary>
    [ObservableProperty]
    private ILegendOptionsDialog legendOptionsDialog;

    /// <summary>
    /// Raises change notification so bound views can show or hide the whole legend.
    /// </summary>
    [ObservableProperty]
    private bool isVisible;
}

/// <summary>
/// Represents a single entry shown in the legend.
/// Stores metadata about the entry, its visibility, and the UI content displayed.
/// Used to populate legend sidebars with structured, dynamic UI elements.
/// </summary>
public partial class LegendItemViewModel : ObservableObject
{
    /// <summary>
    /// The name of the legend. 
    /// This is used to identify toggleable legends in the UI.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The object that determines the configuration of this control.
    /// </summary>
    public object LegendContent { get; set; }

    /// <summary>
    /// Use this property to toggle the visibility of the legend.
    /// </summary>
    [ObservableProperty]
    private bool isVisible;
}

/// <summary>
/// Holds name and value rows; add or remove entries through PropertyVMs, which is created once and
/// never replaced.
/// </summary>
public class SimplePropertyListLegendVM : ObservableObject
{
    public ObservableCollection<PropertyItemVM> PropertyVMs { get; } = new();
}

public partial class PropertyItemVM : ObservableObject
{
    /// <summary>
    /// Only name and value are set here; the color stays null and the row starts visible.
    /// </summary>
    public PropertyItemVM(string propName, string propValue)
    {
        propertyName = propName;
        propertyValue = propValue;
    }

    [ObservableProperty] private string propertyName;
    [ObservableProperty] private string propertyValue;
    /// <summary>
    /// Holds a color string such as "#FF0000".
    /// </summary>
    [ObservableProperty] private string valueColorHex;  // e.g., "#FF0000"
    [ObservableProperty] private bool isVisible = true;
}
