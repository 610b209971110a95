using System.Collections.Generic;
using System.Linq;
using DipsAPI;
using DipsAPI.CoreTypes;
using FluentValidation;

namespace DipsProject.Validators {
    /// <summary>
    /// Validates an orientation data set before import. Survey rules apply only to the curved
    /// borehole types, and the orientation convention check applies only to the oriented core
    /// types.
    /// </summary>
    public class OrientationDataSetValidator : AbstractValidator<OrientationDataSet> {
        public static readonly OrientationDataSetValidator Instance = new OrientationDataSetValidator();

        protected OrientationDataSetValidator() {
            RuleFor(ods => ods.Name).NotEmpty();
            RuleFor(ods => ods.Declination).SetValidator(DeclinationValidator.Instance);

            // Orientation convention
            When(ods => ods.OrientationDataType is eOrientationDataType.LinearBoreholeOrientedCore or eOrientationDataType.CurvedBoreholeOrientedCore,
                () => {
                    // Oriented core rows are read as alpha and beta, not through a convention, so
                    // these sets must carry the alpha / beta convention. Other types are not
                    // checked here.
                    RuleFor(ods => ods.DiscontinuityOrientationConvention).Equal(eOrientationConvention.AlphaBetaOrientation);
                }).Otherwise(() => { });

            When(ods => ods.OrientationDataType is eOrientationDataType.CurvedBoreholeOrientedCore or eOrientationDataType.CurvedBoreholeTeleviewer, () => {
                // Each data set must have survey data
                RuleFor(ods => ods.SurveyList).NotEmpty();
                
                // All distances must be unique and ascending
                RuleFor(ods => ods.SurveyList).Must(list => {
                    // Compares distances in list order without sorting first, so a list that is
                    // out of order fails even when its values are distinct.
                    var distances = list.Select(x => x.Distance).ToArray();
                    return IsStrictlyAscending(distances);
                }).WithMessage("Survey data distance must be unique and sorted in ascending order");

                RuleForEach(ods => ods.SurveyList)
                    .SetValidator(SurveyDataValidator.Instance);
            });

            // Rejects NaN and infinite angles, which would otherwise pass any range check
            // silently.
            CommonValidations.FiniteNonNanDouble(RuleFor(ods => ods.Orient1.AngleRadians));
            CommonValidations.FiniteNonNanDouble(RuleFor(ods => ods.Orient2.AngleRadians));

            RuleFor(ods => ods.Depth).GreaterThanOrEqualTo(0);
            // The null check comes before the child validator, so a missing position is reported
            // as its own error.
            RuleFor(ods => ods.GlobalPosition).NotNull();
            RuleFor(ods => ods.GlobalPosition).SetValidator(GlobalPositionValidator.Instance);
            RuleFor(ods => ods.LocalPosition).NotNull();
            RuleFor(ods => ods.LocalPosition).SetValidator(LocalPositionValidator.Instance);
        }

        
        /// <summary>
        /// Strict comparison rejects duplicates as well as descending steps. For example, distances
        /// 0, 5, 5 fail and 0, 5, 7 pass. Empty and single-element lists count as ascending.
        /// </summary>
        public static bool IsStrictlyAscending(IList<double> list) {
            if (list.Count < 2) {
                return true;
            }
            
            // Start from the second element, as the first one doesn't have a previous element to compare to
            for (var i = 1; i < list.Count; i++) {
                // Because this uses <=, two equal neighbouring distances fail here.
                if (list[i] <= list[i - 1]) {
                    return false;
                }
            }

            return true;
        }
    }

    public class DeclinationValidator : AbstractValidator<AngleData> {
        public static readonly DeclinationValidator Instance = new DeclinationValidator();

        private DeclinationValidator() {
            // The range ±360° allows a declination given in either direction, including a full
            // turn.
            AngleValidatorHelper.DefineInclusiveBetweenRules(this, AngleData.FromDegrees(-360), AngleData.FromDegrees(360));
        }
    }

    public class GlobalPositionValidator : AbstractValidator<LatLong> {
        public static readonly GlobalPositionValidator Instance = new GlobalPositionValidator();

        private GlobalPositionValidator() {
            // The standard geographic bounds apply, and both ends are inclusive.
            RuleFor(options => options.Latitude).InclusiveBetween(-90, 90);
            RuleFor(options => options.Longitude).InclusiveBetween(-180, 180);
            CommonValidations.FiniteNonNanDouble(RuleFor(options => options.Elevation));
        }
    }

    public class LocalPositionValidator : AbstractValidator<Vector3> {
        public static readonly LocalPositionValidator Instance = new LocalPositionValidator();

        private LocalPositionValidator() {
            CommonValidations.FiniteNonNanDouble(RuleFor(options => options.X));
            CommonValidations.FiniteNonNanDouble(RuleFor(options => options.Y));
            CommonValidations.FiniteNonNanDouble(RuleFor(options => options.Z));
        }
    }
}
