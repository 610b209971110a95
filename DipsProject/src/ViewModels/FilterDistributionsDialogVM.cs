/*
 * Backs a dialog for choosing which statistical distributions to include and for setting a value
 * range. The constructor copies the incoming options into a checklist of distribution items and a
 * range editor. GetModel rebuilds a new options object from that current state. OK validates only
 * the range, then either closes the dialog or shows the errors in a message box.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation.Results;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.Messaging;

namespace DipsProject.ViewModels;

public partial class FilterDistributionsDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
{
    public FilterDistributionsDialogVM(CustomHistogramOptions model, double dataMin, double dataMax)
    {
        CustomRangeVM = new CustomRangeVM(model.CustomRange, CustomRangeValidator.Instance);
        // With the custom range switched off, the range editor shows the data's own minimum and
        // maximum instead of the stored values.
        if (!model.CustomRange.ApplyCustomRange)
        {
            CustomRangeVM.Min = dataMin;
            CustomRangeVM.Max = dataMax;
        }
        var dataFilter = model.DistributionFilter;
        // Seven items, one for each flag in the filter. GetModel finds each one with First by enum
        // value, so dropping an item here would make First throw there.
        ChecklistItems =
        [
            new(StatisticalDistributionsVM.Normal, dataFilter.NormalDistribution),
            new(StatisticalDistributionsVM.Uniform, dataFilter.UniformDistribution),
            new(StatisticalDistributionsVM.Triangular, dataFilter.TriangularDistribution),
            new(StatisticalDistributionsVM.Beta, dataFilter.BetaDistribution),
            new(StatisticalDistributionsVM.Exponential, dataFilter.ExponentialDistribution),
            new(StatisticalDistributionsVM.Lognormal, dataFilter.LognormalDistribution),
            new(StatisticalDistributionsVM.Gamma, dataFilter.GammaDistribution)
        ];

        SelectAllCommand = new RelayCommand(SelectAll);
        UnselectAllCommand = new RelayCommand(UnselectAll);

        ApplyFilter = model.ApplyDistributionFilter;
        showHelpButton = true;
    }

    public override string DefaultTitle => "Filter Distributions";

    /// <summary>
    /// Builds a new options object rather than changing the model passed to the constructor. Flags
    /// are matched by enum value, so the checklist order can change freely.
    /// </summary>
    public CustomHistogramOptions GetModel() =>
        new()
        {
            ApplyDistributionFilter = ApplyFilter,
            CustomRange = CustomRangeVM.GetModel(),
            DistributionFilter = new StatisticalDistributionFilter
            {
                NormalDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Normal).IsChecked,
                UniformDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Uniform).IsChecked,
                TriangularDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Triangular).IsChecked,
                BetaDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Beta).IsChecked,
                ExponentialDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Exponential).IsChecked,
                LognormalDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Lognormal).IsChecked,
                GammaDistribution = ChecklistItems.First(x => x.Distribution.enumValue == eStatisticalDistributions.Gamma).IsChecked
            }
        };

    public ObservableCollection<DistributionFilterChecklistItemVM> ChecklistItems { get; }

    public CustomRangeVM CustomRangeVM { get; }

    /// <summary>
    /// The field initializer asks the messenger for the launcher once per instance, before the
    /// constructor body runs.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

    private void SelectAll()
    {
        foreach (var option in ChecklistItems)
            option.IsChecked = true;

        // Raises a change notification for the collection property itself, on top of whatever each
        // item raises.
        OnPropertyChanged(nameof(ChecklistItems));
    }

    private void UnselectAll()
    {
        foreach (var option in ChecklistItems)
            option.IsChecked = false;

        OnPropertyChanged(nameof(ChecklistItems));
    }

    /// <summary>
    /// Only the range is validated, so a filter with every distribution unchecked is still
    /// accepted.
    /// </summary>
    public override void OkayAction()
    {
        var result = CustomRangeVM.RunValidateModel();
        if (result.IsValid)
            base.OkayAction();
        else
            dialogLauncher.ShowErrorMessageBox(DefaultTitle, result.ToString());
    }

	/// <summary>
	/// The toolkit generates a public ApplyFilter property from this field, and the constructor
	/// sets it through that property.
	/// </summary>
	[ObservableProperty]
    bool applyFilter;

    public ICommand SelectAllCommand { get; }

    public ICommand UnselectAllCommand { get; }
}
