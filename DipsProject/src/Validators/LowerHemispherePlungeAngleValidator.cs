/*
 * Limits a plunge angle to 0 through 90 degrees inclusive through the shared range helper, so a
 * plunge of -10 degrees fails while 0 and 90 pass.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsProject;
using FluentValidation;

namespace DipsProject.Validators
{
    public class LowerHemispherePlungeAngleValidator : AbstractValidator<AngleData>
    {
        public static readonly LowerHemispherePlungeAngleValidator Instance = new LowerHemispherePlungeAngleValidator();

        private LowerHemispherePlungeAngleValidator()
        {
            AngleValidatorHelper.DefineInclusiveBetweenRules(this, AngleData.FromDegrees(0), AngleData.FromDegrees(90));
        }
    }
}
