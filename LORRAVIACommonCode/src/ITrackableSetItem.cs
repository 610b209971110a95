using AppAPI;

namespace LORRAVIA.CommonCode;
/// <summary>
/// An item inside a tracked set that can hand out its reference, read its raw value and remove
/// itself.
/// </summary>
public interface ITrackableSetItem<TStateToTrack> : SettableState<TStateToTrack>
{
    public ProtoReference<TStateToTrack> GetProtoReference();
    TStateToTrack GetValueRaw();
    IStateChangingActionContext RemoveSelf();
    /// <summary>
    /// Tells listeners about a change made to the raw value outside SetState.
    /// </summary>
    void NotifyValueChanged();
}
