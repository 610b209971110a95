/*
 * Samples a query function at each bin center of a spherical binning strategy, in parallel, and
 * returns bin ids paired with their values.
 */
using System.Collections.Immutable;
using DipsData.BearingData;
using DipsData;
using DipsData.BinningStrategy;

namespace DipsComputeFlow.Stereonet;
public static class ComputeContours
{
    private static IEnumerable<(int binId, double val)> GetBinnedValues(Func<TrendPlunge, double> queryFunc, ISphericalBinningStrategy<int> binningStrategy)
    {
        var allBins = binningStrategy.GetAllBins().ToList();
        // Each iteration writes only its own slot, so no locking is needed and the GetAllBins
        // order is kept.
        var results = new (int binId, double val)[allBins.Count];

        Parallel.For(0, allBins.Count, i =>
        {
            int bin = allBins[i];
            TrendPlunge center = binningStrategy.GetBinCenter(bin);
            double val = queryFunc(center);
            results[i] = (bin, val);
        });

        return results;
    }
}
