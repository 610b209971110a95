using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// Represents a single plane item in the Major Planes legend.
/// </summary>
public partial class MajorPlaneItemVM : ObservableObject
{
    /// <summary>
    /// Creates a new MajorPlaneItemVM.
    /// </summary>
    public MajorPlaneItemVM(
        string name,
        System.Drawing.Color color,
        string orientation1,
        string orientation2,
        string fisherK = "")
    {
        Name = name;
        Color = color;
        // ARGB hex in #AARRGGBB form, so A=255, R=0, G=128, B=255 gives "#FF0080FF".
        ColorHex = $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        Orientation1 = orientation1;
        Orientation2 = orientation2;
        FisherK = fisherK;
    }

    /// <summary>
    /// Gets the plane name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the plane color.
    /// </summary>
    public Color Color { get; }

    /// <summary>
    /// Gets the plane color as hex string for XAML binding.
    /// </summary>
    public string ColorHex { get; }

    /// <summary>
    /// The orientation strings are already formatted in the reporting convention that was current
    /// when the row was built. A convention change replaces the rows rather than updating this
    /// value.
    /// </summary>
    [ObservableProperty]
    private string orientation1;

    [ObservableProperty]
    private string orientation2;

    [ObservableProperty]
    private string fisherK;
}

/// <summary>
/// Represents a single intersection item in the Major Intersections legend.
/// </summary>
public partial class MajorIntersectionItemVM : ObservableObject
{
    /// <summary>
    /// Creates a new MajorIntersectionItemVM.
    /// </summary>
    public MajorIntersectionItemVM(string name, string orientation1, string orientation2)
    {
        Name = name;
        Orientation1 = orientation1;
        Orientation2 = orientation2;
    }

    /// <summary>
    /// Gets the intersection name.
    /// </summary>
    public string Name { get; }

    [ObservableProperty]
    private string orientation1;

    [ObservableProperty]
    private string orientation2;
}
