/*
 * Builds a binned scatter plot of pole or dip bearings. GetScatterPlotResults pairs each pole with
 * a bearing and its quantity, then groups the pairs by the bin the binning strategy assigns to the
 * bearing. It returns one entry per occupied bin, holding the bin center and the summed quantity.
 * The task class forwards its four current inputs to it.
 */
#region

using System.Collections.Generic;
using System.Linq;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.BinningStrategy;
using DipsData.PoleData;
using LORRAVIA.CommonCode;

#endregion

namespace DipsComputeFlow.Stereonet;

public static class ComputeScatterPlot
{
    public static CachedComputeTask<IEnumerable<(TrendPlunge, double)>> CreateCachedComputeTask(
        DynamicValue<IPolesProvider> polesProvider, DynamicValue<ISphericalBinningStrategy<int>> settings,
        DynamicValue<bool> weighted, DynamicValue<eVectorMode> vectorMode)
    {
        return new CachedComputeTask<IEnumerable<(TrendPlunge, double)>>(new ComputeIndividualScatterPlot(polesProvider,
            settings,
            weighted,
            vectorMode));
    }

    /// <summary>
    /// The poles are fetched when this is called, but the projection and grouping are deferred LINQ
    /// and run each time the result is enumerated.
    /// </summary>
    public static IEnumerable<(TrendPlunge, double)> GetScatterPlotResults(IPolesProvider polesProvider,
                                                                           ISphericalBinningStrategy<int>
                                                                                binningStrategy,
                                                                           bool weighted, eVectorMode vectorMode)
    {
        // Any mode other than Pole plots the dip vector rather than the pole.
        IEnumerable<(TrendPlunge, double)> raw = polesProvider.GetAllPoles().Select(x =>
            vectorMode == eVectorMode.Pole ? (x.GetPoleBearing(), x.GetQuantity(weighted)) : (x.GetDipBearing(), x.GetQuantity(weighted)));

        // Only bins that receive a pole appear. For example, poles of quantity 1 and 2.5 in bin 7
        // and one of quantity 1 in bin 9 give two entries: the center of bin 7 with 3.5, and the
        // center of bin 9 with 1.
        return raw.GroupBy(x => binningStrategy.GetBin(x.Item1), x => x.Item2)
            .Select(bin => (binningStrategy.GetBinCenter(bin.Key), bin.Sum()));
    }

    public class ComputeIndividualScatterPlot(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<ISphericalBinningStrategy<int>> settings,
        DynamicValue<bool> weighted,
        DynamicValue<eVectorMode> vectorMode)
        : ComputeTask<IPolesProvider, ISphericalBinningStrategy<int>, bool, eVectorMode,
            IEnumerable<(TrendPlunge, double)>>(polesProvider, settings, weighted, vectorMode)
    {
        protected override IEnumerable<(TrendPlunge, double)> ComputeFunction(IPolesProvider polesProvider,
                                                                              ISphericalBinningStrategy<int> binningStrategy,
                                                                              bool weighted, eVectorMode vectorMode)
        {
            return GetScatterPlotResults(polesProvider, binningStrategy, weighted, vectorMode);
        }
    }
}
