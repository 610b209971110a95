/*
 * Each wrapper builds an analysis object from its settings and returns that object's quantities
 * for a list of (item, count) pairs. The two qualitative forms take the category list directly.
 * The two quantitative forms pass Min, Max, NumBins and Logarithmic to QuantitativeAnalysis, and
 * differ only in whether each result is keyed by an item or by a nullable (min, max) range.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;
using DipsData.QualitativeQuantitativeAnalysis;

namespace DipsComputeFlow.Chart;

public static class ComputeQualitativeQuantitativeAnalysis
{
    public static IEnumerable<(Maybe<string> item, double count)> ComputeQualitativeAnalysisResults(
        IEnumerable<(Maybe<string> item, double count)> inputList, List<Maybe<string>> settings)
    {
        var qualitative = new QualitativeAnalysis(settings);

        return qualitative.GetQualitativeQuantities(inputList);
    }
    
    /// <summary>
    /// Same as above, but for any item type, using
    /// QualitativeAnalysisExceptItDoesntInventCategoriesWhichHaveNoNeedToExist&lt;T&gt; in place of
    /// QualitativeAnalysis.
    /// </summary>
    public static IEnumerable<(T item, double count)> ComputeQualitativeAnalysisResultsGeneric<T>(
        IEnumerable<(T item, double count)> inputList, List<T> settings)
    {
        var qualitative = new QualitativeAnalysisExceptItDoesntInventCategoriesWhichHaveNoNeedToExist<T>(settings);

        return qualitative.GetQualitativeQuantities(inputList);
    }

    public static IEnumerable<(Maybe<double> item, double count)> ComputeQuantitativeAnalysisResults(
        IEnumerable<(Maybe<double> item, double count)> inputList, QuantitativeAnalysisSettings settings)
    {
        var quantitative = new QuantitativeAnalysis(settings.Min, settings.Max, settings.NumBins, settings.Logarithmic);

        return quantitative.GetQuantitativeQuantities(inputList);
    }

    public static IEnumerable<((double min, double max)?, double)> ComputeQuantitativeAnalysisResultsWithRanges(
        IEnumerable<(Maybe<double> item, double count)> inputList, QuantitativeAnalysisSettings settings)
    {
        var quantitative = new QuantitativeAnalysis(settings.Min, settings.Max, settings.NumBins, settings.Logarithmic);

        return quantitative.GetQuantitativeQuantitiesWithRanges(inputList);
    }
}
