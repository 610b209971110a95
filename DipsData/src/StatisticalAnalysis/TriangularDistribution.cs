/*
 * Wraps the MathNet Triangular distribution. Fitting takes the data's min and max as bounds and
 * solves mean = (min + max + mode) / 3 for the mode. Any failure is turned into a null result.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis
{
    public class TriangularDistribution : IStatisticalDistribution
    {
        private readonly Triangular _distribution;

        public string Name => "Triangular";

        public TriangularDistribution(double min, double max, double mode)
        {
            // MathNet takes lower, upper and then mode, matching the parameter order here.
            _distribution = new Triangular(min, max, mode);
        }

        public double Mean => _distribution.Mean;

        public double StandardDeviation => _distribution.StdDev;

        public double Variance => _distribution.Variance;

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

        public static TriangularDistribution? Fit((double, double)[] data)
        {
            try
            {
                double mean = StatisticsUtility.Mean(data);
                double min = StatisticsUtility.Min(data);
                double max = StatisticsUtility.Max(data);
                // For example, data 1, 2 and 6 give mean 3 and mode 9 - 1 - 6 = 2. Data 1, 1, 1
                // and 10 give a mode of -1.25, below the minimum. If the constructor rejects that,
                // null is returned.
                double mode = (3 * mean) - min - max;
                return new TriangularDistribution(min, max, mode);
            }
            catch
            {
                return null;
            }
        }

        public static TriangularDistribution? Fit(double[] data)
        {
            try
            {
                double mean = StatisticsUtility.Mean(data);
                double min = StatisticsUtility.Min(data);
                double max = StatisticsUtility.Max(data);
                // Same derivation with equal weights. Empty data makes every statistic NaN.
                double mode = (3 * mean) - min - max;
                return new TriangularDistribution(min, max, mode);
            }
            catch
            {
                return null;
            }
        }
    }
}
