/*
 * Represents the intersection line of two planes. It is itself a TrendPlunge bearing and also
 * carries the unordered pair of planes that produced it. Quantity and weight are derived from that
 * pair on every access rather than stored. Create is the factory the providers call, and it
 * returns None when the planes give no intersection vector.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;
using System;

namespace DipsData.IntersectionData
{
    public class Intersection<T> : TrendPlunge, IEquatable<Intersection<T>>, IWeightedQuantity where T : Planar
    {
        public Intersection(TrendBearing trendBearing, PlungeBearing plungeBearing, T plane1, T plane2) : base(trendBearing, plungeBearing)
        {
            PlanePair = new OrderlessPair<T>(plane1, plane2);
        }

        public Intersection(Vector3D vector, T plane1, T plane2) : base(vector)
        {
            PlanePair = new OrderlessPair<T>(plane1, plane2);
        }

        public Intersection(TrendPlunge bearing, T plane1, T plane2) : this(bearing.TrendBearing, bearing.PlungeBearing, plane1, plane2)
        {
        }

        public Intersection(double trend, double plunge, T plane1, T plane2) : this(new TrendBearing(trend), new PlungeBearing(plunge), plane1, plane2)
        {
        }

        public Intersection(FPAngle trend, FPAngle plunge, T plane1, T plane2) : this(new TrendBearing(trend), new PlungeBearing(plunge), plane1, plane2)
        {
        }

        public static Maybe<Intersection<T>> Create(T plane1, T plane2)
        {
            Maybe<Vector3D> intersectionVector = ComputeIntersectionVector3D(plane1, plane2); 
            if (intersectionVector == Maybe<Vector3D>.None)
            {
                return Maybe<Intersection<T>>.None;
            }

            return new Intersection<T>(intersectionVector.Value, plane1, plane2);
        }

        public OrderlessPair<T> PlanePair { get; }

        public static Maybe<TrendPlunge> ComputeIntersectionBearing(T plane1, T plane2)
        {
            return plane1.GetIntersectionBearing(plane2);
        }

        public static Maybe<Vector3D> ComputeIntersectionVector3D(T plane1, T plane2) 
            => plane1.GetIntersectionVector3D(plane2);

        /// <summary>
        /// The quantity is the product of the two planes' quantities. For example, planes of
        /// quantity 2 and 3 give 6, and a zero on either side gives 0.
        /// </summary>
        public static double ComputeIntersectionQuantity(T plane1, T plane2, bool weighted)
        {
            return plane1.GetQuantity(weighted) * plane2.GetQuantity(weighted);
        }

        public double Quantity => ComputeIntersectionQuantity(PlanePair.Item1, PlanePair.Item2, false);

        /// <summary>
        /// Weight is likewise the product of the two planes' weights.
        /// </summary>
        public double Weight => PlanePair.Item1.Weight * PlanePair.Item2.Weight;

        public double GetQuantity(bool weighted)
        {
            return ComputeIntersectionQuantity(PlanePair.Item1, PlanePair.Item2, weighted);
        }

        /// <summary>
        /// Equal only when both the bearing and the plane pair match; the planes may be in either
        /// order.
        /// </summary>
        public bool Equals(Intersection<T> other)
        {
            return other != null && base.Equals(other) && PlanePair.Equals(other.PlanePair);
        }

        public override int GetHashCode()
        {
            // OrderlessPair's hash ignores order, so swapping the planes leaves this hash
            // unchanged, which is consistent with Equals.
            return base.GetHashCode() * 23 + PlanePair.GetHashCode();
        }
    }
}
