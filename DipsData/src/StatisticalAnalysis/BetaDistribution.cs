/*
 * Models a beta distribution stretched over [min, max] by wrapping MathNet's BetaScaled. Moments,
 * bounds, density, CDF and inverse CDF all pass straight through to that instance. The two Fit
 * overloads estimate alpha and beta by the method of moments, one from (value, weight) pairs and
 * one from plain values, and return null if any step throws.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis;

public class BetaDistribution : IStatisticalDistribution
{
    private readonly BetaScaled _distribution;

    public string Name => "Beta";

    public BetaDistribution(double alpha, double beta, double min, double max)
    {
        // BetaScaled takes a location and a scale, so the scale passed is the width max - min; min
        // 2 and max 10 give location 2 and scale 8.
        _distribution = new BetaScaled(alpha, beta, min, max - min);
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

    public static BetaDistribution? Fit((double, double)[] data)
    {
        try
        {
            double min = StatisticsUtility.Min(data), max = StatisticsUtility.Max(data);
            var mean = StatisticsUtility.Mean(data);
            var sd = StatisticsUtility.StandardDeviation(data);
            var a = max - min;
            // The mean and standard deviation are rescaled to the unit interval before the moment
            // formulas are applied. For example, min 0, max 10, mean 5 and sd 2 give m 0.5 and s
            // 0.2, so alpha = 0.5·0.5·0.5/0.04 − 0.5 = 2.625 and beta = 2.625.
            var m__temp = (mean - min) / a;
            var s_ = sd / a;
            var alpha = (m__temp * m__temp * (1 - m__temp) / (s_ * s_)) - m__temp;
            var beta = alpha * (1 - m__temp) / m__temp;
            // Any exception, including one raised when the constructor rejects the computed
            // parameters, ends in a null result.
            return new BetaDistribution(alpha, beta, min, max);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Follows the same moment estimate as the weighted overload, but uses MathNet's unweighted
    /// sample mean and standard deviation.
    /// </summary>
    public static BetaDistribution? Fit(double[] data)
    {
        try
        {
            var min = data.Min();
            var max = data.Max();
            var mean = MathNet.Numerics.Statistics.Statistics.Mean(data);
            var sd = MathNet.Numerics.Statistics.Statistics.StandardDeviation(data);
            var a = max - min;
            var m = (mean - min) / a;
            var s = sd / a;
            var alpha = (m * m * (1 - m) / (s * s)) - m;
            var beta = alpha * (1 - m) / m;
            return new BetaDistribution(alpha, beta, min, max);
        }
        catch
        {
            return null;
        }
    }
}
