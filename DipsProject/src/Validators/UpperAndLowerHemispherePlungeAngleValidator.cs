/*
 * Limits a plunge angle to -90 through 90 degrees inclusive through the shared range helper, so
 * negative plunges also pass and -90, 0 and 90 are all accepted.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsProject;
using FluentValidation;

namespace DipsProject.Validators
{
    public class UpperAndLowerHemispherePlungeAngleValidator : AbstractValidator<AngleData>
    {
        public static readonly UpperAndLowerHemispherePlungeAngleValidator Instance = new UpperAndLowerHemispherePlungeAngleValidator();

        private UpperAndLowerHemispherePlungeAngleValidator()
        {
            AngleValidatorHelper.DefineInclusiveBetweenRules(this, AngleData.FromDegrees(-90), AngleData.FromDegrees(90));
        }
    }
}
