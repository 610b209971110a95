/*
 * A dynamic value whose state is set through a returned action context.
 */
namespace LORRAVIA.CommonCode;
public interface SettableState<TState> : DynamicValue<TState>
{
    public IStateChangingActionContext SetState(TState newValue);
}
