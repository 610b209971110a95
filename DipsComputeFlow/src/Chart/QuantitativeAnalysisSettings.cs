/*
 * Carries the four values that the quantitative wrappers hand to QuantitativeAnalysis, in Min,
 * Max, NumBins, Logarithmic order; the constructor stores them without any checks.
 */
namespace DipsComputeFlow.Chart;

public readonly struct QuantitativeAnalysisSettings
{
    public readonly double Min;
    public readonly double Max;
    public readonly int NumBins;
    public readonly bool Logarithmic;

    public QuantitativeAnalysisSettings(double min, double max, int numBins, bool logarithmic)
    {
        Min = min;
        Max = max;
        NumBins = numBins;
        Logarithmic = logarithmic;
    }
}
