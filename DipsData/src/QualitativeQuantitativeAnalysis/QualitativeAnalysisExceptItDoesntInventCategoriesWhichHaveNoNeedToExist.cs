using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.BinningStrategy;

namespace DipsData.QualitativeQuantitativeAnalysis;

public class QualitativeAnalysisExceptItDoesntInventCategoriesWhichHaveNoNeedToExist<T>
{
    private readonly FlexBinningStrategy<T, int> _flexBinningStrategy;
    public QualitativeAnalysisExceptItDoesntInventCategoriesWhichHaveNoNeedToExist(IList<T> categories)
    {
        // Categories must be unique, or ToDictionary throws; there is no catch-all bin in this
        // variant.
        Dictionary<T, int> category2BinIndex = Enumerable.Range(0, categories.Count)
            .ToDictionary(i => categories[i], i => i);

        _flexBinningStrategy = new FlexBinningStrategy<T, int>(
           getBinFunc(category2BinIndex),
           getBinValueFunc(categories),
           getAllBinsFunc(categories),
           getBinCountFunc(categories)
        );
    }

    /// <summary>
    /// Values outside the category list make the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    private Func<T, int> getBinFunc(IDictionary<T, int> category2BinIndex)
    {
        // NOTE this will bomb if you send it something which isn't in the dictionary of possible categories
        return val => category2BinIndex[val];
    }

    private Func<int, T> getBinValueFunc(IList<T> categories)
    {
        return bin => categories[bin];
    }

    private Func<IEnumerable<int>> getAllBinsFunc(IList<T> categories)
    {
        // Exactly one bin per category, so bin count equals the category list length.
        return () => Enumerable.Range(0, categories.Count);
    }

    private Func<int> getBinCountFunc(IList<T> categories)
    {
        return () => categories.Count;
    }

    /// <summary>
    /// Each pole appears once, with the distinct categories recorded against it.
    /// </summary>
    public IEnumerable<(TrendPlunge pole, IEnumerable<T> categories)> GetQualitativePoleBearings(
        IEnumerable<(TrendPlunge pole, T categoryValue)> poleList)
    {
        // Used for pole plot, which just plots all points and applies density function, so don't care about bins
        return poleList
            .GroupBy(p => p.pole, p => p.categoryValue)
            .Select(bin => (bin.Key, bin.Select(x => _flexBinningStrategy.GetBinValue(_flexBinningStrategy.GetBin(x))).Distinct()));
    }

    public IList<(T, double)> GetQualitativeQuantities(IEnumerable<(T, double)> dataSet)
    {
        // Used for orientation counts plots, essentially a histogram
        IList<double> bins = BinAggregateHelper.BuildBins(dataSet, _flexBinningStrategy, 0, (a, b) => a + b);
        return BinAggregateHelper.GetXYData(bins, _flexBinningStrategy);
    }
}
