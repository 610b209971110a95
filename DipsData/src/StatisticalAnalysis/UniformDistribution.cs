/*
 * Wraps the MathNet ContinuousUniform distribution. Fitting uses only the smallest and largest
 * observed values. If the constructor rejects the bounds, Fit returns null.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis
{
    public class UniformDistribution : IStatisticalDistribution
    {
        private readonly ContinuousUniform _distribution;

        public string Name => "Uniform";

        public UniformDistribution(double min, double max)
        {
            _distribution = new ContinuousUniform(min, max);
        }

        public double Mean => _distribution.Mean;

        public double StandardDeviation => _distribution.StdDev;

        public double Variance => _distribution.Variance;

        /// <summary>
        /// The bounds are finite, so Sampling.GetSamples draws between them.
        /// </summary>
        public double Minimum => _distribution.Minimum;

        public double Maximum => _distribution.Maximum;

        public double CumulativeDensityFunction(double x)
        {
            return _distribution.CumulativeDistribution(x);
        }

        public double ProbabilityDensityFunction(double x)
        {
            return _distribution.Density(x);
        }

        public double InverseCumulativeDensityFunction(double x)
        {
            return _distribution.InverseCumulativeDistribution(x);
        }

        public static UniformDistribution? Fit((double, double)[] data)
        {
            try
            {
                // Weights are ignored, and only the values set the bounds. Empty data gives NaN
                // bounds.
                double min = StatisticsUtility.Min(data);
                double max = StatisticsUtility.Max(data);
                return new UniformDistribution(min, max);
            }
            catch
            {
                return null;
            }
        }

        public static UniformDistribution? Fit(double[] data)
        {
            try
            {
                double min = StatisticsUtility.Min(data);
                double max = StatisticsUtility.Max(data);
                // Identical data gives equal bounds, and the outcome then rests on the constructor
                // and the catch.
                return new UniformDistribution(min, max);
            }
            catch
            {
                return null;
            }
        }
    }
}
