/*
 * Holds joint frequency analysis settings for editing: an interval option, two unit-aware lengths,
 * a weighting flag and the traverses to include. The settings view model copies the model into
 * editors. GetModel turns them back into a new settings object. The dialog wraps it and validates
 * the whole model when OK is pressed.
 */
using AppAPI;
using DipsAPI;
using DipsData;
using DipsProject.Validators;
using FluentValidation.Results;
using LORRAVIA.CommonCode.Validation;
using CommunityToolkit.Mvvm.Messaging;

namespace DipsProject.ViewModels;

public class IntervalOptionsVM : EnumViewModel<eIntervalOption, IntervalOptionsVM>
{	
	protected IntervalOptionsVM(eIntervalOption enumValue, string displayName) : base(enumValue, displayName) { }
	protected override IntervalOptionsVM convertToSelf() => this;

	/// <summary>
	/// The field named EqualAngle holds the Discrete option and EqualArea holds the Moving option.
	/// The labels follow the enum values.
	/// </summary>
	public static readonly IntervalOptionsVM EqualAngle = new(eIntervalOption.Discrete, "Discrete");
	public static readonly IntervalOptionsVM EqualArea = new(eIntervalOption.Moving, "Moving");
}

public class JointFrequencyAnalysisVM : ValidateableVMBase<JointFrequencyAnalysisSettings>
{
	public JointFrequencyAnalysisVM(JointFrequencyAnalysisSettings model, IList<ProtoReference<OrientationDataSet>> traverseList, IProvideDipsUnits dipsUnits) 
		: base(model, JointFrequencyAnalysisSettingsValidator.Instance)
	{
		TraverseChecklistVM = new TraverseChecklistVM(traverseList);
		Weighted = model.IsWeighted;
		// A stored unit whose DataFormat matches the meter unit string stays in meters, and any
		// other string is read as feet. The editor shows the value in dipsUnits.length and
		// requires it to be above zero.
		IntervalVM = new LengthValueVM($"Interval", new EngineeringUnits.Length(model.Interval.DistanceInterval.Length, model.Interval.DistanceInterval.LengthUnit.DataFormat.Equals(EngineeringUnits.Units.LengthUnit.Meter.Unit.ToString()) ? EngineeringUnits.Units.LengthUnit.Meter : EngineeringUnits.Units.LengthUnit.Foot), dipsUnits.length, LengthGreaterThanZeroValidator.Instance);
		DistanceMoveIncrementVM = new LengthValueVM($"Move increment", new EngineeringUnits.Length(model.Interval.DistanceMoveIncrement.Length, model.Interval.DistanceMoveIncrement.LengthUnit.DataFormat.Equals(EngineeringUnits.Units.LengthUnit.Meter.Unit.ToString()) ? EngineeringUnits.Units.LengthUnit.Meter : EngineeringUnits.Units.LengthUnit.Foot), dipsUnits.length, LengthGreaterThanZeroValidator.Instance);
		// Checks the checklist traverses found in the saved list. Saved traverses missing from
		// traverseList are not checked, so GetModel drops them.
		if (model.Traverses.Any())
		{
			var traverseSet = model.Traverses.Select(x => x).ToHashSet();
			foreach (var traverse in TraverseChecklistVM.TraverseChecklist)
				if (traverseSet.Contains(traverse.Traverse))
					traverse.IsChecked = true;
		}
	}

	public IEnumerable<IntervalOptionsVM> IntervalOptions => IntervalOptionsVM.AllOptions;

	public IntervalOptionsVM SelectedIntervalOption
	{
		get => IntervalOptionsVM.FromEnumValue(editCopy.Interval.IntervalOption);
		set
		{
			// SetProperty writes into editCopy and returns true only when the value changes. The
			// dependent flag is re-notified only on a real change.
			if (SetProperty(editCopy.Interval.IntervalOption, value.enumValue, editCopy, (m, v) => m.Interval.IntervalOption = v))
				OnPropertyChanged(nameof(IsMovingIncrementOptionSelected));
		}
	}

	public bool IsMovingIncrementOptionSelected => SelectedIntervalOption.enumValue == eIntervalOption.Moving;

	/// <summary>
	/// Each length is saved with its editor's UnitString, so it keeps the unit currently shown
	/// rather than the unit it was loaded in.
	/// </summary>
	public override JointFrequencyAnalysisSettings GetModel() =>
		new() 
		{
			Interval = new Interval
			{
				IntervalOption = SelectedIntervalOption.enumValue,
				DistanceInterval = new(IntervalVM.Value, new(IntervalVM.UnitString)),
    			DistanceMoveIncrement = new (DistanceMoveIncrementVM.Value, new(DistanceMoveIncrementVM.UnitString))
			},
			IsWeighted = Weighted,
			Traverses = TraverseChecklistVM.TraverseChecklist.Where(x => x.IsChecked).Select(x => x.Traverse).ToList()
		};

	public TraverseChecklistVM TraverseChecklistVM { get; }

	public LengthValueVM IntervalVM { get; }

	public LengthValueVM DistanceMoveIncrementVM { get; }

	/// <summary>
	/// A plain auto-property with no change notification, read only by GetModel.
	/// </summary>
	public bool Weighted { get; set; }
}

public class JointFrequencyAnalysisDialogVM : LORRAVIA.CommonCode.DialogViewModelBase, LORRAVIA.CommonCode.IResizableDialogViewModel, LORRAVIA.CommonCode.IOkCancelDialogViewModel
{	
	public bool isResizable => true;

	public double DialogWidth => 400;

	/// <summary>
	/// Together with DialogWidth and isResizable, this sets the dialog's starting size of 400 by
	/// 600 and lets the user resize it.
	/// </summary>
	public double DialogHeight => 600;

	public readonly JointFrequencyAnalysisVM JointFrequencyAnalysisVM;

	private readonly LORRAVIA.CommonCode.IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<LORRAVIA.CommonCode.DialogLauncherRequestMessage>().Response;
	
	public JointFrequencyAnalysisDialogVM(JointFrequencyAnalysisSettings model, IList<ProtoReference<OrientationDataSet>> traverseList, IProvideDipsUnits dipsUnits)
	{	
		JointFrequencyAnalysisVM = new JointFrequencyAnalysisVM(model, traverseList, dipsUnits);

		showHelpButton = true;
	}

	public override string DefaultTitle => "Joint Frequency";

	/// <summary>
	/// The dialog's content binds to the inner settings view model, not to this wrapper.
	/// </summary>
	public override object ViewModel => JointFrequencyAnalysisVM;

	public override void OkayAction()
	{
		// Runs the settings validator over the whole model, which covers the interval count and
		// lengths as well as the traverses.
		ValidationResult result = JointFrequencyAnalysisVM.RunValidateModel();
		if (result.IsValid)
			base.OkayAction();
		else
			dialogLauncher.ShowErrorMessageBox(DefaultTitle, result.ToString());
	}
}
