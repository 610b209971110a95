/*
 * Maps an item of a trackable set to a settable sub-state of that item.
 */
namespace LORRAVIA.CommonCode;
public interface ITrackableSetItemSubState<TStateToTrack, TSubStateToTrack>
{
    SettableState<TSubStateToTrack> GetSettableSubState(ITrackableSetItem<TStateToTrack> setItem);
}
