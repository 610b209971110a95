using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.JointingAnalysis
{
    /// <summary>
    /// Joint frequency along a traverse: the number of joints per unit length, counted in
    /// distance intervals over joints given as (distance along the traverse, quantity) pairs in
    /// ascending order of distance.
    /// </summary>
    public abstract class JointFrequencyAnalysis
    {
        protected const double eps = 1e-9;

        protected readonly double _distanceInterval;

        protected JointFrequencyAnalysis(double distanceInterval)
        {
            _distanceInterval = distanceInterval;
        }

        /// <summary>
        /// Returns (distance at the end of the interval, joints per unit length) for each interval.
        /// </summary>
        public abstract IList<(double Distance, double Frequency)> GetJointFrequencyIntervals(IList<(double Distance, double Quantity)> orderedDistances);

        /// <summary>
        /// The frequency over the whole traverse: all joints over the span from the first joint to
        /// the last; 0 when the span is empty.
        /// </summary>
        public static double ComputeJointFrequencyBorehole(IList<(double Distance, double Quantity)> orderedDistances)
        {
            if (orderedDistances.Count < 2)
            {
                return 0.0;
            }
            double span = orderedDistances.Last().Distance - orderedDistances.First().Distance;
            return span > eps ? orderedDistances.Sum(x => x.Quantity) / span : 0.0;
        }

        /// <summary>
        /// Joints with from ≤ distance &lt; to (or ≤ to when the end is included), per unit length.
        /// </summary>
        protected static double ComputeJointFrequencyInterval(IList<(double Distance, double Quantity)> orderedDistances, double from, double to, bool includeEnd)
        {
            double quantity = orderedDistances
                .Where(x => x.Distance >= from - eps && (includeEnd ? x.Distance <= to + eps : x.Distance < to - eps))
                .Sum(x => x.Quantity);
            return quantity / (to - from);
        }
    }

    /// <summary>
    /// Frequencies in intervals of fixed length that move along the traverse by a fixed increment,
    /// from the first joint until an interval reaches the last joint.
    /// </summary>
    public class MovingIntervalJointFrequencyAnalysis : JointFrequencyAnalysis
    {
        private readonly double _distanceMoveIncrement;

        public MovingIntervalJointFrequencyAnalysis(double distanceInterval, double distanceMoveIncrement) : base(distanceInterval)
        {
            _distanceMoveIncrement = distanceMoveIncrement;
        }

        public override IList<(double Distance, double Frequency)> GetJointFrequencyIntervals(IList<(double Distance, double Quantity)> orderedDistances)
        {
            var results = new List<(double, double)>();
            if (orderedDistances.Count < 2)
            {
                return results;
            }

            var last = orderedDistances.Last().Distance;
            var from = orderedDistances.First().Distance;
            var to = from + _distanceInterval;
            do
            {
                results.Add((to, ComputeJointFrequencyInterval(orderedDistances, from, to, true)));
                from += _distanceMoveIncrement;
                to += _distanceMoveIncrement;
            }
            while (to <= last + eps);

            return results;
        }
    }

    /// <summary>
    /// Frequencies in consecutive, non-overlapping intervals from the first joint on, the last
    /// interval reaching past the last joint and including its end.
    /// </summary>
    public class DiscreteIntervalJointFrequencyAnalysis : JointFrequencyAnalysis
    {
        public DiscreteIntervalJointFrequencyAnalysis(double distanceInterval) : base(distanceInterval)
        {
        }

        public override IList<(double Distance, double Frequency)> GetJointFrequencyIntervals(IList<(double Distance, double Quantity)> orderedDistances)
        {
            var results = new List<(double, double)>();
            if (orderedDistances.Count < 2)
            {
                return results;
            }

            var first = orderedDistances.First().Distance;
            var last = orderedDistances.Last().Distance;
            int numIntervals = Math.Max(1, (int)Math.Ceiling((last - first) / _distanceInterval - eps));
            for (int i = 0; i < numIntervals; i++)
            {
                var from = first + i * _distanceInterval;
                var to = from + _distanceInterval;
                results.Add((to, ComputeJointFrequencyInterval(orderedDistances, from, to, i == numIntervals - 1)));
            }

            return results;
        }
    }
}
