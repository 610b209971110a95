/*
 * Wraps the MathNet Normal distribution behind IStatisticalDistribution. Fitting uses the data's
 * mean and sample standard deviation directly, weighted for pair input. A parameter set the
 * constructor rejects ends in null rather than an exception.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis
{
    public class NormalDistribution: IStatisticalDistribution
    {
        private readonly Normal _distribution;

        public string Name => "Normal";

        public NormalDistribution(double mean, double std)
        {
            _distribution = new Normal(mean, std);
            // MathNet's normal support is unbounded, so Sampling.GetSamples takes the unbounded
            // path for this constructor.
            Minimum = _distribution.Minimum;
            Maximum = _distribution.Maximum;
        }

        public NormalDistribution(double mean, double std, double min, double max)
        {
            _distribution = new Normal(mean, std);
            // Bounds are stored as given without checks. When both are finite, Sampling draws only
            // between them.
            Minimum = min;
            Maximum = max;
        }

        public double Mean => _distribution.Mean;

        public double StandardDeviation => _distribution.StdDev;

        public double Variance => _distribution.Variance;

        public double Minimum { get; }

        public double Maximum { get; }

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

        /// <summary>
        /// The weighted mean and standard deviation come from StatisticsUtility. For example, (1,
        /// 1) and (3, 1) give mean 2 and standard deviation √2.
        /// </summary>
        public static NormalDistribution? Fit((double, double)[] data)
        {
            try
            {
                double mean = StatisticsUtility.Mean(data);
                double std = StatisticsUtility.StandardDeviation(data);
                // NaN statistics from empty or single-point data are not checked here; the outcome
                // rests on the constructor and the catch.
                return new NormalDistribution(mean, std);
            }
            catch
            {
                return null;
            }
        }


        public static NormalDistribution? Fit(double[] data)
        {
            try
            {
                double mean = StatisticsUtility.Mean(data);
                double std = StatisticsUtility.StandardDeviation(data);
                return new NormalDistribution(mean, std);
            }
            catch
            {
                return null;
            }
        }
    }
}
