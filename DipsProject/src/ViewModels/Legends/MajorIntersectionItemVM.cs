/*
 * Holds one legend row for a named intersection. The name is fixed at construction, while the two
 * orientation strings raise change notifications when reassigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.Legends;

public partial class MajorIntersectionItemVM : ObservableObject
{
    public MajorIntersectionItemVM(string name, string orientation1, string orientation2)
    {
        Name = name;
        Orientation1 = orientation1;
        Orientation2 = orientation2;
    }

    public string Name { get; }

    [ObservableProperty]
    private string orientation1;

    [ObservableProperty]
    private string orientation2;
}
