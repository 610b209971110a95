using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MathNet.Numerics.Distributions;

namespace LORRAVIA
{
    /// <summary>
    /// Summary statistics of a set of samples, and the fitting of a distribution to them.
    /// </summary>
    public class Statistics
    {
        private readonly bool _sampleStdDev;
        private readonly bool _skipNonFinite;
        private readonly int _maxFitSamples;
        private readonly List<double> _data = new List<double>();

        /// <param name="sample_std_dev">Divide by n-1 (sample) rather than n (population).</param>
        /// <param name="skip_non_finite">Leave NaN and infinite samples out.</param>
        /// <param name="max_fit_samples">At most this many evenly spaced order statistics are
        /// compared when the distributions are ranked.</param>
        public Statistics(bool sample_std_dev, bool skip_non_finite, int max_fit_samples)
        {
            _sampleStdDev = sample_std_dev;
            _skipNonFinite = skip_non_finite;
            _maxFitSamples = Math.Max(2, max_fit_samples);
        }

        public void add_data(IEnumerable<double> data)
        {
            _data.AddRange(_skipNonFinite ? data.Where(double.IsFinite) : data);
        }

        public double get_mean() => _data.Count == 0 ? double.NaN : _data.Average();

        public double get_std_dev()
        {
            int n = _data.Count;
            int dof = _sampleStdDev ? n - 1 : n;
            if (dof <= 0)
            {
                return n == 1 ? 0 : double.NaN;
            }
            double mean = get_mean();
            return Math.Sqrt(_data.Sum(d => (d - mean) * (d - mean)) / dof);
        }

        public double get_min() => _data.Count == 0 ? double.NaN : _data.Min();

        public double get_max() => _data.Count == 0 ? double.NaN : _data.Max();

        public static string get_formatted_string(double value, string displayFormat) =>
            value.ToString(displayFormat, CultureInfo.CurrentCulture);

        /// <summary>
        /// Whether the distribution takes a standard deviation besides its mean and bounds.
        /// Uniform and triangular are set by their bounds (and mean), exponential by its mean.
        /// </summary>
        public static bool has_std_dev(StatsDistributionType type) => type switch
        {
            StatsDistributionType.Normal => true,
            StatsDistributionType.Beta => true,
            StatsDistributionType.Lognormal => true,
            StatsDistributionType.Gamma => true,
            _ => false
        };

        /// <summary>
        /// Sets the mean, standard deviation and bounds of fit_dist from the data. When
        /// selectedDistributions marks any type, the one of them that fits the data best
        /// (smallest Kolmogorov-Smirnov distance) becomes fit_dist's type; otherwise its own type
        /// is kept. Does nothing without data.
        /// </summary>
        public void fit_distribution_to_data(ref StatsDistribution fit_dist, Dictionary<StatsDistributionType, bool> selectedDistributions = null)
        {
            if (_data.Count == 0)
            {
                return;
            }
            double mean = get_mean();
            double sd = get_std_dev();
            double min = get_min();
            double max = get_max();

            var candidates = selectedDistributions?.Where(kv => kv.Value).Select(kv => kv.Key).ToList();
            if (candidates != null && candidates.Count > 0)
            {
                var sorted = _data.OrderBy(d => d).ToList();
                StatsDistributionType best = fit_dist.dist;
                double bestDistance = double.PositiveInfinity;
                foreach (var type in candidates)
                {
                    var cdf = CreateCdf(type, mean, sd, min, max);
                    if (cdf == null)
                    {
                        continue;
                    }
                    double distance = KolmogorovSmirnovDistance(sorted, cdf);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = type;
                    }
                }
                fit_dist.dist = best;
            }

            fit_dist.mean = mean;
            fit_dist.stdv = has_std_dev(fit_dist.dist) ? sd : 0;
            fit_dist.set_relative_min(mean - min);
            fit_dist.set_relative_max(max - mean);
        }

        private double KolmogorovSmirnovDistance(List<double> sorted, Func<double, double> cdf)
        {
            int n = sorted.Count;
            int step = Math.Max(1, n / _maxFitSamples);
            double distance = 0;
            for (int i = 0; i < n; i += step)
            {
                double f = cdf(sorted[i]);
                if (double.IsNaN(f))
                {
                    return double.PositiveInfinity;
                }
                distance = Math.Max(distance, Math.Max(Math.Abs(f - (double)i / n), Math.Abs((double)(i + 1) / n - f)));
            }
            return distance;
        }

        /// <summary>
        /// The distribution's CDF with its parameters from the data's moments and bounds, or null
        /// when the data cannot have come from it (for example negative data for lognormal).
        /// </summary>
        private static Func<double, double> CreateCdf(StatsDistributionType type, double mean, double sd, double min, double max)
        {
            double variance = sd * sd;
            switch (type)
            {
                case StatsDistributionType.Normal:
                    if (!(sd > 0)) return null;
                    return x => Normal.CDF(mean, sd, x);
                case StatsDistributionType.Uniform:
                    if (!(max > min)) return null;
                    return x => ContinuousUniform.CDF(min, max, x);
                case StatsDistributionType.Triangular:
                {
                    if (!(max > min)) return null;
                    double mode = Math.Clamp(3 * mean - min - max, min, max);
                    return x => Triangular.CDF(min, max, mode, x);
                }
                case StatsDistributionType.Exponential:
                    if (!(mean > 0) || min < 0) return null;
                    return x => Exponential.CDF(1 / mean, x);
                case StatsDistributionType.Lognormal:
                {
                    if (!(mean > 0) || !(sd > 0) || min <= 0) return null;
                    double sigma2 = Math.Log(1 + variance / (mean * mean));
                    double mu = Math.Log(mean) - sigma2 / 2;
                    return x => LogNormal.CDF(mu, Math.Sqrt(sigma2), x);
                }
                case StatsDistributionType.Gamma:
                    if (!(mean > 0) || !(sd > 0) || min < 0) return null;
                    return x => Gamma.CDF(mean * mean / variance, mean / variance, x);
                case StatsDistributionType.Beta:
                {
                    // Beta over the data's own bounds, shaped by the scaled mean and variance.
                    if (!(max > min) || !(sd > 0)) return null;
                    double range = max - min;
                    double m = (mean - min) / range;
                    double v = variance / (range * range);
                    double common = m * (1 - m) / v - 1;
                    if (!(common > 0)) return null;
                    return x => Beta.CDF(m * common, (1 - m) * common, Math.Clamp((x - min) / range, 0, 1));
                }
                default:
                    return null;
            }
        }
    }
}
