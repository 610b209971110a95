/*
 * Declares FluentValidation rule sets for analysis, contour and kinematic settings, each exposed
 * as one shared Instance built through a private constructor. Top-level validators pass nested
 * objects to smaller validators through SetValidator, so the interval, length, color-list and
 * angle checks are written once and reused by several settings types. Several rules run only under
 * When conditions tied to an enum option, so a field is checked only when that option makes it
 * matter. A child validator checks a nested object only when that object is non-null, which is why
 * many properties also carry their own NotNull rule.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;
using System.Collections.Generic;

namespace DipsProject.Validators;

public class JointSpacingAnalysisSettingsValidator : AbstractValidator<JointSpacingAnalysisSettings>
{
    /// <summary>
    /// Stateless shared instance; other validators reference it through SetValidator instead of
    /// constructing their own.
    /// </summary>
    public static readonly JointSpacingAnalysisSettingsValidator Instance = new();
    private JointSpacingAnalysisSettingsValidator()
    {
        RuleFor(settings => settings.Set).NotNull();
        RuleFor(settings => settings.Traverses).NotEmpty();
        // Bounds are inclusive: 1 and 500 pass, while 0 and 501 fail.
        RuleFor(settings => settings.NumIntervals).InclusiveBetween(1, 500);
        // FluentValidation skips a child validator when the property is null, so without this
        // NotNull rule a missing CustomOptions would pass silently.
        RuleFor(settings => settings.CustomOptions).NotNull();
        RuleFor(settings => settings.CustomOptions).SetValidator(CustomHistogramOptionsValidator.Instance);
    }
}

public class JointFrequencyAnalysisSettingsValidator : AbstractValidator<JointFrequencyAnalysisSettings>
{
    public static readonly JointFrequencyAnalysisSettingsValidator Instance = new();
    private JointFrequencyAnalysisSettingsValidator()
    {
        RuleFor(settings => settings.Traverses).NotEmpty();

        // For a null list, x?.Count is null and the lifted comparison null <= 500 is false, so a
        // missing Traverses fails this rule as well as NotEmpty. A list of 500 passes and a list
        // of 501 fails.
        RuleFor(settings => settings.Traverses)
            .Must(x => (x?.Count <= 500))
            .WithMessage("Number of traverses cannot exceed 500.");
        
        // Interval has no NotNull rule here, so a null Interval is not reported; when it is
        // present, its distance checks apply.
        RuleFor(settings => settings.Interval).SetValidator(IntervalValidator.Instance);
    }
}

public class RQDAnalysisSettingsValidator : AbstractValidator<RQDAnalysisSettings>
{
    public static readonly RQDAnalysisSettingsValidator Instance = new();
    private RQDAnalysisSettingsValidator()
    {
        RuleFor(settings => settings.Traverses).NotEmpty();

        // Same traverse cap and message as in the frequency settings validator.
        RuleFor(settings => settings.Traverses)
            .Must(x => (x?.Count <= 500))
            .WithMessage("Number of traverses cannot exceed 500.");

        RuleFor(settings => settings.Interval).SetValidator(IntervalValidator.Instance);

        // Must be at least 0.01
        RuleFor(settings => settings.IntactCoreCutoffLength).SetValidator(LengthGreaterThanZeroValidator.Instance);
    }
}

public class IntervalValidator : AbstractValidator<Interval>
{
    public static readonly IntervalValidator Instance = new();
    private IntervalValidator()
    {
        RuleFor(settings => settings.DistanceInterval).SetValidator(LengthGreaterThanZeroValidator.Instance);

        // The move increment is checked only for a moving interval; under any other option, a zero
        // or negative increment passes.
        When(settings => settings.IntervalOption == eIntervalOption.Moving, () =>
        {
            RuleFor(settings => settings.DistanceMoveIncrement).SetValidator(LengthGreaterThanZeroValidator.Instance);
        });
    }
}

public class LengthGreaterThanZeroValidator : AbstractValidator<LengthData>
{
    public static readonly LengthGreaterThanZeroValidator Instance = new();
    private LengthGreaterThanZeroValidator()
    {
        // The floor is 0.01 inclusive, not just any positive value: 0.01 passes and 0.005 fails.
        RuleFor(val => val.Length).GreaterThanOrEqualTo(0.01);
    }
}

public class LengthNonNegativeValidator : AbstractValidator<LengthData>
{
    public static readonly LengthNonNegativeValidator Instance = new();
    private LengthNonNegativeValidator()
    {
        // Zero is accepted here, unlike the 0.01 floor in the validator above.
        RuleFor(val => val.Length).GreaterThanOrEqualTo(0.0);
    }
}

public class ContourOptionsValidator : AbstractValidator<ContourOptions>
{
    public static readonly ContourOptionsValidator Instance = new();
    private ContourOptionsValidator()
    {
        RuleFor(settings => settings.CustomRange).NotNull();
        // CustomRange is checked whatever color table method is chosen.
        RuleFor(settings => settings.CustomRange).SetValidator(CustomRangeValidator.Instance);
        // Custom colors are required only when the color table method is Custom; with any other
        // method, a null or empty list is accepted.
        When(settings => settings.ContourColorTableMethod == eContourColorTableMethod.Custom, () =>
        {
            RuleFor(settings => settings.CustomColors).NotNull();
            RuleFor(settings => settings.CustomColors).SetValidator(CustomColorsValidator.Instance);
        });

        // Requires at least one contour interval; 0 or a negative count fails.
        RuleFor(settings => settings.Intervals).GreaterThanOrEqualTo(1);
    }
}

public class CustomColorsValidator : AbstractValidator<List<System.Drawing.Color>>
{
    public static readonly CustomColorsValidator Instance = new();
    private CustomColorsValidator()
    {
        // The rule targets the list itself, so an empty list fails; the parent's NotNull rule
        // covers the null case, because SetValidator never passes a null to this validator.
        RuleFor(colors => colors).NotEmpty();
    }
}

public class VectorDensityContourSettingsValidator : AbstractValidator<VectorDensityContourSettings>
{
    public static readonly VectorDensityContourSettingsValidator Instance = new();
    private VectorDensityContourSettingsValidator()
    {
        // Percent bounds are inclusive: 0.5 and 5 pass, while 0.4 and 5.1 fail.
        RuleFor(settings => settings.CountCircleSizePercent).InclusiveBetween(.5, 5);
    }
}

public class QuantitativeContourSettingsValidator : AbstractValidator<QuantitativeContourSettings>
{
    public static readonly QuantitativeContourSettingsValidator Instance = new();
    private QuantitativeContourSettingsValidator()
    {
        RuleFor(settings => settings.LocalAngle).SetValidator(ConeAngleValidator.Instance);
    }
}

public class KinematicAnalysisSettingsValidator : AbstractValidator<KinematicAnalysisSettings>
{
    public static readonly KinematicAnalysisSettingsValidator Instance = new();
    private KinematicAnalysisSettingsValidator()
    {
        // Each angle goes to a shared angle validator that holds its own range; there are no
        // NotNull rules here, so a null angle skips these checks.
        RuleFor(settings => settings.SlopeDip).SetValidator(LowerHemispherePlungeAngleValidator.Instance);

        RuleFor(settings => settings.SlopeDipDirection).SetValidator(CompassTrendAngleValidator.Instance);

        RuleFor(settings => settings.LateralLimits).SetValidator(LateralLimitsAngleValidator.Instance);

        RuleFor(settings => settings.FrictionAngle).SetValidator(ConeAngleValidator.Instance);
    }
}

public class KinematicSensitivitySettingsValidator : AbstractValidator<KinematicSensitivitySettings>
{
    public static readonly KinematicSensitivitySettingsValidator Instance = new();
    private KinematicSensitivitySettingsValidator()
    {
        // These NotNull rules are what report a missing setting, because the SetValidator rules
        // below and the combined Apply rule both skip null values.
        RuleFor(settings => settings.SlopeDip).NotNull();
        RuleFor(settings => settings.SlopeDipDirection).NotNull();
        RuleFor(settings => settings.FrictionAngle).NotNull();
        RuleFor(settings => settings.LateralLimits).NotNull();

        RuleFor(settings => settings.SlopeDip).SetValidator(SlopeDipAngleSensitivityRangeValidator.Instance);
        RuleFor(settings => settings.SlopeDipDirection).SetValidator(SlopeDipDirectionAngleSensitivityRangeValidator.Instance);
        RuleFor(settings => settings.FrictionAngle).SetValidator(FrictionAngleAngleSensitivityRangeValidator.Instance);

        // Lateral limits are range-checked only for planar sliding, flexural toppling and direct
        // toppling; for any other failure mode, LateralLimits is checked only for null.
        When(settings => (settings.FailureModeOption == eFailureModeOption.FlexuralToppling) || (settings.FailureModeOption == eFailureModeOption.PlanarSliding) ||
                         (settings.FailureModeOption == eFailureModeOption.DirectToppling), () => 
        {
            RuleFor(settings => settings.LateralLimits).SetValidator(LateralLimitsAngleSensitivityRangeValidator.Instance);
        });

        // Applies only when at least one sensitivity is switched on, so a run always varies
        // something. Lateral limits count only for planar sliding and flexural or direct
        // toppling. This matches the modes in the conditional rule above, so the two checks
        // must change together. The rule reads each Apply flag directly, so it runs only when all
        // four settings are non-null; the NotNull checks above report any that are missing.
        RuleFor(settings => settings)
       .Must(s => s.SlopeDip.Apply
               || s.SlopeDipDirection.Apply
               || s.FrictionAngle.Apply
               || (s.LateralLimits.Apply && ((s.FailureModeOption == eFailureModeOption.FlexuralToppling) || (s.FailureModeOption == eFailureModeOption.PlanarSliding) ||
                                             (s.FailureModeOption == eFailureModeOption.DirectToppling))))
       .WithMessage("At least one kinematic property must be selected.")
       .When(s => s.SlopeDip != null && s.SlopeDipDirection != null && s.FrictionAngle != null && s.LateralLimits != null);

        // Same pairing as above: NotNull reports a missing object, and the child validator checks
        // its contents only when the object is present.
        RuleFor(settings => settings.IntersectionOptions).NotNull();
        RuleFor(settings => settings.IntersectionOptions).SetValidator(IntersectionOptionsValidator.Instance);
    }
}
