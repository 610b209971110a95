/*
 * Bounds any angle by a wide inclusive degree range through the shared helper that the other angle
 * validators also use.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsProject;
using FluentValidation;

namespace DipsProject.Validators
{
    public class AngleValidator : AbstractValidator<AngleData>
    {
        public static readonly AngleValidator Instance = new AngleValidator();

        private AngleValidator()
        {
            // The double cast makes each division fractional instead of truncating to a whole
            // number.
            AngleValidatorHelper.DefineInclusiveBetweenRules(this, AngleData.FromDegrees(int.MinValue / (double)FPAngle.NumberOfDegreeDecimalPlaces), AngleData.FromDegrees(int.MaxValue / (double)FPAngle.NumberOfDegreeDecimalPlaces));
        }
    }
}
