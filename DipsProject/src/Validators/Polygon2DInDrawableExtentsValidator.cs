/*
 * Checks a polygon point list: every vertex must lie inside the drawable extents, and at least
 * three points must remain once duplicates are removed.
 */
using DipsAPI;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.Validators
{
    public class Polygon2DInDrawableExtentsValidator : AbstractValidator<List<Vector2D>>
    {
        public static readonly Polygon2DInDrawableExtentsValidator Instance = new Polygon2DInDrawableExtentsValidator();

        private Polygon2DInDrawableExtentsValidator()
        {
            RuleForEach(coords => coords).SetValidator(Vector2DInDrawableExtentsValidator.Instance);
            // Duplicates count once, so [a, b, a] fails with 2 distinct points even though it has
            // 3 entries.
            RuleFor(coords => coords).Must(coords => coords.Distinct().Count() >= 3).WithMessage("Polygon must contain at least 3 unique points.");
        }
    }
}
