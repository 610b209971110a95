/*
 * Edits rosette settings. Five angles are held in AngleVM editors, each with its own validator.
 * The bin count, planes per circle increment and the two flags are read and written directly on
 * editCopy. GetModel assembles a new RosetteSettings from the editors and these properties, and
 * combines the sight-line trend and plunge editors into one TrendPlunge.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System.Runtime.CompilerServices;

namespace DipsProject.ViewModels
{
	public class RosetteOptionsVM : ValidateableVMBase<RosetteSettings>
	{
		public RosetteOptionsVM(RosetteSettings model) : base(model, Validators.RosetteSettingsValidator.Instance)
		{
			// Trend and plunge get different validators. The min and max angles both use the
			// lower-hemisphere plunge validator, and the start bin strike reuses the compass trend
			// validator.
			SightLineNormalTrendVM = new AngleVM(model.SightLineOrientation.Trend, Validators.CompassTrendAngleValidator.Instance);
			SightLineNormalPlungeVM = new AngleVM(model.SightLineOrientation.Plunge, Validators.UpperAndLowerHemispherePlungeAngleValidator.Instance);
			MinAngleVM = new AngleVM(model.MinAngle, Validators.LowerHemispherePlungeAngleValidator.Instance);
			MaxAngleVM = new AngleVM(model.MaxAngle, Validators.LowerHemispherePlungeAngleValidator.Instance);
			StartBinStrikeVM = new AngleVM(model.StartBinStrike, Validators.CompassTrendAngleValidator.Instance);
		}

		public override RosetteSettings GetModel()
		{
			var model = new RosetteSettings()
			{
				CustomScaling = IsCustomScaling,
				IsWeighted = IsWeighted,

				MaxAngle = MaxAngleVM.GetModel(),
				MinAngle = MinAngleVM.GetModel(),

				NumBins = NumBins,
				NumPlanesPerCircleIncrement = NumPlanesPerCircleIncrement,

				SightLineOrientation = new TrendPlunge()
				{
					Trend = SightLineNormalTrendVM.GetModel(),
					Plunge = SightLineNormalPlungeVM.GetModel()
				},

				StartBinStrike = StartBinStrikeVM.GetModel()
			};

			return model;
		}

		public AngleVM SightLineNormalTrendVM { get; }
		public AngleVM SightLineNormalPlungeVM { get; }
		public AngleVM MinAngleVM { get; }
		public AngleVM MaxAngleVM { get; }
		public AngleVM StartBinStrikeVM { get; }

		/// <summary>
		/// The attribute names the model property whose validation rules apply. These two counts
		/// are the only plain properties here that carry it.
		/// </summary>
		[UseModelValidationRules(nameof(RosetteSettings.NumBins))]
		public int NumBins
		{
			// editCopy is the only backing store: SetProperty compares against editCopy's current
			// value and writes the new value through the lambda.
			get => editCopy.NumBins; set => SetProperty(
				editCopy.NumBins,
				value,
				editCopy,
				(m, v) => m.NumBins = v);
		}

		[UseModelValidationRules(nameof(RosetteSettings.NumPlanesPerCircleIncrement))]
		public int NumPlanesPerCircleIncrement
		{
			get => editCopy.NumPlanesPerCircleIncrement; set => SetProperty(
				editCopy.NumPlanesPerCircleIncrement,
				value,
				editCopy,
				(m, v) => m.NumPlanesPerCircleIncrement = v);
		}

		/// <summary>
		/// Unlike the two counts, the flags carry no UseModelValidationRules attribute.
		/// </summary>
		public bool IsCustomScaling
		{
			get => editCopy.CustomScaling; set => SetProperty(
				editCopy.CustomScaling,
				value,
				editCopy,
				(m, v) => m.CustomScaling = v);
		}

		public bool IsWeighted
		{
			get => editCopy.IsWeighted; set => SetProperty(
				editCopy.IsWeighted,
				value,
				editCopy,
				(m, v) => m.IsWeighted = v);
		}

	}
}
