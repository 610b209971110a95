/*
 * Defines a pole type that carries its traverse, an optional set and per-column extra data, plus
 * two pole providers. One provider collects poles and their column identities from traverses and
 * can merge other providers of its kind; the other wraps an already filtered pole list.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;

namespace DipsComputeFlow.Data;

public class PoleWithExtraData : Pole {
    // Non-essential extra data

    // The traverse that this pole belongs to
    public object Traverse { get; }
    
    public object Set { get; set; }

    private Func<object, Maybe<object>> _extraDataFunc;
    /// <summary>
    /// Extra data for a column is looked up on each call through the function given at construction
    /// and is not stored on the pole.
    /// </summary>
    public Maybe<object> GetExtraData(object column) => _extraDataFunc.Invoke(column);

    public PoleWithExtraData(Pole pole, object traverse, Func<object, Maybe<object>> extraDataFunc) : base(pole.GetPoleBearing(), pole.Quantity, pole.Weight, pole.Distance, pole.Location, pole.Persistence) {
        Traverse = traverse;
        _extraDataFunc = extraDataFunc;
    }
    
    /// <summary>
    /// Reversing keeps the traverse and the extra-data function, so a reversed pole reports the
    /// same extra data.
    /// </summary>
    public override Pole ReversePoleDirection() {
        return new PoleWithExtraData(base.ReversePoleDirection(), Traverse, _extraDataFunc);
    }
}

public class UnfilteredPolesProvider : IPolesProvider {
    private readonly List<PoleWithExtraData> _polesList = new(); // Final Results
    private readonly HashSet<object> _columnsHashSet = new(); // Current Columns

    public void Add(PoleWithExtraData pole, object traverseAssociation, IEnumerable<object> columns) {
        _polesList.Add(pole);
        foreach (object c in columns) {
            _columnsHashSet.Add(c);
        }
    }
    
    /// <summary>
    /// Poles are appended with any duplicates kept, while columns are merged as a union.
    /// </summary>
    public void AddRange(UnfilteredPolesProvider polesProvider) {
        _polesList.AddRange(polesProvider._polesList);
        foreach (object column in polesProvider._columnsHashSet) {
            if (!_columnsHashSet.Contains(column)) {
                _columnsHashSet.Add(column);
            }
        }
    }

    public IEnumerable<PoleWithExtraData> GetAllPoles() => _polesList;
    public int Count => _polesList.Count;

    public IEnumerable<object> GetColumns() => _columnsHashSet;
}

public class FilteredPolesProvider : IPolesProvider {
    private readonly IList<PoleWithExtraData> _polesList;

    public FilteredPolesProvider(IList<PoleWithExtraData> filteredPoleList) {
        // Keeps the caller's list rather than a copy, so later changes to that list show through.
        _polesList = filteredPoleList;
    }

    public IEnumerable<PoleWithExtraData> GetAllPoles() => _polesList;
    public int Count => _polesList.Count;
}
