using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// Represents a section (User Planes, Mean Set Planes or Global Planes) in the Major Planes legend.
/// </summary>
public partial class MajorPlanesSectionVM : ObservableObject
{
    /// <summary>
    /// The legend view model sets this after each rebuild. It is true only when Planes holds at
    /// least one row.
    /// </summary>
    [ObservableProperty]
    private bool isVisible;

    /// <summary>
    /// Creates a new MajorPlanesSectionVM.
    /// </summary>
    public MajorPlanesSectionVM(string sectionTitle, bool showFisherKColumn = false)
    {
        SectionTitle = sectionTitle;
        // Fixed for the life of the section. Rows in sections without the column carry an empty
        // Fisher K string.
        ShowFisherKColumn = showFisherKColumn;
        Planes = new ObservableCollection<MajorPlaneItemVM>();
    }

    /// <summary>
    /// Gets the section title.
    /// </summary>
    public string SectionTitle { get; }

    /// <summary>
    /// Gets whether to show the Fisher K column.
    /// </summary>
    public bool ShowFisherKColumn { get; }

    /// <summary>
    /// Gets the planes in this section.
    /// </summary>
    public ObservableCollection<MajorPlaneItemVM> Planes { get; }
}
