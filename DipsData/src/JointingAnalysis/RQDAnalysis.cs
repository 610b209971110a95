using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.JointingAnalysis
{
    /// <summary>
    /// Rock quality designation along a traverse: the share of a length made of intact pieces at
    /// least as long as the cutoff, where the pieces lie between the ordered discontinuity
    /// distances. Results are fractions in [0, 1].
    /// </summary>
    public abstract class RQDAnalysis
    {
        public const double eps = 1e-9;

        protected readonly double _distanceInterval;

        protected RQDAnalysis(double distanceInterval)
        {
            _distanceInterval = distanceInterval;
        }

        /// <summary>
        /// One RQD value for each interval, keyed by the interval's end distance.
        /// </summary>
        public abstract IList<(double Distance, double RQD)> GetRQDIntervals(IList<double> orderedDistances, double intactCoreCutoffLength);

        /// <summary>
        /// The RQD of [start, end]: the pieces are cut by the distances inside the interval and by
        /// its two ends.
        /// </summary>
        public static double ComputeRQDInterval(IList<double> orderedDistances, double start, double end, double intactCoreCutoffLength)
        {
            var length = end - start;
            if (length <= 0)
                return 0;

            var intact = 0.0;
            var pieceStart = start;
            foreach (var distance in orderedDistances.Where(d => d > start && d < end).Append(end))
            {
                var piece = distance - pieceStart;
                if (piece >= intactCoreCutoffLength - eps)
                    intact += piece;
                pieceStart = distance;
            }
            return intact / length;
        }

        /// <summary>
        /// The RQD of the whole borehole, from its first discontinuity to its last.
        /// </summary>
        public static double ComputeRQDBorehole(IList<double> distances, double intactCoreCutoffLength)
        {
            if (distances.Count < 2)
                return 0;

            var ordered = distances.OrderBy(d => d).ToList();
            return ComputeRQDInterval(ordered, ordered[0], ordered[^1], intactCoreCutoffLength);
        }
    }

    /// <summary>
    /// RQD over consecutive, non-overlapping full intervals starting at the first distance.
    /// </summary>
    public class DiscreteIntervalRQDAnalysis : RQDAnalysis
    {
        public DiscreteIntervalRQDAnalysis(double distanceInterval) : base(distanceInterval)
        {
        }

        public override IList<(double Distance, double RQD)> GetRQDIntervals(IList<double> orderedDistances, double intactCoreCutoffLength)
        {
            var rqdValues = new List<(double, double)>();
            if (orderedDistances.Count < 2 || _distanceInterval <= 0)
                return rqdValues;

            var last = orderedDistances[^1];
            for (var start = orderedDistances[0]; start + _distanceInterval <= last + eps; start += _distanceInterval)
            {
                var end = start + _distanceInterval;
                rqdValues.Add((end, ComputeRQDInterval(orderedDistances, start, end, intactCoreCutoffLength)));
            }
            return rqdValues;
        }
    }
}
