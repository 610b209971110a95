/*
 * Edits RQD analysis settings. The constructor builds a traverse checklist from every available
 * traverse and ticks the ones already listed in the model. It also wraps the interval, move
 * increment and intact-core cutoff lengths in LengthValueVM editors, each validated as greater
 * than zero. The interval option is edited directly on the base class's editCopy. GetModel builds
 * a new RQDAnalysisSettings from the editors' current values and unit strings plus the checked
 * traverses; it does not hand back editCopy.
 */
using AppAPI;
using DipsAPI;
using EngineeringUnits;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using CoreTypes = DipsAPI.CoreTypes;
using Units = EngineeringUnits.Units;

namespace DipsProject.ViewModels
{
	public class RQDAnalysisVM : ValidateableVMBase<RQDAnalysisSettings >
	{
		public RQDAnalysisVM(RQDAnalysisSettings model, IList<ProtoReference<OrientationDataSet>> traverseList, IProvideDipsUnits dipsUnits) : base(model, Validators.RQDAnalysisSettingsValidator.Instance)
		{
			TraverseChecklistVM = new(traverseList);

			// When the model has no traverses, this block is skipped and every item stays
			// unchecked. Putting the model's traverses in a hash set avoids scanning the model
			// list once for each checklist item.
			if (model.Traverses.Any())
			{
				HashSet<ProtoReference<OrientationDataSet>> traverseSet = model.Traverses.Select(x => x).ToHashSet();

				foreach (var item in this.TraverseChecklistVM.TraverseChecklist)
				{
					if (traverseSet.Contains(item.Traverse)) item.IsChecked = true;
				}
			}


			// If the stored unit's DataFormat text equals the meter unit's name, the length is
			// read in meters. Any other text, including an unknown unit, is read as feet.
			this.IntervalVM = new LengthValueVM(
				"Interval",
				new Length(model.Interval.DistanceInterval.Length, model.Interval.DistanceInterval.LengthUnit.DataFormat.Equals(Units.LengthUnit.Meter.Unit.ToString()) ? Units.LengthUnit.Meter : Units.LengthUnit.Foot),
				dipsUnits.length,
				Validators.LengthGreaterThanZeroValidator.Instance);

			this.DistanceMoveIncrementVM = new LengthValueVM(
				"Move increment",
				new Length(model.Interval.DistanceMoveIncrement.Length, model.Interval.DistanceMoveIncrement.LengthUnit.DataFormat.Equals(Units.LengthUnit.Meter.Unit.ToString()) ? Units.LengthUnit.Meter : Units.LengthUnit.Foot),
				dipsUnits.length,
				Validators.LengthGreaterThanZeroValidator.Instance);

			this.CutoffLengthVM = new LengthValueVM(
				"Cut off length",
				new Length(model.IntactCoreCutoffLength.Length, model.IntactCoreCutoffLength.LengthUnit.DataFormat.Equals(Units.LengthUnit.Meter.Unit.ToString()) ? Units.LengthUnit.Meter : Units.LengthUnit.Foot),
				dipsUnits.length,
				Validators.LengthGreaterThanZeroValidator.Instance);
		}

		public override RQDAnalysisSettings GetModel()
		{
			return new RQDAnalysisSettings()
			{
				Interval = new Interval()
				{
					IntervalOption = SelectedIntervalOption.enumValue,
					DistanceInterval = new CoreTypes.LengthData(IntervalVM.Value, new DataFormatter(IntervalVM.UnitString)),
					DistanceMoveIncrement = new CoreTypes.LengthData(DistanceMoveIncrementVM.Value, new DataFormatter(DistanceMoveIncrementVM.UnitString))
				},

				IntactCoreCutoffLength = new CoreTypes.LengthData(CutoffLengthVM.Value, new DataFormatter(CutoffLengthVM.UnitString)),
				Traverses = TraverseChecklistVM.TraverseChecklist.Where(x => x.IsChecked).Select(x => x.Traverse).ToList()

			};
		}

		#region Traverse
		public TraverseChecklistVM TraverseChecklistVM { get; }

		#endregion

		public IEnumerable<IntervalOptionsVM> IntervalOptions => EnumViewModel<eIntervalOption, IntervalOptionsVM>.AllOptions;

		public IntervalOptionsVM SelectedIntervalOption
		{
			get => IntervalOptionsVM.FromEnumValue(editCopy.Interval.IntervalOption);
			set
			{
				// SetProperty writes the value into editCopy through the lambda and returns true
				// only when the value changed. The dependent moving-increment flag is therefore
				// notified only on a real change.
				if (this.SetProperty(
					editCopy.Interval.IntervalOption,
					value.enumValue,
					editCopy,
					(m, v) => m.Interval.IntervalOption = v,
					nameof(SelectedIntervalOption)))
				{
					OnPropertyChanged(nameof(this.IsMovingIncrementOptionSelected));
				}
			}
		}

		/// <summary>
		/// This value is derived from SelectedIntervalOption and has no setter. Its change
		/// notification comes from that property's setter.
		/// </summary>
		public bool IsMovingIncrementOptionSelected => this.SelectedIntervalOption.enumValue == eIntervalOption.Moving;

		#region Distances
		public LengthValueVM IntervalVM { get; }
		public LengthValueVM DistanceMoveIncrementVM { get; }
		#endregion

		public LengthValueVM CutoffLengthVM { get; }

	}
}
