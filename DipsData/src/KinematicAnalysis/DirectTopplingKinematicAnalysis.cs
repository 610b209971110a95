using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// The test for direct toppling of blocks cut by two joint sets (Hudson and Harrison), on their
/// lines of intersection, with the base plane test on poles. Nothing topples unless the slope
/// dips more steeply than the friction angle. All angles are in radians.
/// <list type="bullet">
/// <item>Direct toppling: the line plunges into the slope, its trend within the lateral limits
/// about the direction opposite to the slope dip direction, and lies within the slope dip of the
/// vertical.</item>
/// <item>Oblique toppling: the line plunges into the slope outside the lateral limits but within
/// 90° of that direction, and lies inside the friction cone about the vertical.</item>
/// <item>Base planes: poles inside the friction cone belong to base planes on which the blocks
/// topple without sliding (base toppling); poles in the planar sliding zone belong to base
/// planes on which they slide (base sliding).</item>
/// </list>
/// </summary>
public class DirectTopplingKinematicAnalysis<T> where T : Planar
{
    public DirectTopplingKinematicAnalysis(double slopeDip, double slopeDipDirection, double frictionAngle, double lateralLimits)
    {
        bool criticalAreaExists = slopeDip - frictionAngle > 0;
        var intoSlope = slopeDipDirection + Math.PI;
        var limits = new LateralLimits(intoSlope - lateralLimits, intoSlope + lateralLimits);
        var intoSlopeHalf = new LateralLimits(intoSlope - Math.PI / 2, intoSlope + Math.PI / 2);
        var outerLimitCone = new VerticalCenterCone(slopeDip);
        var frictionCone = new VerticalCenterCone(frictionAngle);
        var planarSliding = new PlanarSlidingKinematicAnalysis(slopeDip, slopeDipDirection, frictionAngle, lateralLimits).PlanarSliding;

        DirectToppling = new IntersectionCriticalZone<T>(intersection =>
            criticalAreaExists &&
            limits.IsIntersectionInside(intersection) &&
            outerLimitCone.IsIntersectionInside(intersection));

        ObliqueToppling = new IntersectionCriticalZone<T>(intersection =>
            criticalAreaExists &&
            !limits.IsIntersectionInside(intersection) &&
            intoSlopeHalf.IsIntersectionInside(intersection) &&
            frictionCone.IsIntersectionInside(intersection));

        BaseToppling = new PoleCriticalZone<T>(pole =>
            criticalAreaExists &&
            frictionCone.IsPoleInside(pole));

        BaseSliding = new PoleCriticalZone<T>(pole =>
            criticalAreaExists &&
            planarSliding.IsPoleInsideCritical(pole));
    }

    /// <summary>
    /// Intersections of blocks that topple directly out of the face.
    /// </summary>
    public IIntersectionCriticalZone<T> DirectToppling { get; }

    /// <summary>
    /// Intersections of blocks that topple obliquely to the face.
    /// </summary>
    public IIntersectionCriticalZone<T> ObliqueToppling { get; }

    /// <summary>
    /// Poles of base planes on which the toppling blocks stand without sliding.
    /// </summary>
    public IPoleCriticalZone<T> BaseToppling { get; }

    /// <summary>
    /// Poles of base planes on which the toppling blocks can also slide.
    /// </summary>
    public IPoleCriticalZone<T> BaseSliding { get; }
}
