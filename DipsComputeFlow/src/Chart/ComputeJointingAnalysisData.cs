/*
 * Immutable settings values read by the jointing computations. Each struct is filled once in its
 * constructor, and its readonly fields cannot change afterwards.
 */
using DipsData.FeatureAnalysis;
using DipsData.TraverseData;

namespace DipsComputeFlow.Chart;

public readonly struct JointSpacingAnalysisSettings
{
	public readonly Set Set;
	/// <summary>
	/// The true-spacing computation casts this value's Traverse member to IBoreholeTraverse, so it
	/// must wrap a borehole traverse.
	/// </summary>
	public readonly ITraverseData Traverse;

    public JointSpacingAnalysisSettings(Set set, ITraverseData traverse)
    {
        Set = set;
        Traverse = traverse;
    }
}

public readonly struct JointFrequencyAnalysisSettings
{ 
	/// <summary>
	/// False selects a moving-interval frequency analysis, and true selects a discrete-interval
	/// one.
	/// </summary>
	public readonly bool IsDiscreteInternal;
	/// <summary>
	/// DistanceMoveIncrement is read only when IsDiscreteInternal is false.
	/// </summary>
	public readonly double DistanceInterval, DistanceMoveIncrement;

    public readonly ITraverseData Traverse;

    public JointFrequencyAnalysisSettings(bool isDiscreteInterval, double distanceInterval, double distanceMoveIncrement, ITraverseData traverse)
    {
        IsDiscreteInternal = isDiscreteInterval;
        DistanceInterval = distanceInterval;
        DistanceMoveIncrement = distanceMoveIncrement;
        Traverse = traverse;
    }
}

public readonly struct RQDAnalysisSettings
{
	public readonly bool IsDiscreteInternal;
	/// <summary>
	/// IntactCoreCutoffLength is handed to the RQD interval computation. DistanceMoveIncrement
	/// matters only for moving intervals.
	/// </summary>
	public readonly double DistanceInterval, DistanceMoveIncrement, IntactCoreCutoffLength;
	
	public readonly ITraverseData Traverse;

    public RQDAnalysisSettings(bool isDiscreteInterval, double distanceInterval, double distanceMoveIncrement, double intactCoreCutoffLength, ITraverseData traverse)
    {
        IsDiscreteInternal = isDiscreteInterval;
        DistanceInterval = distanceInterval;
        DistanceMoveIncrement = distanceMoveIncrement;
		IntactCoreCutoffLength = intactCoreCutoffLength;
        Traverse = traverse;
    }
}
