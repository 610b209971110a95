using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// Markland's test for wedge sliding, on the lines of intersection of plane pairs. The primary
/// critical zone is the crescent between the slope great circle and the friction circle: the
/// line plunges more steeply than the friction angle and daylights in the face, so the wedge
/// can slide on both planes along it. The secondary zone lies between the slope great circle
/// and the friction plane (dipping at the friction angle toward the slope dip direction),
/// outside the friction circle: the line is too flat for sliding along it, but the wedge can
/// slide on one of its planes. All angles are in radians; the lateral limits do not bound a
/// wedge.
/// </summary>
public class WedgeSlidingKinematicAnalysis<T> where T : Planar
{
    public WedgeSlidingKinematicAnalysis(double slopeDip, double slopeDipDirection, double frictionAngle, double lateralLimits)
    {
        var slopePlane = new Plane(new DipDipDirection(slopeDip, slopeDipDirection));
        var frictionPlane = new Plane(new DipDipDirection(frictionAngle, slopeDipDirection));
        // Lines within 90° − friction angle of the vertical plunge at least at the friction angle.
        var frictionCircle = new VerticalCenterCone(Math.PI / 2 - frictionAngle);

        // A line daylights when it lies on the face side of the slope great circle, i.e. outside
        // the hemisphere about the slope's pole.
        WedgeSlidingBothJoints = new IntersectionCriticalZone<T>(intersection =>
            frictionCircle.IsIntersectionInside(intersection) &&
            !slopePlane.IsIntersectionInside(intersection));

        WedgeSlidingSingleJoint = new IntersectionCriticalZone<T>(intersection =>
            !frictionCircle.IsIntersectionInside(intersection) &&
            !slopePlane.IsIntersectionInside(intersection) &&
            frictionPlane.IsIntersectionInside(intersection));
    }

    /// <summary>
    /// Intersections along which a wedge slides on both planes (primary critical zone).
    /// </summary>
    public IIntersectionCriticalZone<T> WedgeSlidingBothJoints { get; }

    /// <summary>
    /// Intersections of wedges that slide on one of their planes (secondary critical zone).
    /// </summary>
    public IIntersectionCriticalZone<T> WedgeSlidingSingleJoint { get; }
}
