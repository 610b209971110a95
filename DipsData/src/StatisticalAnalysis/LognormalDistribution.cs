/*
 * Wraps the MathNet LogNormal distribution behind IStatisticalDistribution and returns 0 density
 * and probability for non-positive x. Fitting takes logs of the data, then uses their mean and
 * sample standard deviation as mu and sigma. Fit returns null rather than throwing when the fit is
 * undefined.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis
{
    public class LognormalDistribution : IStatisticalDistribution
    {
        private readonly LogNormal _distribution;

        public string Name => "Lognormal";

        public LognormalDistribution(double mu, double sigma)
        {
            _distribution = new LogNormal(mu, sigma);
            // Bounds come from MathNet, so sampling uses the distribution's own support.
            Minimum = _distribution.Minimum;
            Maximum = _distribution.Maximum;
        }

        public LognormalDistribution(double mu, double sigma, double min, double max)
        {
            _distribution = new LogNormal(mu, sigma);
            // A negative lower bound is raised to 0, since lognormal values are positive.
            Minimum = Math.Max(min, 0); //can't be negative length
            Maximum = max;
        }

        public double Mean => _distribution.Mean;
        public double StandardDeviation => _distribution.StdDev;
        public double Variance => _distribution.Variance;
        public double Minimum { get; }
        public double Maximum { get; }
        public double CumulativeDensityFunction(double x)
        {
            // Non-positive x returns 0 without calling MathNet.
            if (x <= 0) return 0;
            return _distribution.CumulativeDistribution(x);
        }
        public double ProbabilityDensityFunction(double x)
        {
            if (x <= 0) return 0;
            return _distribution.Density(x);
        }
        public double InverseCumulativeDensityFunction(double x)
        {
            // No guard is applied here; x is a probability expected in [0, 1].
            return _distribution.InverseCumulativeDistribution(x);
        }

        /// <summary>
        /// Weights are kept and only the values are logged. A value of 0 logs to negative infinity
        /// and a negative value to NaN, so the mean fails IsDoubleValid and null is returned.
        /// </summary>
        public static LognormalDistribution? Fit((double, double)[] data)
        {
            try
            {
                (double, double)[] logData = data.Select(x => (Math.Log(x.Item1), x.Item2)).ToArray();
                double mean = StatisticsUtility.Mean(logData);
                // A single value or degenerate weights make the standard deviation NaN, which also
                // leads to null.
                double std = StatisticsUtility.StandardDeviation(logData);

                if (!StatisticsUtility.IsDoubleValid(mean) || !StatisticsUtility.IsDoubleValid(std))
                {
                    return null;
                }

                // For example, unweighted data 1, e and e² log to 0, 1 and 2, giving mu 1 and
                // sigma 1.
                return new LognormalDistribution(mean, std);
            }
            catch
            {
                return null;
            }
        }

        public static LognormalDistribution? Fit(double[] data)
        {
            try
            {
                double[] logData = data.Select(x => Math.Log(x)).ToArray();
                double mean = StatisticsUtility.Mean(logData);
                double std = StatisticsUtility.StandardDeviation(logData);

                if (!StatisticsUtility.IsDoubleValid(mean) || !StatisticsUtility.IsDoubleValid(std))
                {
                    return null;
                }

                return new LognormalDistribution(mean, std);
            }
            catch
            {
                return null;
            }
        }

    }
}
