/*
 * Computes the Kolmogorov–Smirnov D statistic, the largest absolute gap between the empirical CDF
 * and a candidate CDF at each sample point. It picks the candidate with the smallest D. Plain
 * arrays give every sample an equal step, while (value, weight) pairs step the empirical CDF by
 * each weight.
 */
namespace DipsData.StatisticalAnalysis
{
    public class KolmogorovSmirnov
    {
        /// <summary>
        /// Requires ascending data. Only the top of each empirical step, (i + 1) / n, is compared;
        /// with n = 4, the first point compares 0.25. Empty input returns 0.
        /// </summary>
        public static double ComputeKolmogorovSmirnovD(double[] sortedData, IStatisticalDistribution distribution)
        {
            double ksD = 0;
            for (int i = 0; i < sortedData.Length; i++)
            {
                var empiricalCDFValue = ((double)(i + 1)) / sortedData.Length;
                var fitLogNormalDistCDFValue = distribution.CumulativeDensityFunction(sortedData[i]);
                var absError = Math.Abs(empiricalCDFValue - fitLogNormalDistCDFValue);
                ksD = Math.Max(ksD, absError);
            }
            return ksD;
        }

        /// <summary>
        /// data assumed to be sorted ASC by key in tuple
        /// </summary>
        public static double ComputeKolmogorovSmirnovD((double, double)[] sortedData, IStatisticalDistribution distribution)
        {
            // The empirical CDF is the running weight over the total weight. For example, weights
            // 2, 1 and 1 give 0.5, 0.75 and 1.0.
            double theSum = sortedData.Sum(d => d.Item2);

            double ksD = 0;
            double cumSum = 0;
            for (int i = 0; i < sortedData.Length; i++)
            {
                cumSum += sortedData[i].Item2;
                var empiricalCDFValue   = cumSum / theSum;
                var fitDistCDFValue     = distribution.CumulativeDensityFunction(sortedData[i].Item1);
                var absError = Math.Abs(empiricalCDFValue - fitDistCDFValue);
                ksD = Math.Max(ksD, absError);
            }
            return ksD;
        }

        public static IStatisticalDistribution GetBestFitDistributionFromKolmogorovSmirnovD((double, double)[] data, IEnumerable<IStatisticalDistribution> fitDistributions, out double d)
        {
            // Count() enumerates the candidates once before the loop enumerates them again.
            List<(double, IStatisticalDistribution)> distributionMapping = new(fitDistributions.Count());

            var sortedData = data.OrderBy(x => x.Item1).ToArray();

            foreach(var distribution in fitDistributions)
            {
                // Null candidates are skipped, since the Fit methods return null when fitting
                // fails.
                if (distribution == null) continue;
                distributionMapping.Add((ComputeKolmogorovSmirnovD(sortedData, distribution), distribution));
            }

            // OrderBy is stable, so on equal D the earliest candidate wins. With no candidates,
            // FirstOrDefault yields (0, null), so d is 0 and null is returned.
            var best = distributionMapping.OrderBy(x => x.Item1).FirstOrDefault();

            d = best.Item1;

            return best.Item2;
        }

        public static IStatisticalDistribution GetBestFitDistributionFromKolmogorovSmirnovD(double[] data, IEnumerable<IStatisticalDistribution> fitDistributions, out double d)
        {
            List<(double, IStatisticalDistribution)> distributionMapping = new(fitDistributions.Count());

            var sortedData = data.OrderBy(x => x).ToArray();

            foreach (var distribution in fitDistributions)
            {
                // This overload does not skip null candidates.
                distributionMapping.Add((ComputeKolmogorovSmirnovD(sortedData, distribution), distribution));
            }

            // First throws InvalidOperationException when there are no candidates.
            var best = distributionMapping.OrderBy(x => x.Item1).First();

            d = best.Item1;

            return best.Item2;
        }
    }
}
