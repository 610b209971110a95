using AppAPI;

namespace LORRAVIA.CommonCode;
/// <summary>
/// A deferred, composable state change; Append and Rename return the same instance so calls can be
/// chained.
/// </summary>
public interface IStateChangingActionContext
{
    /// <summary>
    /// Appends another action context.
    /// </summary>
    /// <param name="other"></param>
    /// <returns>this</returns>
    IStateChangingActionContext Append(IStateChangingActionContext other);

    /// <summary>
    /// Sets a name for this action context.
    /// </summary>
    /// <param name="newNameForActionContext"></param>
    /// <returns>this</returns>
    IStateChangingActionContext Rename(string newNameForActionContext);

    /// <summary>
    /// Applies the collected changes.
    /// </summary>
    void Do();
}
