/*
 * Validates one synthetic joint set whose spread is given as a standard deviation; the mean
 * orientation is checked as in the Fisher K variant, and the standard deviation reuses the
 * lower-hemisphere plunge angle rules.
 */
using System.ComponentModel.DataAnnotations;
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;

namespace DipsProject.Validators;

public class SyntheticJointSetStandardDeviationValidator :
    AbstractValidator<SyntheticJointSet>
{
    public static readonly SyntheticJointSetStandardDeviationValidator Instance = new();

    private SyntheticJointSetStandardDeviationValidator()
    {
        RuleFor(set => set.MeanDip)
            .SetValidator(LowerHemispherePlungeAngleValidator.Instance);
        RuleFor(set => set.MeanDipDirection)
            .SetValidator(CompassTrendAngleValidator.Instance);
        RuleFor(set => set.StandardDeviation)
            .SetValidator(LowerHemispherePlungeAngleValidator.Instance);
        // Zero joints is accepted.
        RuleFor(set => set.JointQuantity)
            .GreaterThanOrEqualTo(0);
    }
}
