/*
 * Edits an indexed collection of states by position. Each edit returns an action context that can
 * be chained with Append, renamed, or run with Do.
 */
using AppAPI;

namespace LORRAVIA.CommonCode;
public interface ISettableCollection<TState>
{
    public IStateChangingActionContext Insert(ProtoReference<TState> newValue, int index);
    public IStateChangingActionContext Append(ProtoReference<TState> newValue);
    public IStateChangingActionContext Remove(int index);
    public IStateChangingActionContext Replace(int index, ProtoReference<TState> newValue);
}
