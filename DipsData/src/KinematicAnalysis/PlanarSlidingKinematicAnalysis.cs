using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// Markland's test for planar sliding, on the poles of the planes: a plane slides when it dips
/// more steeply than the friction angle (its pole lies outside the friction cone about the
/// vertical), daylights in the slope face (its pole lies inside the daylight envelope) and dips
/// within the lateral limits of the slope dip direction. All angles are in radians; lateral
/// limits of π/2 leave the dip direction unrestricted.
/// </summary>
public class PlanarSlidingKinematicAnalysis
{
    public PlanarSlidingKinematicAnalysis(double slopeDip, double slopeDipDirection, double frictionAngle, double lateralLimits)
    {
        var slopePlane = new Plane(new DipDipDirection(slopeDip, slopeDipDirection));
        var frictionCone = new VerticalCenterCone(frictionAngle);
        // A pole trends opposite to its plane's dip direction, so the limits lie about the
        // direction opposite to the slope dip direction.
        var limits = new LateralLimits(slopeDipDirection + Math.PI - lateralLimits, slopeDipDirection + Math.PI + lateralLimits);

        PlanarSliding = new PoleCriticalZone<Planar>(pole =>
            !frictionCone.IsPoleInside(pole) &&
            slopePlane.DaylightEnvelope.IsPoleInside(pole) &&
            limits.IsPoleInside(pole));
    }

    /// <summary>
    /// The poles of the planes that can slide.
    /// </summary>
    public IPoleCriticalZone<Planar> PlanarSliding { get; }
}
