/*
 * Validates an anchor point according to its coordinate option: a spherical anchor needs a
 * lower-sphere trend and plunge, and any other option needs a logical point inside drawable
 * extents.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class AnchorPointValidator : AbstractValidator<AnchorPoint>
    {
        public static readonly AnchorPointValidator Instance = new AnchorPointValidator();

        private AnchorPointValidator()
        {
            // Only the point selected by the option is checked, so the other one may be null.
            When(p => p.CoordinateOption == eAnchorCoordinateOption.Spherical, ValidateSphericalOnly).Otherwise(ValidateLogicalOnly);
        }

        private void ValidateSphericalOnly()
        {
            RuleFor(p => p.SphericalPoint).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);
        }

        private void ValidateLogicalOnly()
        {
            RuleFor(p => p.LogicalPoint).NotNull().SetValidator(Vector2DInDrawableExtentsValidator.Instance);
        }
    }
}
