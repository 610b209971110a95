/*
 * Represents a plane by its pole, the normal stored as the inherited trend and plunge. Dip and
 * dip-direction or strike forms become the pole on construction and are rebuilt from it through
 * their ConstructFromPoleBearing methods. The dip line and the intersection with another plane are
 * both derived from the pole.
 */
using System.Numerics;
using CSharpFunctionalExtensions;
using MathNet.Numerics.LinearAlgebra.Double;

namespace DipsData.BearingData;

public class Planar : TrendPlunge, IWeightedQuantity
{

    public double Quantity { get; protected set; } = 1.0;
    public double Weight { get; protected set; } = 1.0;

    public Planar(double poleTrend, double polePlunge) : base(poleTrend, polePlunge)
    {
    }

    public Planar(FPAngle poleTrend, FPAngle polePlunge) : base(poleTrend, polePlunge)
    {
    }

    public Planar(TrendPlunge poleBearing) : base(poleBearing)
    {
    }

    public Planar(DipDipDirection bearing) : base(bearing.GetPoleBearing())
    {
    }

    public Planar(StrikeRightDip bearing) : base(bearing.GetPoleBearing())
    {
    }

    public Planar(StrikeLeftDip bearing) : base(bearing.GetPoleBearing())
    {
    }

    public DipDipDirection GetDipDipDirectionBearing() => DipDipDirection.ConstructFromPoleBearing(this);
    
    public StrikeRightDip GetStrikeRightDipBearing() => StrikeRightDip.ConstructFromPoleBearing(this);
    
    public StrikeLeftDip GetStrikeLeftDipBearing() => StrikeLeftDip.ConstructFromPoleBearing(this);

    /// <summary>
    /// The dip line is opposite the pole in trend and has the complementary plunge, so pole 250/30
    /// gives dip bearing 70/60.
    /// </summary>
    public TrendPlunge GetDipBearing() => new(TrendBearing - TrendBearing.ANGLE_180,
        PlungeBearing.ANGLE_90 - PlungeBearing);

    public TrendPlunge GetPoleBearing() => this;

    public Vector3D GetDipVector3D() => GetDipBearing().GetVector3D();

    public Vector3D GetPoleVector3D() => GetPoleBearing().GetVector3D();

    public Maybe<Vector3D> GetIntersectionVector3D(Planar other)
    {
        var planeNormal = GetPoleVector3D();
        // The cross product of two normals lies in both planes, so it runs along their
        // intersection line.
        var line = planeNormal.Cross(other.GetPoleVector3D());
        var normalized = line.Normalize();
        // Parallel or identical poles give a zero cross product; checking for both zero and NaN
        // covers either result of normalizing it.
        if (normalized is { X: 0, Y: 0, Z: 0 } || double.IsNaN(normalized.X) || double.IsNaN(normalized.Y) ||
            double.IsNaN(normalized.Z))
            return Maybe<Vector3D>.None; // Planes are parallel (no intersection line)
        // The line has two opposite directions; negating a positive-Z result keeps Z at or below
        // zero, so one consistent direction is returned.
        return normalized.Z > 0 ? -1 * normalized : normalized;
    }

    public Maybe<TrendPlunge> GetIntersectionBearing(Planar other)
    {
        var intersection = GetIntersectionVector3D(other);
        if (intersection.HasNoValue)
        {
            return Maybe<TrendPlunge>.None;
        }
        
        return TrendPlunge.GetTrendPlungeFromVector3D(intersection.Value);
    }

    public virtual double GetQuantity(bool weighted) => 1.0;
}
