/*
 * Holds one measured pole orientation with its count, weight and optional distance, location and
 * persistence. Static helpers turn raw borehole or spot-mapping readings into a pole, a weight
 * and, for boreholes, a location. Each helper asks the traverse for the processed pole first,
 * because the weight call takes that pole as input.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.TraverseData;

namespace DipsData.PoleData;

public class Pole : Planar
{
    /// <summary>
    /// Stays None unless the six-argument constructor supplies it.
    /// </summary>
    public Maybe<double> Distance { get; } = Maybe<double>.None;

    public Pole(
           TrendPlunge pole,
           double quantity,
           double weight,
           Maybe<double> distance,
           Maybe<Vector3D> location,
           Maybe<double> persistence
           ) : this(pole, quantity, weight, location, persistence)
    {
        Distance = distance;
    }

    public Pole(
           TrendPlunge pole,
           double quantity,
           double weight,
           Maybe<Vector3D> location,
           Maybe<double> persistence
           ) : base(pole)
    {
        Quantity = quantity;
        Weight = weight;
        Location = location;
        Persistence = persistence;
    }

    public Maybe<Vector3D> Location { get; }
    public Maybe<double> Persistence { get; }

    public override double GetQuantity(bool weighted)
    {
        // When weighted, the result is Quantity times Weight, so a quantity of 2 with weight 1.5
        // counts as 3; otherwise it is the raw quantity.
        return !weighted ? Quantity : Quantity * Weight;
    }

    public static void ProcessOrientedCoreBoreholeTraverseData(IOrientedCoreTraverse traverse, double minBiasAngle,
        AlphaBeta bearing, double distance, out TrendPlunge pole, out double weight, out Vector3D location)
    {
        pole = traverse.GetProcessedPole(bearing, distance);
        weight = traverse.GetWeight(pole, distance, minBiasAngle);
        location = traverse.GetLocation(distance);
    }

    public static void ProcessTeleviewerBoreholeTraverseData(ITeleviewerTraverse traverse, double minBiasAngle,
        TrendBearing declinationCorrection, TrendPlunge bearing, double distance, out TrendPlunge pole,
        out double weight, out Vector3D location)
    {
        // Declination is applied before the weight is computed, so the weight uses the corrected
        // orientation; the oriented-core path has no such step.
        pole = traverse.GetProcessedPole(bearing, distance).ApplyDeclination(declinationCorrection);
        weight = traverse.GetWeight(pole, distance, minBiasAngle);
        location = traverse.GetLocation(distance);
    }

    public static void ProcessSpotMappingTraverseData(ISpotMappingTraverse traverse, double minBiasAngle,
        TrendBearing declinationCorrection, TrendPlunge bearing, out TrendPlunge pole, out double weight)
    {
        pole = traverse.GetProcessedPole(bearing).ApplyDeclination(declinationCorrection);
        weight = traverse.GetWeight(pole, minBiasAngle);
    }

    public virtual Pole ReversePoleDirection()
    {
        // Built with the constructor that takes no distance, so the reversed copy's Distance is
        // None.
        return new Pole(ReverseDirection(), Quantity, Weight, Location, Persistence);
    }
}
