/*
 * Edits joint spacing analysis settings: the set to analyse, the traverses to include, the spacing
 * option, the interval count and whether to show a best-fit distribution. Properties read and
 * write editCopy directly, and GetModel builds a new settings object from them. A command opens
 * the distribution filter dialog on the custom options and keeps its result only when the user
 * presses OK.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsData;
using DipsProject.Validators;
using FluentValidation.Results;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using CommunityToolkit.Mvvm.Messaging;

namespace DipsProject.ViewModels;

public partial class JointSpacingAnalysisVM : ValidateableVMBase<JointSpacingAnalysisSettings>
{
	public JointSpacingAnalysisVM(JointSpacingAnalysisSettings model, IList<ProtoReference<SetEntityInfo>> setList, IList<ProtoReference<OrientationDataSet>> traverseList) 
		: base(model, JointSpacingAnalysisSettingsValidator.Instance)
	{
		var setItems = setList.Select(x => new SetItemVM(x)).ToList();

        TraverseChecklistVM = new TraverseChecklistVM(traverseList);
        if (model.Traverses.Any())
        {
            var traverseSet = model.Traverses.Select(x => x).ToHashSet();
            foreach (var traverse in TraverseChecklistVM.TraverseChecklist)
                if (traverseSet.Contains(traverse.Traverse))
                    traverse.IsChecked = true;
        }

        // Preselects the set equal to the saved one. If none matches, the selection is null and
        // GetModel saves a null Set.
        SetListVM = new SetListVM(setItems) { SelectedSet = setItems.FirstOrDefault(x => Equals(x.SetEntityInfo, model.Set)) };

        dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
    }

    public override JointSpacingAnalysisSettings GetModel() =>
        new()
        {
            NumIntervals = NumIntervals, Set = SetListVM.SelectedSet?.SetEntityInfo,
            SpacingOption = SelectedSpacingOption.enumValue,
            Traverses = TraverseChecklistVM.TraverseChecklist.Where(x => x.IsChecked).Select(x => x.Traverse).ToList(),
            ShowBestFitDistribution = ShowBestFitDistribution,
            CustomOptions = editCopy.CustomOptions
        };

    public TraverseChecklistVM TraverseChecklistVM { get; }
    public SetListVM SetListVM { get; }
    public IEnumerable<SpacingOptionsVM> SpacingOptions => SpacingOptionsVM.AllOptions;

    public SpacingOptionsVM SelectedSpacingOption
    {
        get => SpacingOptionsVM.FromEnumValue(editCopy.SpacingOption);
        set => SetProperty(editCopy.SpacingOption, value.enumValue, editCopy, (m, v) => m.SpacingOption = v);
    }

    /// <summary>
    /// Validation for this property uses the model validator's rule for NumIntervals.
    /// </summary>
    [UseModelValidationRules(nameof(JointSpacingAnalysisSettings.NumIntervals))]
    public int NumIntervals
    {
        get => editCopy.NumIntervals;
        set => SetProperty(editCopy.NumIntervals, value, editCopy, (m, v) => m.NumIntervals = v);
    }

    public bool ShowBestFitDistribution
    {
        get => editCopy.ShowBestFitDistribution;
        set => SetProperty(editCopy.ShowBestFitDistribution, value, editCopy, (m, v) => m.ShowBestFitDistribution = v);

    }

    readonly IDialogLauncher dialogLauncher;

    [RelayCommand]
    public void FilterDistributions()
    {
        // The dialog opens only when custom options with a distribution filter exist; otherwise
        // the command does nothing.
        if (editCopy.CustomOptions?.DistributionFilter is not null)
        {
            // Data bounds of 0 and 0 mean that, while the custom range is off, the range editor
            // shows 0 to 0.
            FilterDistributionsDialogVM vm = new(editCopy.CustomOptions, 0, 0);
            dialogLauncher.ShowDialog(vm, true);
            // Only a confirmed dialog replaces the custom options; cancelling leaves editCopy
            // unchanged.
            if (vm.DialogResult)
                editCopy.CustomOptions = vm.GetModel();
        }
    }

	public class SpacingOptionsVM : EnumViewModel<eSpacingOption, SpacingOptionsVM>
	{
        protected SpacingOptionsVM(eSpacingOption enumValue, string displayName) : base(enumValue, displayName) { }
        protected override SpacingOptionsVM convertToSelf() => this;

        /// <summary>
        /// Maps the two spacing enum values to the labels "True" and "Apparent".
        /// </summary>
        public static readonly SpacingOptionsVM True = new(eSpacingOption.TrueSpacing, "True");
        public static readonly SpacingOptionsVM Apparent = new(eSpacingOption.ApparentSpacing, "Apparent");
    }
}
