/*
 * Holds, for one DFN set, the shared random source and the size, elongation and rotation
 * distributions, built once from the set's options. Each Sample method returns the option's mean
 * when no distribution was built. Otherwise it draws by inverse transform between the option's
 * minimum and maximum, using the shared Random. Size can use several distribution families;
 * elongation and rotation are random only when set to Uniform.
 */
using DipsAPI;
using DipsData.StatisticalAnalysis;

namespace DipsProject;

public class DFNSampler
{
    /// <summary>
    /// Shared with the other samplers and with the location and orientation draws in
    /// DfnFractureSampling, so every use advances the same sequence.
    /// </summary>
    public readonly Random Random;
    /// <summary>
    /// Null means the value is constant and the mean is returned instead.
    /// </summary>
    private IStatisticalDistribution? _sizeDistributionOrNull;
    private IStatisticalDistribution? _elongationDistributionOrNull;
    private IStatisticalDistribution? _rotationDistributionOrNull;

    public DFNSampler(Random random, DFNSetBaecherOptions options)
    {
        Random = random;
        InitializeDistributions(options);
    }

    /// <summary>
    /// The options passed here supply the mean and bounds at sampling time, while the distribution
    /// itself was fixed from the options given to the constructor.
    /// </summary>
    public double SizeDistributionSample(DFNSetBaecherOptions options)
    {
        if (_sizeDistributionOrNull == null)
        {
            return options.Size.Mean;
        }

        return Sampling.SampleInverseTransform(_sizeDistributionOrNull, options.Size.Minimum, options.Size.Maximum, Random);
    }

    public double ElongationDistributionSample(DFNSetBaecherOptions options)
    {
        if (_elongationDistributionOrNull == null)
        {
            return options.Shape.Elongation.Mean;
        }

        return Sampling.SampleInverseTransform(_elongationDistributionOrNull, options.Shape.Elongation.Minimum, options.Shape.Elongation.Maximum, Random);
    }

    public double RotationDistributionSample(DFNSetBaecherOptions options)
    {
        if (_rotationDistributionOrNull == null)
        {
            return options.Shape.Rotation.MeanDeg;
        }

        return Sampling.SampleInverseTransform(_rotationDistributionOrNull, options.Shape.Rotation.MinimumDeg, options.Shape.Rotation.MaximumDeg, Random);
    }

    /// <summary>
    /// Runs once, from the constructor, so the stored distributions do not follow later changes to
    /// the options.
    /// </summary>
    private void InitializeDistributions(DFNSetBaecherOptions options)
    {
        var size = options.Size;
        var elongation = options.Shape.Elongation;
        var rotation = options.Shape.Rotation;

        // --- Size distribution -----------------------------------------
        switch (size.Distribution)
        {
            // Constant, any value not listed, and a Beta with zero or negative span all leave the
            // size at its mean.
            case SizeDistribution.Constant:
                _sizeDistributionOrNull = null;
                break;

            case SizeDistribution.Normal:
                _sizeDistributionOrNull =
                    new NormalDistribution(size.Mean, size.StandardDeviation, size.Minimum, size.Maximum);
                break;

            case SizeDistribution.Triangular:
                _sizeDistributionOrNull = new TriangularDistribution(size.Minimum, size.Maximum, size.Mean);
                break;

            case SizeDistribution.Lognormal:
                _sizeDistributionOrNull =
                    new LognormalDistribution(size.Mean, size.StandardDeviation, size.Minimum, size.Maximum);
                break;

            case SizeDistribution.Exponential:
            {
                // size.Mean is the target sample mean m, so λ = 1 / m.
                var lambda = size.Mean > 0 ? 1.0 / size.Mean : 1.0;
                // E.g. a mean of 4 gives λ = 0.25; a zero or negative mean falls back to λ = 1.
                _sizeDistributionOrNull = new ExponentialDistribution(lambda, size.Minimum, size.Maximum);
                break;
            }

            case SizeDistribution.Gamma:
            {
                // size.Mean is the target sample mean m, so θ = σ² / m.
                var variance = size.StandardDeviation * size.StandardDeviation;
                // Method of moments: shape k = m²/σ² and scale θ = σ²/m; e.g. m = 2 and σ = 1 give
                // k = 4 and θ = 0.5. A zero deviation falls back to k = 1 and θ = m, an
                // exponential with mean m.
                var shape = variance > 0 ? size.Mean * size.Mean / variance : 1.0;
                var scale = variance > 0 ? variance / size.Mean : size.Mean;
                _sizeDistributionOrNull = new GammaDistribution(shape, scale, size.Minimum, size.Maximum);
                break;
            }

            case SizeDistribution.Beta:
            {
                // Map size.Mean and size.StandardDeviation (target mean/std of the full sample) to
                // Beta shape parameters on [min,max] via the method of moments. The support
                // bounds are passed to the distribution so the Beta draw lands in [min,max].
                var span = size.Maximum - size.Minimum;
                if (span > 0)
                {
                    // Target mean and standard deviation expressed on the unit interval.
                    var meanUnit = (size.Mean - size.Minimum) / span;
                    var varUnit = size.StandardDeviation / span;
                    // commonFactor works out to m(m(1-m)/v² - 1), the first Beta shape parameter,
                    // and the value named alpha is the second, equal to (1-m)/m times it. varUnit
                    // is a deviation and is squared here. E.g. mean 5 and deviation 2 on [0,10]
                    // give m = 0.5, v = 0.2, and both parameters equal 2.625.
                    var commonFactor = varUnit > 0 ? meanUnit * meanUnit * (1.0 - meanUnit) / (varUnit * varUnit) - meanUnit : 1.0;
                    var alpha = commonFactor > 0 && meanUnit > 0 ? commonFactor * (1.0 - meanUnit) / meanUnit : 1.0;
                    // Both shape parameters are floored at 0.01, so neither value passed on is
                    // below 0.01.
                    _sizeDistributionOrNull = new BetaDistribution(Math.Max(0.01, commonFactor), Math.Max(0.01, alpha), size.Minimum, size.Maximum);
                }
                else
                {
                    _sizeDistributionOrNull = null; // degenerate support collapses to a constant mean
                }
                break;
            }

            default:
                _sizeDistributionOrNull = null;
                break;
        }

        // --- Elongation distribution -----------------------------------
        _elongationDistributionOrNull = elongation.Distribution == ShapeDistribution.Uniform
            ? new UniformDistribution(elongation.Minimum, elongation.Maximum)
            : null;

        // --- Rotation distribution -------------------------------------
        _rotationDistributionOrNull = rotation.Distribution == ShapeDistribution.Uniform
            ? new UniformDistribution(rotation.MinimumDeg, rotation.MaximumDeg)
            : null;
    }
}
