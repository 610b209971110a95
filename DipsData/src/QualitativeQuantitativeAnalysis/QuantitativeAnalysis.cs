/*
 * Sorts optional numbers into a fixed min-to-max histogram, linear or logarithmic. Three extra
 * bins follow the histogram bins, for no value, below min and above max. A flexible strategy wraps
 * the histogram strategy to add these extra bins, and both pole tagging and per-bin totals go
 * through it. The extra bins have no bin value and no range.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.BinningStrategy;

namespace DipsData.QualitativeQuantitativeAnalysis;

public class QuantitativeAnalysis
{
    private readonly HistogramBinningStrategy _histogramBinningStrategy;
    private readonly FlexBinningStrategy<Maybe<double>, int> _flexBinningStrategy;
    private readonly bool _logarithmic;
    public QuantitativeAnalysis(double min, double max, int numBins, bool logarithmic)
    {
        _logarithmic = logarithmic;
        // With numBins = 10, the extra bins are 10 for no value, 11 for below min and 12 for above
        // max.
        NoValueBin = numBins;
        LessThanMinBin = numBins + 1;
        GreaterThanMaxBin = numBins + 2;

        _histogramBinningStrategy = new HistogramBinningStrategy(min, max, numBins, logarithmic);

        _flexBinningStrategy = new FlexBinningStrategy<Maybe<double>, int>(
           getBinFunc(_histogramBinningStrategy, min, max),
           getBinValueFunc(_histogramBinningStrategy),
           getAllBinsFunc(_histogramBinningStrategy),
           getBinCountFunc(_histogramBinningStrategy)
        );
    }

    private Func<Maybe<double>, int> getBinFunc(HistogramBinningStrategy histogramBinningStrategy, double min, double max)
    {
        return val =>
        {
            // Checked in this order, so a missing value never reaches the comparisons; a value
            // equal to min or max goes to the histogram.
            if (val.HasNoValue)
                return NoValueBin;
            if (val.Value < min)
                return LessThanMinBin;
            if (val.Value > max)
                return GreaterThanMaxBin;
            return histogramBinningStrategy.GetBin(val.Value);
        };
    }

    private Func<int, Maybe<double>> getBinValueFunc(HistogramBinningStrategy histogramBinningStrategy)
    {
        // Any bin number at or past the histogram's count, which covers the three extra bins, has
        // no value.
        return bin =>
        {
            // Check the requested bin is within the histogram range
            if (bin >= histogramBinningStrategy.GetBinCount())
                // We are a bin we don't know about;  no value
                return Maybe<double>.None;
            else
                return histogramBinningStrategy.GetBinValue(bin);
        };
    }

    private Func<IEnumerable<int>> getAllBinsFunc(HistogramBinningStrategy histogramBinningStrategy)
    {
        // Extra bins are appended after the histogram bins, in the same order as their numbers.
        return () => histogramBinningStrategy.GetAllBins()
            .Append(NoValueBin)
            .Append(LessThanMinBin)
            .Append(GreaterThanMaxBin);
    }

    private Func<int> getBinCountFunc(HistogramBinningStrategy histogramBinningStrategy)
    {
        return () => histogramBinningStrategy.GetBinCount() + 3;
    }

    public readonly int NoValueBin;
    public readonly int LessThanMinBin;
    public readonly int GreaterThanMaxBin;

    /// <summary>
    /// Entries with no value are dropped first; values outside min and max still land in an extra
    /// bin, whose value comes back as None.
    /// </summary>
    public IEnumerable<(TrendPlunge pole, IEnumerable<Maybe<double>> quantity)> GetQuantitativePoleBearings(
        IEnumerable<(TrendPlunge pole, Maybe<double> noValue)> poleList)
    {
        // Used for pole plot, which just plots all points and applies density function, so don't care about bins
        return poleList
            .Where(p => p.noValue.HasValue)
            .GroupBy(p => p.pole, p => p.noValue)
            .Select(bin => (bin.Key, bin.Select(x => _flexBinningStrategy.GetBinValue(_flexBinningStrategy.GetBin(x))).Distinct()));
    }

    public IList<(Maybe<double>, double)> GetQuantitativeQuantities(IEnumerable<(Maybe<double>, double)> dataSet)
    {
        IList<double> bins = BinAggregateHelper.BuildBins(dataSet.Select(x => ((Maybe<double>)x.Item1, x.Item2)), _flexBinningStrategy, 0, (a, b) => a + b);
        return BinAggregateHelper.GetXYData(bins, _flexBinningStrategy);
    }

    public IList<(ValueTuple<double, double>?, double)> GetQuantitativeQuantitiesWithRanges(IEnumerable<(Maybe<double>, double)> dataSet)
    {
        // Bins are summed as in GetQuantitativeQuantities; each total is then paired with its
        // value range instead of a single bin value.
        IList<double> bins = BinAggregateHelper.BuildBins(dataSet.Select(x => ((Maybe<double>)x.Item1, x.Item2)), _flexBinningStrategy, 0, (a, b) => a + b);

        List<(ValueTuple<double, double>?, double)> result = new List<(ValueTuple<double, double>?, double)>();
        foreach (var binNumber in _flexBinningStrategy.GetAllBins())
        {
            // The bin number is used directly as an index into the totals list.
            double value = bins[binNumber];

            // Only histogram bins have a range; the three extra bins get null.
            if (binNumber < _histogramBinningStrategy.GetBinCount())
            {
                var range = _histogramBinningStrategy.GetBinRange(binNumber);
                // In logarithmic mode the bounds are given as base-10 exponents, so a range of 10
                // to 100 is reported as 1 to 2.
                double min = _logarithmic ? Math.Log10(range.Item1) : range.Item1;
                double max = _logarithmic ? Math.Log10(range.Item2) : range.Item2;
                result.Add((new ValueTuple<double, double>(min, max), value));
            }
            else
            {
                result.Add((null, value));
            }
        }
        return result;
    }
}
