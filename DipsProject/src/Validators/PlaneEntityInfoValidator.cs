/*
 * Chains FluentValidation validators, each reached through its static Instance, for plane entities
 * and user plane options. A plane entity info must carry a plane whose ID is non-empty, whose pole
 * passes TrendPlungeInLowerSphereValidator, and whose quantity and weight are not negative. User
 * options check every lineation, whose angle must lie between -90 and 90 degrees inclusive through
 * AngleValidatorHelper.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;

namespace DipsProject.Validators {
    public class PlaneEntityInfoValidator : AbstractValidator<PlaneEntityInfo> {
        public static readonly PlaneEntityInfoValidator Instance = new PlaneEntityInfoValidator();

        private PlaneEntityInfoValidator() {
            // NotNull reports a missing plane, because FluentValidation's SetValidator does not
            // run child rules on a null value.
            RuleFor(ent => ent.Plane).NotNull();
            RuleFor(ent => ent.Plane).SetValidator(PlaneValidator.Instance);
        }
    }

    public class PlaneValidator : AbstractValidator<Plane> {
        public static readonly PlaneValidator Instance = new PlaneValidator();

        private PlaneValidator() {
            RuleFor(ent => ent.ID).NotEmpty();
            RuleFor(ent => ent.Pole).SetValidator(TrendPlungeInLowerSphereValidator.Instance);
            RuleFor(ent => ent.Quantity).GreaterThanOrEqualTo(0);
            RuleFor(ent => ent.Weight).GreaterThanOrEqualTo(0);
        }
    }

    public class UserPlaneEntityOptionsValidator : AbstractValidator<UserPlaneEntityOptions> {
        public static readonly UserPlaneEntityOptionsValidator Instance = new UserPlaneEntityOptionsValidator();

        private UserPlaneEntityOptionsValidator() {
            RuleForEach(ent => ent.Lineations).SetValidator(LineationValidator.Instance);
        }
    }

    public class LineationValidator : AbstractValidator<Lineation> {
        public static readonly LineationValidator Instance = new LineationValidator();

        private LineationValidator() {
            RuleFor(ent => ent.Angle).SetValidator(LineationAngleValidator.Instance);
        }
    }

    public class LineationAngleValidator : AbstractValidator<AngleData> {
        public static readonly LineationAngleValidator Instance = new LineationAngleValidator();

        private LineationAngleValidator() {
            AngleValidatorHelper.DefineInclusiveBetweenRules(this, AngleData.FromDegrees(-90), AngleData.FromDegrees(90));
        }
    }
}
