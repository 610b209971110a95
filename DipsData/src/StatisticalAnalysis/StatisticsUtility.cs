/*
 * Provides mean, variance, standard deviation, min and max for plain arrays and for (value,
 * weight) pairs. Empty or degenerate input returns NaN instead of throwing. Callers test results
 * with IsDoubleValid before using them.
 */
namespace DipsData.StatisticalAnalysis
{
    public static class StatisticsUtility
    {
        public static bool IsDoubleValid(double doubleVal)
        {
            // Rejects NaN and both infinities.
            return !double.IsNaN(doubleVal) && !double.IsInfinity(doubleVal) && !double.IsNegativeInfinity(doubleVal);
        }

        /// <summary>
        /// Weighted mean; x, w and sum(w) > 0
        /// </summary>
        /// <param name="data"></param>
        public static double Mean((double, double)[] data)
        {
            var sumOfWeights = data.Sum(x => x.Item2);
            // A zero or negative total weight returns NaN instead of dividing.
            if (sumOfWeights <= 0) return double.NaN;

            // For example, (2, 1) and (4, 3) give (2 + 12) / 4 = 3.5.
            double mean = data.Sum(x => x.Item1 * x.Item2) / sumOfWeights;
            return mean;
        }

        public static double Mean(double[] data)
        {
            var len = data.Length;
            if (len <= 0) return double.NaN;

            double mean = data.Sum(x => x) / len;
            return mean;
        }

        /// <summary>
        /// Weighted variance; x, w and sum(w) > 0
        /// </summary>
        /// <param name="data"></param>
        public static double Variance((double, double)[] data)
        {
            double sumOfWeights = data.Sum(x => x.Item2);
            if (sumOfWeights <= 0) return double.NaN;

            double mean = Mean(data);
            if (!IsDoubleValid(mean)) return double.NaN;

            double sumOfWeightSquared = data.Sum(x => x.Item2 * x.Item2);
            // This is the unbiased reliability-weight denominator. With n weights of 1 it reduces
            // to n - 1. A single point gives w - w²/w = 0, so it returns NaN.
            double denom = sumOfWeights - (sumOfWeightSquared / sumOfWeights);
            if (denom <= 0) return double.NaN;

            double variance = data.Sum(x => x.Item2 * (x.Item1 - mean) * (x.Item1 - mean)) / denom;
            return variance;
        }

        public static double Variance(double[] data)
        {
            double mean = Mean(data);

            if (!IsDoubleValid(mean)) return double.NaN;

            // Sample variance divides by n - 1, so fewer than two values return NaN.
            double denom = data.Length - 1;
            if (denom <= 0) return double.NaN;

            double variance = data.Sum(x => (x - mean) * (x - mean)) / denom;
            return variance;
        }

        public static double StandardDeviation((double, double)[] data)
        {
            double variance = Variance(data);
            if (!IsDoubleValid(variance)) return double.NaN;
            return Math.Sqrt(variance);
        }

        public static double StandardDeviation(double[] data)
        {
            double variance = Variance(data);
            if (!IsDoubleValid(variance)) return double.NaN;
            return Math.Sqrt(variance);
        }

        public static double Min((double, double)[] data)
        {
            // Empty input returns NaN instead of the exception Min would throw.
            if (!data.Any()) return double.NaN;
            return data.Min(x => x.Item1);
        }

        public static double Min(double[] data)
        {
            if (!data.Any()) return double.NaN;
            return data.Min();
        }

        public static double Max((double, double)[] data)
        {
            if (!data.Any()) return double.NaN;
            return data.Max(x => x.Item1);
        }

        public static double Max(double[] data)
        {
            if (!data.Any()) return double.NaN;
            return data.Max();
        }
    }

}
