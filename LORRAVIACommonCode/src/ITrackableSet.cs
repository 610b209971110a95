/*
 * Enumerates all tracked items and raises events around adds and removes, and on edits, each
 * passing the affected item.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA.CommonCode;
public interface ITrackableSet<T>
{
    public IEnumerable<T> GetAllTrackedStates { get; }
    public event Action<T> Adding;
    public event Action<T> Removing;
    public event Action<T> Added;
    public event Action<T> Removed;
    public event Action<T> Edited;
}
