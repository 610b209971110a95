/*
 * Serializable settings for a histogram plot: which data column to plot, the bin count and display
 * flags, and optional custom range and distribution filtering.
 */
using DipsAPI.CoreTypes;
using ProtoBuf;

namespace DipsAPI
{    
    /// <summary>
    /// Seven independent flags, one per distribution type, so any combination, including none, can
    /// be stored.
    /// </summary>
    [ProtoContract()]
    public class StatisticalDistributionFilter
    {
        [ProtoMember(1)] public bool NormalDistribution;
        [ProtoMember(2)] public bool UniformDistribution;
        [ProtoMember(3)] public bool TriangularDistribution;
        [ProtoMember(4)] public bool BetaDistribution;
        [ProtoMember(5)] public bool ExponentialDistribution;
        [ProtoMember(6)] public bool LognormalDistribution;
        [ProtoMember(7)] public bool GammaDistribution;
    }


    [ProtoContract()]
    public class CustomHistogramOptions
    {
        [ProtoMember(1)] public CustomRange CustomRange { get; set; }
        [ProtoMember(2)] public bool ApplyDistributionFilter { get; set; }
        [ProtoMember(3)] public StatisticalDistributionFilter DistributionFilter { get; set; }
    }

    [ProtoContract()]
    public class HistogramPlotSettings
    {
        /// <summary>
        /// Nullable, so a histogram with no column chosen can be saved and read back as null.
        /// </summary>
        [ProtoMember(1)] public DataDescriptor? SelectedColumn { get; set; }
        /// <summary>
        /// No bounds check on the bin count here; zero or negative values are stored as given.
        /// </summary>
        [ProtoMember(2)] public int NumBins { get; set; }
        [ProtoMember(3)] public bool ShowBestFitDistribution { get; set; }
        [ProtoMember(4)] public bool ShowRelativeFrequency { get; set; }
        [ProtoMember(5)] public CustomHistogramOptions CustomOptions {  get; set; }
        [ProtoMember(6)] public bool IsWeighted { get; set; }

    }
}
