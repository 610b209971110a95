/*
 * Validates a lateral limits sensitivity range only when Apply is set. Current, RangeFrom, RangeTo
 * and Interval each go through the shared lateral limits angle validator, and From must be
 * strictly below To.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators;

public class LateralLimitsAngleSensitivityRangeValidator : AbstractValidator<AngleSensitivityRange>
{
	public static readonly LateralLimitsAngleSensitivityRangeValidator Instance = new();

	private LateralLimitsAngleSensitivityRangeValidator()
	{
		_ = When(settings => settings.Apply, () =>
		{
			_ = RuleFor(settings => settings.Current).SetValidator(LateralLimitsAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeFrom).SetValidator(LateralLimitsAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeTo).SetValidator(LateralLimitsAngleValidator.Instance);
			_ = RuleFor(settings => settings.Interval).SetValidator(LateralLimitsAngleValidator.Instance);
			// Each angle can be in range while this still fails, for example From 60 and To 20
			// degrees, or equal bounds.
			_ = RuleFor(settings => settings)
				.Must(settings => settings.RangeFrom.AngleRadians < settings.RangeTo.AngleRadians)
				.WithMessage("Lateral Limits From must be less than To value.");
		});
	}
}
