/*
 * Validates synthetic joint settings, using FisherDistributionDefinition to choose the per-set
 * validator so that each joint set is checked against the field that defines its spread.
 * Random-joint and error fields are checked only when their flags are on.
 */
using System.ComponentModel.DataAnnotations;
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class SyntheticJointsSettingsValidator :
    AbstractValidator<SyntheticJointsSettings>
{
    public static readonly SyntheticJointsSettingsValidator Instance = new();

    private SyntheticJointsSettingsValidator()
    {
        When(settings => settings.FisherDistributionDefinition == eFisherDistributionDefinition.StandardDeviation, () =>
        {
            RuleForEach(settings => settings.JointSets)
                .SetValidator(SyntheticJointSetStandardDeviationValidator.Instance);
        });

        // Any other distribution definition leaves the joint sets unvalidated.
        When(settings => settings.FisherDistributionDefinition == eFisherDistributionDefinition.FisherK, () =>
        {
            RuleForEach(settings => settings.JointSets)
                .SetValidator(SyntheticJointSetFisherKValidator.Instance);
        });

        When(settings => settings.ApplyRandomJoints, () =>
        {
            RuleFor(settings => settings.RandomJointQuantity)
                .GreaterThanOrEqualTo(0);
        });

        // Dip error uses the plunge angle rules and dip direction error uses the trend angle
        // rules, the same pairing used for mean orientations.
        When(settings => settings.ApplyError, () =>
        {
            RuleFor(settings => settings.DipError)
                .SetValidator(LowerHemispherePlungeAngleValidator.Instance);
            RuleFor(settings => settings.DipDirectionError)
                .SetValidator(CompassTrendAngleValidator.Instance);
        });
    }
}
