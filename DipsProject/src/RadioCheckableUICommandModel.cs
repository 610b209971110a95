using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// One of a group of checkable commands of which at most one is checked: checking it unchecks the
/// others of its group.
/// </summary>
public class RadioCheckableUICommandModel : CheckableUICommandModel
{
    private readonly RadioCheckableUICommandModel[] group;

    public RadioCheckableUICommandModel(RadioCheckableUICommandModel[] group, bool isChecked, string name, string title,
        string caption, string description, string icon, IRelayCommand relayCommand)
        : base(isChecked, name, title, caption, description, icon, relayCommand)
    {
        this.group = group;
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(IsChecked) || !IsChecked)
                return;
            foreach (var other in this.group)
                if (other != null && !ReferenceEquals(other, this))
                    other.IsChecked = false;
        };
    }
}
