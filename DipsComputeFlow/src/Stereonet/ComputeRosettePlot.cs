/*
 * Computes rose-diagram bins of apparent strike frequency from a pole set. The task class forwards
 * its current poles, settings and weighting flag to GetRosettePlotResults. That method builds a
 * RoseAnalysis from the settings and returns the binned frequencies together with the total
 * quantity.
 */
#region

using System.Collections.Generic;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.Rosette;
using LORRAVIA.CommonCode;

#endregion

namespace DipsComputeFlow.Stereonet;

public static class ComputeRosettePlot
{
    /// <summary>
    /// Wraps a single rose task in a CachedComputeTask.
    /// </summary>
    public static CachedComputeTask<RosettePlotResults> CreateCachedComputeTask(DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<RosettePlotSettings> settings, DynamicValue<bool> weighted)
    {
        return new CachedComputeTask<RosettePlotResults>(new ComputeIndividualRosettePlot(polesProvider,
            settings,
            weighted));
    }

    /// <summary>
    /// RoseAnalysis does the binning; the total quantity comes back through its out parameter and
    /// is stored beside the bins.
    /// </summary>
    public static RosettePlotResults GetRosettePlotResults(IPolesProvider polesProvider,
                                                           RosettePlotSettings settings, bool weighted)
    {
        RoseAnalysis rose = new(settings.SightLineNormal,
            settings.MinAngle,
            settings.MaxAngle,
            settings.StartBinStrike,
            settings.NumBins);

        IList<(double BinStartStrike, double Frequency)> binnedStrikeFrequencies =
            rose.ComputeApparentStrikeFrequencies(polesProvider.GetAllPoles(), weighted,
                out double totalQuantity);

        return new RosettePlotResults(binnedStrikeFrequencies, totalQuantity);
    }

    public class ComputeIndividualRosettePlot(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<RosettePlotSettings> settings,
        DynamicValue<bool> weighted)
        : ComputeTask<IPolesProvider, RosettePlotSettings, bool, RosettePlotResults>(polesProvider,
            settings, weighted)
    {
        /// <summary>
        /// Forwards the current inputs unchanged to GetRosettePlotResults.
        /// </summary>
        protected override RosettePlotResults ComputeFunction(IPolesProvider intersectionsProvider,
            RosettePlotSettings settings,
            bool weighted)
        {
            return GetRosettePlotResults(intersectionsProvider, settings, weighted);
        }
    }
}
