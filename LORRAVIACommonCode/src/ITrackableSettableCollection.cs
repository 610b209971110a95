/*
 * Registers handlers that turn new and old items into state-changing actions. It returns an
 * IDisposable handle for that tracking.
 */
using System;

using AppAPI;

namespace LORRAVIA.CommonCode;
public interface ITrackableSettableCollection<TState>
{
    public IDisposable TrackSetInAction(Func<ProtoReference<TState>, IStateChangingActionContext> NewItemHandler, Func<ProtoReference<TState>, IStateChangingActionContext> OldItemHandler);
}
