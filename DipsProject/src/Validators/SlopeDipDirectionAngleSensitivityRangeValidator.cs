/*
 * Validates a slope dip direction sensitivity range only when Apply is set. Each of its four
 * angles goes through the compass trend validator, and From must be strictly below To.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators;

public class SlopeDipDirectionAngleSensitivityRangeValidator : AbstractValidator<AngleSensitivityRange>
{
	public static readonly SlopeDipDirectionAngleSensitivityRangeValidator Instance = new();

	private SlopeDipDirectionAngleSensitivityRangeValidator()
	{
		_ = When(settings => settings.Apply, () =>
		{
			_ = RuleFor(settings => settings.Current).SetValidator(CompassTrendAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeFrom).SetValidator(CompassTrendAngleValidator.Instance);
			_ = RuleFor(settings => settings.RangeTo).SetValidator(CompassTrendAngleValidator.Instance);
			_ = RuleFor(settings => settings.Interval).SetValidator(CompassTrendAngleValidator.Instance);
			// The raw radian values are compared directly with no circular handling, and equal
			// bounds fail the strict check.
			_ = RuleFor(settings => settings)
				.Must(settings => settings.RangeFrom.AngleRadians < settings.RangeTo.AngleRadians)
				.WithMessage("Slope Dip Direction From must be less than To value.");
		});
	}
}
