/*
 * Turns distance data measured along traverses into (double, double) result series. The grouping
 * helpers drop entries with no distance, bucket the rest by traverse and sort them ascending. The
 * compute methods copy their input into a list and pass it to a spacing, frequency or RQD analysis
 * chosen from the settings. No state is kept between calls.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.JointingAnalysis;
using DipsData.TraverseData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsComputeFlow.Chart;

public static class ComputeJointingAnalysis
{
	/// <summary>
	/// Requires settings.Traverse.Traverse to be an IBoreholeTraverse: a non-null value of any
	/// other type makes the cast throw InvalidCastException before the analysis runs. minBiasAngle
	/// defaults to 20 and is passed straight through.
	/// </summary>
	public static IEnumerable<(double, double)> ComputeTrueJointSpacingAnalysisResults(IEnumerable<(double, double)> inputList, JointSpacingAnalysisSettings settings, TrendPlunge meanSetPlane, double minBiasAngle = 20)
	{
		return TrueJointSpacingAnalysis.GetJointSpacings(inputList.ToList(), meanSetPlane, (IBoreholeTraverse)settings.Traverse.Traverse, minBiasAngle);
	}

	public static IEnumerable<(double, double)> ComputeApparentJointSpacingAnalysisResults(IEnumerable<(double, double)> inputList, JointSpacingAnalysisSettings settings)
	{
		return ApparentJointSpacingAnalysis.GetJointSpacings(inputList.ToList());
	}

	public static IEnumerable<(double, double)> ComputeJointFrequencyAnalysisResults(IEnumerable<(double, double)> inputList, JointFrequencyAnalysisSettings settings)
	{
		// A false IsDiscreteInternal picks moving intervals, which use both DistanceInterval and
		// DistanceMoveIncrement. True picks discrete intervals, where the increment is ignored.
		JointFrequencyAnalysis	analysis =	!settings.IsDiscreteInternal ? 
												new MovingIntervalJointFrequencyAnalysis(settings.DistanceInterval, settings.DistanceMoveIncrement) : 
												new DiscreteIntervalJointFrequencyAnalysis(settings.DistanceInterval);
		return analysis.GetJointFrequencyIntervals(inputList.ToList());
	}

	public static IEnumerable<(double, double)> ComputeRQDAnalysisResults(IEnumerable<double> inputList, RQDAnalysisSettings settings)
	{
		// Makes the same moving-or-discrete choice as joint frequency. The intact-core cutoff
		// length goes to GetRQDIntervals rather than to the constructor.
		RQDAnalysis analysis =	!settings.IsDiscreteInternal ?
									new MovingIntervalRQDAnalysis(settings.DistanceInterval, settings.DistanceMoveIncrement) :
									new DiscreteIntervalRQDAnalysis(settings.DistanceInterval);
		return analysis.GetRQDIntervals(inputList.ToList(), settings.IntactCoreCutoffLength);
	}

	/// <summary>
	/// Entries with a missing distance are dropped before grouping, so a traverse with no distances
	/// gets no key. For example, (5,T1), (none,T1), (2,T1) gives T1 -&gt; [2, 5].
	/// </summary>
	public static Dictionary<ITraverseData, List<double>> GetTraverseOrderedDistances(IEnumerable<(Maybe<double> Dist, ITraverseData Traverse)> inputList) => inputList.Where(x => x.Dist.HasValue).GroupBy(x => x.Traverse, x => x.Dist.Value).ToDictionary(x => x.Key, x => x.OrderBy(p => p).ToList());

	/// <summary>
	/// Groups the same way, but each distance keeps its spacing, and the pairs are sorted by
	/// distance alone.
	/// </summary>
	public static Dictionary<ITraverseData, List<(double Dist, double Spacing)>> GetTraverseOrderedDistances(IEnumerable<(Maybe<double> Dist, double Spacing, ITraverseData Traverse)> inputList) => inputList.Where(x => x.Dist.HasValue).GroupBy(x => x.Traverse, x => (Dist: x.Dist.Value, x.Spacing)).ToDictionary(x => x.Key, x => x.OrderBy(p => p.Dist).ToList());

	/// <summary>
	/// Also drops entries that have no set or whose set does not equal the given one, compared as
	/// Maybe&lt;Set&gt; values.
	/// </summary>
	public static Dictionary<ITraverseData, List<(double Dist, double Spacing)>> GetTraverseOrderedDistances(IEnumerable<(Maybe<double> Dist, double Spacing, ITraverseData Traverse, Maybe<Set> Set)> inputList, Set set) => inputList.Where(x => x.Dist.HasValue && x.Set.HasValue && x.Set.Equals((Maybe<Set>)set)).GroupBy(x => x.Traverse, x => (Dist: x.Dist.Value, x.Spacing)).ToDictionary(x => x.Key, x => x.OrderBy(p => p.Dist).ToList());
}
