/*
 * Holds the values passed between the per-set statistics tasks. The settings give the percentiles
 * to evaluate. The results give each set its counts, an optional mean plane, and an optional
 * Fisher K with variability and confidence angles for each percentile.
 */
using CSharpFunctionalExtensions;
using DipsData.FeatureAnalysis;

namespace DipsComputeFlow.Data;

public readonly struct SetStatisticsSettings {
    /// <summary>
    /// Percentages of a normal distribution that lie within one, two and three standard deviations
    /// of the mean.
    /// </summary>
    public const double DIPS_ONE_STDV = 68.26;
    public const double DIPS_TWO_STDV = 95.44;
    public const double DIPS_THREE_STDV = 99.74;
        
    public readonly IList<double> Percentiles;

    public SetStatisticsSettings(IList<double> percentiles) {
        Percentiles = percentiles;
    }
    
    /// <summary>
    /// Percentiles are added in a fixed order: one, two, three, then custom. For example, oneStdv
    /// and threeStdv with custom 90 give [68.26, 99.74, 90]. All flags false give an empty list and
    /// so empty per-percentile results.
    /// </summary>
    public static SetStatisticsSettings OneTwoThreeStdDevWithCustomPercentage(bool oneStdv, bool twoStdv, bool threeStdv, bool useCustom, double custom) {
        List<double> percentiles = new List<double>();
        if (oneStdv) percentiles.Add(DIPS_ONE_STDV);
        if (twoStdv) percentiles.Add(DIPS_TWO_STDV);
        if (threeStdv) percentiles.Add(DIPS_THREE_STDV);
        if (useCustom) percentiles.Add(custom);
        return new SetStatisticsSettings(percentiles);
    }
}

public readonly struct SetStatisticsResults {
    public readonly Set Set;
    public readonly int NumEntries;
    public readonly int NumPoles;
    public readonly CSharpFunctionalExtensions.Maybe<MeanSetPlane> MeanSetPlane;
    public readonly CSharpFunctionalExtensions.Maybe<SetStatistics> SetStatistics;

    public SetStatisticsResults(Set set, int numEntries, int numPoles, CSharpFunctionalExtensions.Maybe<DipsData.BearingData.TrendPlunge> meanSetPlane, CSharpFunctionalExtensions.Maybe<SetStatistics> setStatistics) {
        Set = set;
        NumEntries = numEntries;
        NumPoles = numPoles;
        // The mean pole, when present, is wrapped as a plane tagged with this set, so consumers
        // can tell which set a mean plane belongs to.
        MeanSetPlane = meanSetPlane.Map(x => new MeanSetPlane(set, x));
        SetStatistics = setStatistics;
    }
}

public class MeanSetPlane : Plane {
    public readonly Set Set;
    public MeanSetPlane(Set set, DipsData.BearingData.TrendPlunge pole) : base(pole) {
        Set = set;
    }
}

public readonly struct SetStatistics {
    public readonly double FisherK;
    /// <summary>
    /// Entries follow the order of the settings' Percentiles list.
    /// </summary>
    public readonly IEnumerable<SetVariabilityAndConfidenceResults> VariabilityConfidenceAngles;

    public SetStatistics(double fisherK, IEnumerable<SetVariabilityAndConfidenceResults> variabilityConfidenceAngles) {
        FisherK = fisherK;
        VariabilityConfidenceAngles = variabilityConfidenceAngles;
    }
}

public readonly struct SetVariabilityAndConfidenceResults {
    public readonly double Percentile;
    public readonly double VariabilityAngle;
    public readonly double ConfidenceAngle;

    public SetVariabilityAndConfidenceResults(double percentile, double variabilityAngle, double confidenceAngle) {
        Percentile = percentile;
        VariabilityAngle = variabilityAngle;
        ConfidenceAngle = confidenceAngle;
    }
}
