/*
 * Validates a slope dip sensitivity range only when Apply is set. Each of its four angles goes
 * through the lower hemisphere plunge validator, and From must be strictly below To.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators;

public class SlopeDipAngleSensitivityRangeValidator : AbstractValidator<AngleSensitivityRange>
{
	public static readonly SlopeDipAngleSensitivityRangeValidator Instance = new();

	private SlopeDipAngleSensitivityRangeValidator()
	{
		_ = When(settings => settings.Apply, () =>
		{
			_ = RuleFor(settings => settings.Current).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeFrom).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeTo).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
			// Interval is held to the same plunge limits as the bounds themselves.
			_ = RuleFor(settings => settings.Interval).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
			// The check is strict and done in radians, so equal From and To fail even when both
			// are valid plunge angles.
			_ = RuleFor(settings => settings)
				.Must(settings => settings.RangeFrom.AngleRadians < settings.RangeTo.AngleRadians)
				.WithMessage("Slope Dip From must be less than To value.");
		});
	}
}
