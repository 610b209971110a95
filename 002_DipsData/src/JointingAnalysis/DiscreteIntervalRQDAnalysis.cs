using System;
using System.Collections.Generic;
using System.Linq;
using static DipsData.JointingAnalysis.RQDAnalysis;

namespace DipsData.JointingAnalysis
{
    /// <summary>
    /// RQD in consecutive, non-overlapping intervals from the first joint on, until an interval
    /// reaches the last joint; each result is keyed by the interval's end distance.
    /// </summary>
    public class DiscreteIntervalRQDAnalysis : RQDAnalysis
    {
        public DiscreteIntervalRQDAnalysis(double distanceInterval) : base(distanceInterval)
        {
        }

        public override IList<(double Distance, double RQD)> GetRQDIntervals(IList<double> orderedDistances, double intactCoreCutoffLength)
        {
            if (orderedDistances.Count < 2)
            {
                return new List<(double, double)>();
            }

            var first = orderedDistances.First();
            var last = orderedDistances.Last();
            int numIntervals = Math.Max(1, (int)Math.Ceiling((last - first) / _distanceInterval - eps));
            var rqdValues = new List<(double, double)>(numIntervals);
            for (int i = 0; i < numIntervals; i++)
            {
                var from = first + i * _distanceInterval;
                var to = from + _distanceInterval;
                rqdValues.Add((to, ComputeRQDInterval(orderedDistances, from, to, intactCoreCutoffLength)));
            }

            return rqdValues;
        }
    }
}
