namespace DipsData.StatisticalAnalysis;

/// <summary>
/// Covers a single-variable distribution. CumulativeDensityFunction maps a value x to a
/// probability, and InverseCumulativeDensityFunction maps a probability back to a value. Minimum
/// and Maximum give the bounds of the support.
/// </summary>
public interface IStatisticalDistribution {
    string Name { get; }

    double Mean { get; }

    double StandardDeviation { get; }

    double Variance { get; }

    double Minimum { get; }

    double Maximum { get; }

    /// <summary>
    /// Calculates the cumulative density
    /// </summary>
    /// <param name="x">The quartile to calculate</param>
    /// <returns>The cumulative density value</returns>
    double CumulativeDensityFunction(double x);

    /// <summary>
    /// Calculates the density at a particular point in the distribution
    /// </summary>
    /// <param name="x">The quartile to calculate the density at</param>
    /// <returns>The probability density value</returns>
    double ProbabilityDensityFunction(double x);

    /// <summary>
    /// Calculates the inverse cumulative density
    /// </summary>
    /// <param name="x">The quartile to calculate</param>
    /// <returns>The x quartile</returns>
    double InverseCumulativeDensityFunction(double x);
}
