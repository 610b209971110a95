/*
 * Assigns each pole to at most one set, once, at construction. Queries for which poles belong to a
 * set, or which set a pole belongs to, then read from that stored map.
 */
using CSharpFunctionalExtensions;
using DipsData.FeatureAnalysis;

namespace DipsData.PoleData;

public class SetAssociations
{
    private readonly IEnumerable<Set> setListReversed;
    public SetAssociations(IEnumerable<Pole> polesProvider, IEnumerable<Set> setList)
    {
        // Reversed so that when a pole lies in several sets, the set latest in the given list
        // claims it.
        setListReversed = setList.Reverse().ToArray();
        ComputeSetAssociations(polesProvider);
    }

    private Maybe<(Set, Set.eSetAssociation)> ComputeSetAssociation(Pole pole)
    {
        Maybe<(Set, Set.eSetAssociation)> result = Maybe<(Set, Set.eSetAssociation)>.None;

        foreach (Set set in setListReversed)
        {
            if (set.IsPoleInsideSet(pole, out Pole _, out Set.eSetAssociation setAssociation))
            {
                result = (set, setAssociation);
                break;
            }
        }

        return result;
    }

    private Dictionary<Pole, Maybe<(Set, Set.eSetAssociation)>> pole2Set;

    private void ComputeSetAssociations(IEnumerable<Pole> polesProvider)
    {
        pole2Set = new Dictionary<Pole, Maybe<(Set, Set.eSetAssociation)>>();
        foreach (Pole pole in polesProvider)
        {
            // Add throws if a pole that compares equal to one already stored comes again.
            pole2Set.Add(pole, ComputeSetAssociation(pole));
        }
    }

    public IEnumerable<Pole> GetPolesInSet(Set set, bool adjustForWrapping = false)
    {
        // With adjustForWrapping, poles matched as InsideWrapped are returned reversed; the stored
        // map is not changed.
        return from pole2set in pole2Set
               where pole2set.Value.HasValue && pole2set.Value.Value.Item1.Equals(set)
               select pole2set.Value.Value.Item2 != Set.eSetAssociation.InsideWrapped || !adjustForWrapping
                   ? pole2set.Key
                   : pole2set.Key.ReversePoleDirection();
    }

    public Maybe<(Set, Set.eSetAssociation)> GetSetAssociation(Pole pole)
    {
        // A pole not seen at construction gives None, the same as a pole in no set.
        return !pole2Set.TryGetValue(pole, out var result) ? Maybe<(Set, Set.eSetAssociation)>.None : result;
    }
}
