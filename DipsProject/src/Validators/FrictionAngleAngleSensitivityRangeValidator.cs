/*
 * Validates a friction angle sensitivity range only when Apply is set. Each of its four angles
 * must pass the cone angle validator (0 to 90 degrees), and From must be strictly below To.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators;

public class FrictionAngleAngleSensitivityRangeValidator : AbstractValidator<AngleSensitivityRange>
{
	public static readonly FrictionAngleAngleSensitivityRangeValidator Instance = new();

	private FrictionAngleAngleSensitivityRangeValidator()
	{
		_ = When(settings => settings.Apply, () =>
		{
			_ = RuleFor(settings => settings.Current).SetValidator(ConeAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeFrom).SetValidator(ConeAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeTo).SetValidator(ConeAngleValidator.Instance);
			_ = RuleFor(settings => settings.Interval).SetValidator(ConeAngleValidator.Instance);
			// The comparison is strict and done in radians, so From and To of 30 and 30 degrees
			// fail.
			_ = RuleFor(settings => settings)
				.Must(settings => settings.RangeFrom.AngleRadians < settings.RangeTo.AngleRadians)
				.WithMessage("Friction Angle From must be less than To value.");
		});
	}
}
