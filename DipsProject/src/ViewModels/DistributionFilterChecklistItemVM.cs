/*
 * Pairs one statistical distribution with an observable checked flag, so a checklist row can show
 * the distribution and toggle its selection.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels;

public partial class DistributionFilterChecklistItemVM : ObservableObject {
    public DistributionFilterChecklistItemVM(StatisticalDistributionsVM distributionVM, bool isChecked) {
        Distribution = distributionVM;
        IsChecked = isChecked;
    }

    public StatisticalDistributionsVM Distribution { get; }

    [ObservableProperty]
    private bool isChecked;
}
