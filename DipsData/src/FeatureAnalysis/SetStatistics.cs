/*
 * Computes Fisher statistics for a set of poles: the mean pole, the concentration K, and the
 * variability and confidence cone angles. Each pole-based method first runs PreCompute to get the
 * summed quantity N and the resultant length R, then defers to the overload that takes those two
 * numbers. Results are Maybe.None when the resultant is zero or the set is degenerate.
 */
using System;
using System.Collections.Generic;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;

namespace DipsData.FeatureAnalysis
{
    public static class SetStatistics
    {
        /// <summary>
        /// Each pole's vector is scaled by its quantity, weighted or not according to the flag, and
        /// the scaled vectors are summed. Returns false for an empty set or when the vectors cancel
        /// to zero length.
        /// </summary>
        public static bool PreCompute(IEnumerable<Pole> polesInsideSet, bool weighted, out Vector3D resultantVector, out double fQuantWindow, out double fSumR)
        {
            resultantVector = Vector3D.Origin;
            fQuantWindow = 0.0;
            foreach (Pole currentPole in polesInsideSet)
            {
                double fQuant = currentPole.GetQuantity(weighted);
                fQuantWindow += fQuant;
                resultantVector += fQuant * currentPole.GetPoleVector3D();
            }
            fSumR = resultantVector.Length();
            return fSumR != 0;
        }

        public static Maybe<TrendPlunge> ComputeMeanPolePlane(IEnumerable<Pole> polesInsideSet, bool weighted)
        {
            if (PreCompute(polesInsideSet, weighted, out Vector3D resultantVector, out _, out _))
            {
                return TrendPlunge.GetTrendPlungeFromVector3D(resultantVector).EnsureBearingValidRange(false);
            }

            return Maybe<TrendPlunge>.None;
        }

        public static Maybe<double> ComputeFisherK(IEnumerable<Pole> polesInsideSet, bool weighted)
        {
            if (PreCompute(polesInsideSet, weighted, out _, out double fQuantWindow, out double fSumR))
            {
                return ComputeFisherK(fQuantWindow, fSumR);
            }

            return Maybe.None;
        }

        /// <summary>
        /// Guards the K division: N must be positive and must differ from R by more than 1e-5,
        /// because N equal to R would divide by zero.
        /// </summary>
        private static bool SetStatsValid(double fQuantWindow, double fSumR) => Math.Abs(fQuantWindow - fSumR) > 0.00001 && fQuantWindow > 0;
        
        public static Maybe<double> ComputeFisherK(double fQuantWindow, double fSumR)
        {
            if (SetStatsValid(fQuantWindow, fSumR))
            {
                // K = (N - 1) / (N - R). For example, N = 10 and R = 9.5 give 9 / 0.5 = 18.
                return (fQuantWindow - 1) / (fQuantWindow - fSumR);
            }

            return Maybe.None;
        }

        public static Maybe<double> ComputeVariabilityAngle(IEnumerable<Pole> polesInsideSet, double percentile, bool weighted)
        {
            if (PreCompute(polesInsideSet, weighted, out _, out double fQuantWindow, out double fSumR))
            {
                return ComputeVariabilityAngle(fQuantWindow, fSumR, percentile);
            }

            return Maybe.None;
        }

        public static Maybe<double> ComputeVariabilityAngle(double fQuantWindow, double fSumR, double percentile)
        {
            if (SetStatsValid(fQuantWindow, fSumR))
            {
                double fFisher = (fQuantWindow - 1) / (fQuantWindow - fSumR);
                // The result is in radians. With K = 18 and percentile 95, cos = 1 + ln(0.05) / 18
                // ≈ 0.834, which gives about 0.586.
                double fCosAngle = 1 + Math.Log(1 - (percentile * 0.01)) / fFisher;

                // A low K or a percentile near 100 can push the cosine below -1, where Math.Acos
                // returns NaN. Clamping caps the angle at π.
                if (fCosAngle < -1)
                {
                    fCosAngle = -1;
                }
                
                return Math.Acos(fCosAngle);
            }

            return Maybe.None;
        }

        public static Maybe<double> ComputeConfidenceAngle(IEnumerable<Pole> polesInsideSet, double percentile, bool weighted)
        {
            if (PreCompute(polesInsideSet, weighted, out _, out double fQuantWindow, out double fSumR))
            {
                return ComputeConfidenceAngle(fQuantWindow, fSumR, percentile);
            }

            return Maybe.None;
        }

        public static Maybe<double> ComputeConfidenceAngle(double fQuantWindow, double fSumR, double percentile)
        {
            if (SetStatsValid(fQuantWindow, fSumR))
            {
                double fFisher = (fQuantWindow - 1) / (fQuantWindow - fSumR);
                // Uses R·K as the divisor instead of K. With R = 9.5, K = 18 and 95%, cos ≈
                // 0.9825, which gives about 0.187 radians.
                double fCosAngle = 1 + Math.Log(1 - (percentile * 0.01)) / (fSumR * fFisher);

                if (fCosAngle < -1)
                {
                    fCosAngle = -1;
                }

                return Math.Acos(fCosAngle);
            }

            return Maybe.None;
        }
    }
}
