/*
 * Angle helpers for bearings: they convert between degrees and radians, fold a trend/plunge pair
 * into a standard range, and generate grids of sample directions. The grid methods build on each
 * other: a private inclusive range of doubles feeds the plunge and trend sequences, the pair
 * methods nest those with plunge outer and trend inner, and the TrendPlunge methods turn the pairs
 * into radians. No state is shared, so the methods can be called in any order.
 */
using DipsData;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData
{
    public static class DipsUtility
    {
        public static double DegreeToRadian(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        public static double RadianToDegree(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        /// <summary>
        /// Wraps lineation into [0, 2π) and tilt into [-π, π), then reflects any tilt beyond ±π/2
        /// back into range. Each flip adds π to lineation so the result still describes the same
        /// line. Example: lineation 10° with tilt -30°, when negative tilt is not allowed, gives
        /// tilt 30° and lineation 190°.
        /// </summary>
        public static void EnsureBearingValidRange(double lineation, double tilt, out double correctedLineation, out double correctedTilt, bool allowNegativeTilt = false)
        {
            correctedLineation = (lineation % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
            correctedTilt = ((tilt + Math.PI) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI) - Math.PI;
            if (!allowNegativeTilt && correctedTilt < 0)
            {
                correctedTilt = -correctedTilt;
                correctedLineation += Math.PI;
            }

            // A tilt of 120° with lineation 0 becomes tilt 60° with lineation 180°. The wrap after
            // this block brings lineation back below 2π after these π additions.
            if (correctedTilt > Math.PI / 2.0)
            {
                correctedTilt = (Math.PI) - correctedTilt;
                correctedLineation += Math.PI;
            }
            else if (correctedTilt < -Math.PI / 2.0)
            {
                // Reached only when negative tilts are kept: -120° becomes -60°.
                correctedTilt = -(Math.PI + correctedTilt);
                correctedLineation += Math.PI;
            }

            correctedLineation = (correctedLineation % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
            if (Math.Abs(correctedLineation - Math.PI * 2) < 1e-12)
            {//UI needs 0 rather than 2PI.
                correctedLineation = 0;
            }
        }

        /// <summary>
        /// The end value is included when the running sum lands on it, and size must be positive
        /// for the loop to end. Example: 0 to 90 with step 30 yields 0, 30, 60, 90.
        /// </summary>
        private static IEnumerable<double> RangeOfDoubles(double start, double end, double size)
        {
            for (double i = start; i <= end; i += size)
            {
                yield return i;
            }
        }

        public static IEnumerable<double> SetOfEquidistancedPlungesDegrees(double degreesOfSeperation)
        {
            return RangeOfDoubles(0, 90, degreesOfSeperation);
        }

        public static IEnumerable<double> SetOfEquidistancedTrendsDegrees(double degreesOfSeperation)
        {
            return RangeOfDoubles(0, 360, degreesOfSeperation);
        }

        /// <summary>
        /// Both ends are included, so a 90° separation gives plunges 0 and 90 and trends 0, 90,
        /// 180, 270 and 360. That makes 10 pairs, with trends 0 and 360 both present.
        /// </summary>
        public static IEnumerable<(double trendDegrees, double plungeDegrees)> SetOfEquidistancedTrendPlungePairsDegrees(double degreesOfSeperation)
        {
            foreach (var plunge in SetOfEquidistancedPlungesDegrees(degreesOfSeperation))
            {
                foreach (var trend in SetOfEquidistancedTrendsDegrees(degreesOfSeperation))
                {
                    yield return (trend, plunge);
                }
            }
        }

        public static IEnumerable<BearingData.TrendPlunge> SetOfEquidistancedTrendPlungeDegrees(double degreesOfSeperation)
        {
            return SetOfEquidistancedTrendPlungePairsDegrees(degreesOfSeperation).Select((x) => new BearingData.TrendPlunge(DegreeToRadian(x.trendDegrees), DegreeToRadian(x.plungeDegrees)));
        }       

        public static IEnumerable<double> SetOfEquidistancedPlungesRadians(double RadiansOfSeperation)
        {
            return RangeOfDoubles(0, Math.PI / 2, RadiansOfSeperation);
        }

        public static IEnumerable<double> SetOfEquidistancedTrendsRadians(double RadiansOfSeperation)
        {
            return RangeOfDoubles(0, 2 * Math.PI, RadiansOfSeperation);
        }

        public static IEnumerable<(double trendRadians, double plungeRadians)> SetOfEquidistancedTrendPlungePairsRadians(double RadiansOfSeperation)
        {
            foreach (var plunge in SetOfEquidistancedPlungesRadians(RadiansOfSeperation))
            {
                foreach (var trend in SetOfEquidistancedTrendsRadians(RadiansOfSeperation))
                {
                    yield return (trend, plunge);
                }
            }
        }

        public static IEnumerable<BearingData.TrendPlunge> SetOfEquidistancedTrendPlungeRadians(double RadiansOfSeperation)
        {
            return SetOfEquidistancedTrendPlungePairsRadians(RadiansOfSeperation).Select((x) => new BearingData.TrendPlunge(x.trendRadians, x.plungeRadians));
        }

        /// <summary>
        /// Maps the angle into [min, max). The remainder is shifted up by the range when it is
        /// negative. Example: 370 with [-180, 180) gives (550 % 360) - 180 = 10.
        /// </summary>
        public static double NormalizeAngle(double angle, double min, double max)
        {
            if (max <= min)
            {
                throw new ArgumentException("max must be greater than min");
            }

            double range = max - min;
            double normalizedAngle = (angle - min) % range;

            if (normalizedAngle < 0)
            {
                normalizedAngle += range;
            }

            return normalizedAngle + min;
        }
    }   
}
