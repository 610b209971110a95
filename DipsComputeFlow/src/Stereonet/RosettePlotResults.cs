/*
 * Holds rose-diagram output: bin start strikes with their frequencies, plus the total quantity.
 */
using System.Collections.Generic;
using System.Linq;

namespace DipsComputeFlow.Stereonet;

public readonly struct RosettePlotResults(
    IList<(double BinStartStrike, double Frequency)> binnedStrikeFrequencies,
    double totalQuantity)
{
    public readonly IList<(double BinStartStrike, double Frequency)> BinnedStrikeFrequencies =
        binnedStrikeFrequencies;

    public readonly double TotalQuantity = totalQuantity;

    /// <summary>
    /// Recomputed on each read; it throws InvalidOperationException when there are no bins, because
    /// Max over an empty sequence of doubles does.
    /// </summary>
    public double BinnedStrikeFrequencyMax =>
        this.BinnedStrikeFrequencies.Max(x => x.Frequency);
}
