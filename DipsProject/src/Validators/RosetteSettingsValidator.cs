/*
 * Validates rosette settings unconditionally. Shared angle validators check the sight line
 * orientation, the dip bounds and the starting strike; the remaining rules check ordering and
 * counts.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class RosetteSettingsValidator : AbstractValidator<RosetteSettings>
{
	public static readonly RosetteSettingsValidator Instance = new();

	private RosetteSettingsValidator()
	{
		RuleFor(settings => settings.SightLineOrientation)
			.SetValidator(TrendPlungeInLowerAndUpperSphereValidator.Instance);

		RuleFor(settings => settings.MinAngle)
			.SetValidator(LowerHemispherePlungeAngleValidator.Instance);
		RuleFor(settings => settings.MaxAngle)
			.SetValidator(LowerHemispherePlungeAngleValidator.Instance);
		// The comparison is a strict less-than in degrees, so a MinAngle equal to MaxAngle fails.
		RuleFor(settings => settings)
			.Must(settings => settings.MinAngle.Degrees < settings.MaxAngle.Degrees)
			.WithMessage("Minimum must be less than Maximum value.");

		RuleFor(settings => settings.StartBinStrike)
			.SetValidator(CompassTrendAngleValidator.Instance);

		RuleFor(settings => settings.NumBins)
			.InclusiveBetween(1, 360);

		// Only a lower bound is set here, so any count of one or more passes.
		RuleFor(settings => settings.NumPlanesPerCircleIncrement)
			.GreaterThanOrEqualTo(1);
	}
}
