namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// A view passed to <see cref="IListenForChangeViews"/> when the active view changes.
    /// </summary>
    public interface IMessengerView
    {
    }
}
