/*
 * Wraps intersection-type enum values with display labels and represents pairs of sets for
 * set-versus-set intersection choices.
 */
using AppAPI;
using DipsAPI;
using DipsData.IntersectionData;
using DipsProject.Validators;
using FluentValidation.Results;

namespace DipsProject.ViewModels;

/// <summary>
/// Each static field pairs an enum value with the label shown for it.
/// </summary>
public class IntersectionTypeVM : EnumViewModel<eIntersectionType, IntersectionTypeVM>
{
    protected IntersectionTypeVM(eIntersectionType enumValue, string displayName) : base(enumValue, displayName) { }
    protected override IntersectionTypeVM convertToSelf() => this;
    public static readonly IntersectionTypeVM AllPoleIntersections = new(eIntersectionType.AllPoleIntersections, "Pole");
    public static readonly IntersectionTypeVM AllSetVersusSetPoleIntersections = new(eIntersectionType.AllSetVersusSetPoleIntersections, "All set vs. set (pole)");
    public static readonly IntersectionTypeVM SetVersusSetPoleIntersections = new(eIntersectionType.SetVersusSetPoleIntersections, "Set vs. set (pole)");
    public static readonly IntersectionTypeVM MeanSetPlaneIntersections = new(eIntersectionType.MeanSetPlaneIntersections, "Mean set plane");
    public static readonly IntersectionTypeVM UserPlaneIntersections = new(eIntersectionType.UserPlaneIntersections, "User plane");
    public static readonly IntersectionTypeVM MeanSetPlaneAndUserPlaneIntersections = new(eIntersectionType.MeanSetPlaneAndUserPlaneIntersections, "Mean set plane and user plane");
}

public partial struct SetVersusSetVM : IEquatable<SetVersusSetVM>
{	
	public readonly OrderlessPair<ProtoReference<SetEntityInfo>> SetPair;

	public SetVersusSetVM(ProtoReference<SetEntityInfo> setA, ProtoReference<SetEntityInfo> setB)
	{
		SetPair = new OrderlessPair<ProtoReference<SetEntityInfo>>(setA, setB);
	}

	/// <summary>
	/// Both references are dereferenced through Value(), so the text shows the two set IDs, for
	/// example "1 vs. 2".
	/// </summary>
	public override string ToString() => $"{SetPair.Item1.Value().ID} vs. {SetPair.Item2.Value().ID}";

	/// <summary>
	/// Lazily yields each pair of distinct positions once, in list order. Sets A, B and C give A vs
	/// B, A vs C and B vs C, so n sets give n(n-1)/2 pairs. A list with fewer than two sets yields
	/// nothing.
	/// </summary>
	public static IEnumerable<SetVersusSetVM> GetSetPairs(IList<ProtoReference<SetEntityInfo>> setList)
	{
		for (int i = 0; i < setList.Count; i++)
			for (int j = i + 1; j < setList.Count; j++)
				yield return new SetVersusSetVM(setList[i], setList[j]);
	}
}
