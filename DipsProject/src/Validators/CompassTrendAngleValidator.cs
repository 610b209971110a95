/*
 * Restricts a trend angle to the compass range of 0 to 360 degrees through the shared angle range
 * helper.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsProject;
using FluentValidation;

namespace DipsProject.Validators
{
    public class CompassTrendAngleValidator : AbstractValidator<AngleData>
    {
        public static readonly CompassTrendAngleValidator Instance = new CompassTrendAngleValidator();

        private CompassTrendAngleValidator()
        {
            // Both ends are inclusive, so 0 and 360 each pass.
            AngleValidatorHelper.DefineInclusiveBetweenRules(this, AngleData.FromDegrees(0), AngleData.FromDegrees(360));
        }
    }
}
