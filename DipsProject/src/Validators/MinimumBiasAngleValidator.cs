/*
 * Accepts a minimum bias angle only between 0.01 and 89.99 degrees inclusive, checked through one
 * shared instance.
 */
using DipsAPI;
using DipsAPI.CoreTypes;

using FluentValidation;

namespace DipsProject.Validators
{
    public class MinimumBiasAngleValidator : AbstractValidator<AngleData>
    {
        private MinimumBiasAngleValidator()
        {
            AngleValidatorHelper.DefineInclusiveBetweenRules( this, AngleData.FromDegrees( 0.01 ), AngleData.FromDegrees( 89.99 ) );
        }

        public static readonly MinimumBiasAngleValidator Instance = new MinimumBiasAngleValidator();
    }
}
