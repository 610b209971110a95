/*
 * Computes RQD over a fixed-length window that slides along the sorted distances by the move
 * increment. Each window's RQD is reported against the distance where that window ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static DipsData.JointingAnalysis.RQDAnalysis;

namespace DipsData.JointingAnalysis
{
    public class MovingIntervalRQDAnalysis : RQDAnalysis
    {
        private double _distanceMoveIncrement;

        public MovingIntervalRQDAnalysis(double distanceInterval, double distanceMoveIncrement) : base(distanceInterval)
        {
            _distanceMoveIncrement = distanceMoveIncrement;
        }

        public override IList<(double Distance, double RQD)> GetRQDIntervals(IList<double> orderedDistances, double intactCoreCutoffLength)
        {
            // Fewer than two distances give an empty result.
            if (!orderedDistances.Any() || orderedDistances.Count < 2)
            {
                return new List<(double, double)>();
            }

            // len only presizes the list. For example, distances from 0 to 10 with interval 3 and
            // step 1 give (10 − 0 − 3)/1 + 1 = 8 windows, ending at 3 through 10.
            var len = orderedDistances.Any() ? (int)((orderedDistances.Last() - orderedDistances.First() - _distanceInterval) / _distanceMoveIncrement + 1) : 0;
            List<(double, double)> rqdValues = new List<(double, double)>(Math.Max(0, len));

            var firstVal = orderedDistances.First();
            var lastVal = firstVal + _distanceInterval;

            // The first window is always computed, even when the interval exceeds the span of the
            // distances. Later windows run while the window end is before the last distance or
            // within eps of it.
            do
            {
                var nextRQDVal = ComputeRQDInterval(orderedDistances, firstVal, lastVal, intactCoreCutoffLength);
                rqdValues.Add((lastVal, nextRQDVal));

                firstVal += _distanceMoveIncrement;
                lastVal += _distanceMoveIncrement;
            }
            while(lastVal <= orderedDistances.Last() || Math.Abs(lastVal - orderedDistances.Last()) < eps);

            return rqdValues;
        }
    }
}
