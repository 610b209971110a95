/*
 * Builds symbolic-plot data from bearings tagged with a qualitative label or a quantitative value.
 * The qualitative method hands the label list to a QualitativeAnalysis. The quantitative one
 * passes the range, bin count and logarithmic flag to a QuantitativeAnalysis. Each returns that
 * analysis's result for the input bearings.
 */
using System.Collections.Generic;
using System.Linq;
using DipsComputeFlow.Chart;
using DipsData.BearingData;
using DipsData.QualitativeQuantitativeAnalysis;
using CSharpFunctionalExtensions;

namespace DipsComputeFlow.Stereonet;

public static class ComputeSymbolicPlot
{
    public static IEnumerable<(TrendPlunge, IEnumerable<Maybe<string>>)> GetQualitativeSymbolicPlotResults(
        IEnumerable<(TrendPlunge, Maybe<string>)> inputBearings, List<Maybe<string>> settings)
    {
        // ToList gives the analysis its own copy of the label list.
        QualitativeAnalysis qualitativeAnalysis = new(settings.ToList());
        return qualitativeAnalysis.GetQualitativePoleBearings(inputBearings);
    }

    public static IEnumerable<(TrendPlunge, IEnumerable<Maybe<double>>)> GetQuantitativeSymbolicPlotResults(
        IEnumerable<(TrendPlunge, Maybe<double>)> inputBearings, QuantitativeAnalysisSettings settings)
    {
        QuantitativeAnalysis quantitativeAnalysis = new(settings.Min, settings.Max, settings.NumBins,
            settings.Logarithmic);
        return quantitativeAnalysis.GetQuantitativePoleBearings(inputBearings);
    }
}
