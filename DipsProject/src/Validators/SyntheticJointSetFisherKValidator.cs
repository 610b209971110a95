/*
 * Validates one synthetic joint set defined by a Fisher K value: mean dip as a lower-hemisphere
 * plunge, mean dip direction as a compass trend, and Fisher K and joint count as non-negative.
 */
using System.ComponentModel.DataAnnotations;
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;

namespace DipsProject.Validators;

public class SyntheticJointSetFisherKValidator :
    AbstractValidator<SyntheticJointSet>
{
    public static readonly SyntheticJointSetFisherKValidator Instance = new();

    private SyntheticJointSetFisherKValidator()
    {
        RuleFor(set => set.MeanDip)
            .SetValidator(LowerHemispherePlungeAngleValidator.Instance);
        RuleFor(set => set.MeanDipDirection)
            .SetValidator(CompassTrendAngleValidator.Instance);
        RuleFor(set => set.FisherK)
            .GreaterThanOrEqualTo(0);
        RuleFor(set => set.JointQuantity)
            .GreaterThanOrEqualTo(0);
    }
}
