/*
 * Extends a trackable set with ordered events. Each event passes the affected item together with
 * its integer position.
 */
using System;

namespace LORRAVIA.CommonCode;
public interface ITrackableList<T> : ITrackableSet<T>
{
    event Action<T, int> OrderedAdding;
    event Action<T, int> OrderedRemoving;
    event Action<T, int> OrderedAdded;
    event Action<T, int> OrderedRemoved;
    event Action<T, int> OrderedEdited;
}
