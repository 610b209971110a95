/*
 * Callback for a change of active view, receiving the sender and the new view.
 */
namespace LORRAVIA.CommonCode
{
    public interface IListenForChangeViews
    {
        void OnActiveViewChanged(object sender, IMessengerView view);
    }
}
