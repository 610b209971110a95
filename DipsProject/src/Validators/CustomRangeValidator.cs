/*
 * Defines two settings validators, each exposed as one shared instance built by a private
 * constructor. The custom range rules run only when ApplyCustomRange is set, while the cluster
 * analysis rules always run.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;

namespace DipsProject.Validators;

public class CustomRangeValidator : AbstractValidator<CustomRange>
{
	public static readonly CustomRangeValidator Instance = new();

	private CustomRangeValidator()
	{
		// When ApplyCustomRange is false, Min and Max are not checked at all.
		When(settings => settings.ApplyCustomRange, () =>
		{
			_ = RuleFor(settings => settings.Min)
				.FiniteNonNanDouble();
			_ = RuleFor(settings => settings.Max)
				.FiniteNonNanDouble();
			// Equal bounds such as 5 and 5 pass, and a failure is reported against the whole
			// settings object rather than one property.
			_ = RuleFor(settings => settings)
				.Must(settings => settings.Min <= settings.Max)
				.WithMessage("Maximum must be greater than or equal to minimum custom range.");
		});
	}
}

public class AutomaticClusterAnalysisSettingsValidator : AbstractValidator<AutomaticClusterAnalysisSettings>
{
	public static readonly AutomaticClusterAnalysisSettingsValidator Instance = new();

	private AutomaticClusterAnalysisSettingsValidator()
	{
		_ = RuleFor(settings => settings.MinNumClusters)
			.InclusiveBetween(1, 100);

		_ = RuleFor(settings => settings.MaxNumClusters)
			.InclusiveBetween(1, 100);

		// Runs alongside the range rules, so MinNumClusters 150 with MaxNumClusters 50 reports
		// both a range error and this ordering error.
		_ = RuleFor(settings => settings)
			.Must(settings => settings.MinNumClusters <= settings.MaxNumClusters)
			.WithMessage("Minimum number of clusters must be less than or equal to maximum number of clusters.");

		_ = RuleFor(settings => settings.MinimumMembershipDegreePercent)
			.InclusiveBetween(0.01, 100);

		_ = RuleFor(settings => settings.ConfidenceInterval)
			.InclusiveBetween(0.01, 100);
	}
}
