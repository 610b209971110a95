/*
 * Models an exponential distribution with the given rate by wrapping MathNet's Exponential. CDF
 * and density return 0 for negative x, and every other value comes from the library. Minimum and
 * Maximum are stored separately, either copied from the library or supplied by the caller. Fit
 * sets the rate to the reciprocal of the mean and returns null when IsDoubleValid rejects the mean
 * or the rate, or when anything throws.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis;

public class ExponentialDistribution : IStatisticalDistribution
{
    private readonly Exponential _distribution;

    public string Name => "Exponential";

    public ExponentialDistribution(double rate)
    {
        _distribution = new Exponential(rate);

        Minimum = _distribution.Minimum;
        Maximum = _distribution.Maximum;
    }

    public ExponentialDistribution(double rate, double min, double max)
    {
        _distribution = new Exponential(rate);

        // An exponential has no support below zero, so a supplied min of −5 is stored as 0. These
        // bounds are only reported and do not change the CDF or the density.
        Minimum = Math.Max(min, 0);
        Maximum = max;
    }

    public double Mean => _distribution.Mean;
    public double StandardDeviation => _distribution.StdDev;
    public double Variance => _distribution.Variance;

    public double Minimum { get; }
    public double Maximum { get; }

    public double CumulativeDensityFunction(double x)
    {
        // Returns 0 to the left of the support without calling the library.
        if (x < 0)
        {
            return 0;
        }

        return _distribution.CumulativeDistribution(x);
    }

    public double ProbabilityDensityFunction(double x)
    {
        if (x < 0)
        {
            return 0;
        }

        return _distribution.Density(x);
    }

    public double InverseCumulativeDensityFunction(double x)
    {
        // The argument goes to the library unchanged, with no clamping to the stored Minimum or
        // Maximum.
        return _distribution.InverseCumulativeDistribution(x);
    }

    public static ExponentialDistribution? Fit((double, double)[] data)
    {
        try
        {
            var mean = StatisticsUtility.Mean(data);
            // A mean of 4 gives rate 0.25, and a zero mean gives an infinite rate. Both values are
            // passed through IsDoubleValid before construction.
            var rate = 1 / mean;

            if (!StatisticsUtility.IsDoubleValid(mean) || !StatisticsUtility.IsDoubleValid(rate))
            {
                return null;
            }

            return new ExponentialDistribution(rate);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Takes the same steps as the weighted overload, on plain values.
    /// </summary>
    public static ExponentialDistribution? Fit(double[] data)
    {
        try
        {
            var mean = StatisticsUtility.Mean(data);
            var rate = 1 / mean;

            if (!StatisticsUtility.IsDoubleValid(mean) || !StatisticsUtility.IsDoubleValid(rate))
            {
                return null;
            }

            return new ExponentialDistribution(rate);
        }
        catch
        {
            return null;
        }
    }
}
