using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// Goodman and Bray's test for flexural toppling: interlayer slip, and so toppling, takes place
/// on planes that dip into the slope steeply enough that (90° − dip) + friction angle ≤ slope
/// dip. Their poles point out of the face, within the lateral limits of the slope dip direction,
/// and lie below the slip limit plane, the great circle dipping at slope dip − friction angle
/// toward the slope dip direction. All angles are in radians.
/// </summary>
public class FlexuralTopplingKinematicAnalysis
{
    public FlexuralTopplingKinematicAnalysis(double slopeDip, double slopeDipDirection, double frictionAngle, double lateralLimits)
    {
        bool criticalAreaExists = slopeDip - frictionAngle > 0;
        var slipLimitPlane = new Plane(new DipDipDirection(slopeDip - frictionAngle, slopeDipDirection));
        var limits = new LateralLimits(slopeDipDirection - lateralLimits, slopeDipDirection + lateralLimits);

        // A pole on the slope side of the slip limit plane's pole (not inside it) plunges less
        // than that plane's apparent dip in its trend.
        FlexuralToppling = new PoleCriticalZone<Planar>(pole =>
            criticalAreaExists &&
            !slipLimitPlane.IsPoleInside(pole) &&
            limits.IsPoleInside(pole));
    }

    /// <summary>
    /// The poles of the planes along which flexural toppling can take place.
    /// </summary>
    public IPoleCriticalZone<Planar> FlexuralToppling { get; }
}
