/*
 * Bins optional text categories by their position in the given list, with one extra Other bin for
 * anything not listed. These bins are used both to tag pole orientations and to total values per
 * category.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.BinningStrategy;

namespace DipsData.QualitativeQuantitativeAnalysis;

public class QualitativeAnalysis
{
    private readonly FlexBinningStrategy<Maybe<string>, int> _flexBinningStrategy;
    public QualitativeAnalysis(IList<Maybe<string>> categories)
    {
        // The Other bin sits just past the last category: for categories A and B, A is 0, B is 1
        // and Other is 2.
        OtherBin = categories.Count;

        // ToDictionary throws if the list holds the same category twice.
        Dictionary<Maybe<string>, int> category2BinIndex = Enumerable.Range(0, categories.Count)
            .ToDictionary(i => categories[i], i => i);

        _flexBinningStrategy = new FlexBinningStrategy<Maybe<string>, int>(
           getBinFunc(category2BinIndex),
           getBinValueFunc(categories),
           getAllBinsFunc(categories),
           getBinCountFunc(categories)
        );
    }

    private Func<Maybe<string>, int> getBinFunc(IDictionary<Maybe<string>, int> category2BinIndex)
    {
        return val =>
        {
            // Try to match the value to a bin and return its index; return other bin if no matching bin found
            return category2BinIndex.TryGetValue(val, out int index) ? index : OtherBin;
        };
    }

    private Func<int, Maybe<string>> getBinValueFunc(IList<Maybe<string>> categories)
    {
        return bin =>
        {
            // The Other bin reports the literal label Other rather than a category from the list.
            return bin == OtherBin ? "Other" : categories[bin];
        };
    }

    private Func<IEnumerable<int>> getAllBinsFunc(IList<Maybe<string>> categories)
    {
        // Includes the Other bin, hence Count + 1 here and in the bin count.
        return () => Enumerable.Range(0, categories.Count + 1);
    }

    private Func<int> getBinCountFunc(IList<Maybe<string>> categories)
    {
        return () => categories.Count + 1;
    }

    public readonly int OtherBin;

    /// <summary>
    /// Groups entries by pole, then maps each value to its bin and back, so unlisted categories
    /// become Other before duplicates are removed for that pole.
    /// </summary>
    public IEnumerable<(TrendPlunge pole, IEnumerable<Maybe<string>> categories)> GetQualitativePoleBearings(
        IEnumerable<(TrendPlunge pole, Maybe<string> categoryValue)> poleList)
    {
        // Used for pole plot, which just plots all points and applies density function, so don't care about bins
        return poleList
            .GroupBy(p => p.pole, p => p.categoryValue)
            .Select(bin => (bin.Key, bin.Select(x => _flexBinningStrategy.GetBinValue(_flexBinningStrategy.GetBin(x))).Distinct()));
    }

    /// <summary>
    /// Values falling in the same bin are added together, starting from 0.
    /// </summary>
    public IList<(Maybe<string>, double)> GetQualitativeQuantities(IEnumerable<(Maybe<string>, double)> dataSet)
    {
        // Used for orientation counts plots, essentially a histogram
        IList<double> bins = BinAggregateHelper.BuildBins(dataSet, _flexBinningStrategy, 0, (a, b) => a + b);
        return BinAggregateHelper.GetXYData(bins, _flexBinningStrategy);
    }
}
