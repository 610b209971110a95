using DipsAPI;
using DipsData.FeatureAnalysis;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a polygon of trend and plunge values.
    /// </summary>
    /// <remarks>
    /// A polygon is a freeform shape with closed borders, where no borders intersect. In order to form a polygon, there
    /// must be at least three unique points, and no two sides self-intersect.
    /// </remarks>
    public class TrendPlungePolygonValidator : AbstractValidator<List<TrendPlunge>>
    {
        /// <summary>
        /// The <see cref="TrendPlungePolygonValidator"/> singleton instance.
        /// </summary>
        public static readonly TrendPlungePolygonValidator Instance = new TrendPlungePolygonValidator();

        /// <summary>
        /// Instantiates a new <see cref="TrendPlungePolygonValidator"/> instance.
        /// </summary>
        private TrendPlungePolygonValidator()
        {
            // An empty list passes every rule here, so emptiness must be rejected by the caller if
            // it matters. Once points exist, each rule below runs and reports independently, so a
            // list of two equal points fails both the unique-count and the duplicate rule.
            When(poly => poly.Any(), () =>
            {
                // Validate each item in the polygon is a lower sphere coordinate
                RuleForEach(poly => poly).SetValidator(TrendPlungeInLowerSphereValidator.Instance);

                // Validate at least three unique points exist, a requirement for defining a polygon
                RuleFor(poly => poly).Must(items => GetUniqueCount(items) >= 3)
                    .WithMessage("Must contain at least three (3) unique coordinates.");

                // Validate no duplicates exist, which are not busts in and of themselves, but are a poor user experience
                RuleFor(poly => poly).Must(items => !HasDuplicates(items))
                    .WithMessage("Must not contain duplicate coordinates.");

                // Validate the polygon does not self intersect with itself, which would become a busted line if allowed
                RuleFor(poly => poly).Must(items => WindowValidator
                        .GetFirstSelfIntersectionWithIndices(items.Select(x => new DipsData.BearingData.TrendPlunge(x.Trend.AngleRadians, x.Plunge.AngleRadians)).ToList(), true)
                        .HasNoValue)
                    .WithMessage("Must not self-intersect.");


            });
        }

        /// <summary>
        /// Gets the number of unique values in <paramref name="items"/>.
        /// </summary>
        /// <param name="items">The list of items.</param>
        /// <returns>The number of unique values.</returns>
        private static int GetUniqueCount(List<TrendPlunge> items) =>
            items.Select(x => (x.Trend.AngleRadians, x.Plunge.AngleRadians)).Distinct().Count();

        /// <summary>
        /// Determines if <paramref name="items"/> contains any duplicates.
        /// </summary>
        /// <param name="items">The list of items.</param>
        /// <returns>True if the <paramref name="items"/> contains any duplicates, false otherwise.</returns>
        private static bool HasDuplicates(List<TrendPlunge> items) => GetUniqueCount(items) != items.Count;
    }
}
