/*
 * Defines FluentValidation rules for discontinuity records and for 3D vectors, each used through
 * one static Instance. Both orientation angles go through the shared CommonValidations check and
 * the quantity must be zero or more. A recorded Position is handed to Vector3Validator, so a null
 * position skips the vector checks entirely.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators {
    public class DiscontinuityValidator : AbstractValidator<DiscontinuityData> {
        public static readonly DiscontinuityValidator Instance = new DiscontinuityValidator();

        protected DiscontinuityValidator() {
            CommonValidations.FiniteNonNanDouble(RuleFor(d => d.Orientation1.AngleRadians));
            CommonValidations.FiniteNonNanDouble(RuleFor(d => d.Orientation2.AngleRadians));
            RuleFor(d => d.Quantity).GreaterThanOrEqualTo(0);

            // Distance and persistence are checked only where the record carries them; null means
            // none was recorded.
            When(d => d.Distance != null, () => {
                RuleFor(d => d.Distance).GreaterThanOrEqualTo(0.0);
            });
            When(d => d.Persistence != null, () => {
                RuleFor(d => d.Persistence).GreaterThanOrEqualTo(0.0);
            });
            When(d => d.Position != null, () => {
                RuleFor(d => d.Position).SetValidator(Vector3Validator.Instance);
            });
        }
    }

    public class Vector3Validator : AbstractValidator<DipsAPI.CoreTypes.Vector3> {
        public static readonly Vector3Validator Instance = new Vector3Validator();

        /// <summary>
        /// Each of X, Y and Z goes through the same shared CommonValidations check that the
        /// discontinuity's orientation angles use.
        /// </summary>
        protected Vector3Validator()
        {
            CommonValidations.FiniteNonNanDouble(RuleFor(sd => sd.X));
            CommonValidations.FiniteNonNanDouble(RuleFor(sd => sd.Y));
            CommonValidations.FiniteNonNanDouble(RuleFor(sd => sd.Z));
        }
    }
}
