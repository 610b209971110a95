/*
 * Builds a histogram from (x, weight) pairs: x decides the bin and the weights are summed within
 * it, using fixed-width bins from HistogramBinningStrategy. GetHistogramXYData produces the bar
 * data that GetCumulativeXYData and GetHistogramArea then consume.
 * GetProbabilityDensityFunctionYFromX scales a fitted distribution so it can be drawn over the
 * same bars. The best-fit search passes the stored pairs to KolmogorovSmirnov.
 */
using DipsData.BinningStrategy;

namespace DipsData.StatisticalAnalysis;

public class HistogramPlot
{
    private readonly (double, double)[] _data;

    private readonly double _binSize;

    public HistogramPlot(IEnumerable<(double, double)> data, int numBins)
    {
        _data = data.ToArray();

        // An empty input falls back to 0 for both min and max, which makes the bin width 0.
        var dataMin = data.Select(x => x.Item1).DefaultIfEmpty(0).Min();
        var dataMax = data.Select(x => x.Item1).DefaultIfEmpty(0).Max();

        // Range 0 to 10 with 5 bins gives a width of 2. The area and the cumulative X shift both
        // rely on this width matching the strategy's bins.
        _binSize = (dataMax - dataMin) / numBins;
        Histogram = new HistogramBinningStrategy(dataMin, dataMax, numBins, false);
    }

    public HistogramPlot(IEnumerable<(double, double)> data, int numBins, double min, double max)
    {
        // Pairs outside [min, max] are dropped, so later sums, areas and fits see only the clipped
        // range.
        _data = data.Where(x => x.Item1 >= min && x.Item1 <= max).ToArray();

        _binSize = (max - min) / numBins;
        Histogram = new HistogramBinningStrategy(min, max, numBins, false);
    }

    public HistogramBinningStrategy Histogram { get; }

    public IList<(double X, double Y)> GetHistogramXYData(bool relativeFrequency)
    {
        //Group X values into bins.
        var groups = _data.GroupBy(
            x => Histogram.GetBin(x.Item1),
            x => x.Item2);

        //Get counts per group.
        var counts = new double[Histogram.GetBinCount()];
        foreach (var grp in groups)
        {
            // The group key is used directly as an array index, so GetBin has to return values
            // from 0 to GetBinCount() − 1. Each Y is the sum of weights in the bin, not the number
            // of items.
            counts[grp.Key] = grp.Sum();
        }

        //Now format output.
        var resultData = new List<(double, double)>(Histogram.GetBinCount());
        for (var i = 0; i < Histogram.GetBinCount(); i++)
        {
            resultData.Add((Histogram.GetBinValue(i), counts[i]));
        }

        if (relativeFrequency)
        {
            // Dividing by the area (bin width × Y sum) makes the bars integrate to 1. For example,
            // width 2 and bar weights 3 and 1 give area 8 and heights 0.375 and 0.125.
            var totalArea = GetHistogramArea(resultData);
            for (var i = 0; i < resultData.Count; i++)
            {
                resultData[i] = (resultData[i].Item1, resultData[i].Item2 / totalArea);
            }
        }

        return resultData;
    }

    public IList<(double X, double Y)> GetCumulativeXYData(IList<(double X, double Y)> histogramData)
    {
        // Normalizes by the plain sum of Y, so the last cumulative value is 1 whether or not the
        // bars were made relative. Each X is moved half a bin width forward.
        var area = histogramData.Sum(x => x.Y);
        var resultData = new List<(double, double)>(histogramData.Count);
        double sum = 0;
        foreach (var (x, y) in histogramData)
        {
            sum += y / area;
            resultData.Add((x + (0.5 * _binSize), sum));
        }

        return resultData;
    }

    public double GetHistogramArea(IList<(double X, double Y)> histogramData)
    {
        double area = 0;
        foreach (var (_, y) in histogramData)
        {
            area += _binSize * y;
        }

        return area;
    }

    public Func<double, double> GetProbabilityDensityFunctionYFromX(
        IStatisticalDistribution distribution,
        bool relativeFrequency)
    {
        if (relativeFrequency)
        {
            return x => distribution.ProbabilityDensityFunction(x);
        }

        // For count bars, the density times total weight times bin width gives the expected weight
        // per bin. Dividing by the probability between the data's min and max rescales the curve
        // to that truncated range. For example, total weight 100, width 2 and truncated
        // probability 0.5 give a factor of 400.
        var dpTruncArea = distribution.CumulativeDensityFunction(StatisticsUtility.Max(_data)) -
                          distribution.CumulativeDensityFunction(StatisticsUtility.Min(_data));

        // Uses the weight sum, so weighted data matches the count histogram's scale.
        var totalWeight = _data.Sum(x => x.Item2);
        return x => distribution.ProbabilityDensityFunction(x) * totalWeight * _binSize / dpTruncArea;
    }

    /// <summary>
    ///     Determine which statistical distribution provides the BEST FIT to the data measurements
    ///     using the Kolmogorov-Smirnov test (derived D-value).
    /// </summary>
    /// <param name="fitDistributions">List of candidate distributions to try.</param>
    /// <param name="d">Kolmogorov-Smirnov D-value of best fit distribution.</param>
    public IStatisticalDistribution GetBestFitDistributionFromKolmogorovSmirnovD(
        IEnumerable<IStatisticalDistribution> fitDistributions,
        out double d)
    {
        return KolmogorovSmirnov.GetBestFitDistributionFromKolmogorovSmirnovD(_data, fitDistributions, out d);
    }
}
