/*
 * Models a gamma distribution given by shape and scale, built on MathNet's Gamma, which takes
 * shape and rate. As in the exponential wrapper, CDF and density return 0 for negative x, and
 * Minimum and Maximum are stored, with a supplied min clamped to 0. Fit estimates shape and scale
 * by the method of moments from the mean and variance, and returns null when IsDoubleValid rejects
 * either value or when any step throws.
 */
using MathNet.Numerics.Distributions;

namespace DipsData.StatisticalAnalysis;

public class GammaDistribution : IStatisticalDistribution
{
    private readonly Gamma _distribution;
    //k is shape, theta is scale
    //DotNetNumerics/Gamma uses a different parameterization.

    public string Name => "Gamma";

    public GammaDistribution(double shape, double scale)
    {
        // The scale is inverted into the library's rate, so scale 2 becomes rate 0.5. A scale of 0
        // would produce an infinite rate.
        _distribution = new Gamma(shape, 1 / scale);

        Minimum = _distribution.Minimum;
        Maximum = _distribution.Maximum;
    }

    public GammaDistribution(double shape, double scale, double min, double max)
    {
        _distribution = new Gamma(shape, 1 / scale);

        // The clamped bounds are reported only; CDF and density ignore them.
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
        // The argument is passed through unchanged.
        return _distribution.InverseCumulativeDistribution(x);
    }

    public static GammaDistribution? Fit((double, double)[] data)
    {
        try
        {
            var mean = StatisticsUtility.Mean(data);
            var variance = StatisticsUtility.Variance(data);

            if (!StatisticsUtility.IsDoubleValid(mean) || !StatisticsUtility.IsDoubleValid(variance))
            {
                return null;
            }

            // Solves mean = shape·scale and variance = shape·scale². For example, mean 6 and
            // variance 12 give shape 3 and scale 2. Zero variance yields an infinite shape,
            // because the validity check runs before these divisions.
            var shape = mean * mean / variance;
            var scale = variance / mean;

            return new GammaDistribution(shape, scale);
        }
        catch
        {
            return null;
        }
    }

    public static GammaDistribution? Fit(double[] data)
    {
        try
        {
            var mean = StatisticsUtility.Mean(data);
            // Takes the same steps as the weighted overload, on plain values.
            var variance = StatisticsUtility.Variance(data);

            if (!StatisticsUtility.IsDoubleValid(mean) || !StatisticsUtility.IsDoubleValid(variance))
            {
                return null;
            }

            var shape = mean * mean / variance;
            var scale = variance / mean;

            return new GammaDistribution(shape, scale);
        }
        catch
        {
            return null;
        }
    }
}
