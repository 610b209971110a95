/*
 * Helpers for moving a message recipient from one messenger to another.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode
{
    public static class Messages
    {
        public static void Unregister(IMessenger? messenger, object o)
        {
            if (messenger != null)
                messenger.UnregisterAll(o);
        }

        public static void SetNewMessenger(IMessenger? oldMessenger, IMessenger newMessenger, IRegisterMessages rm)
        {
            // Unregistering from the old messenger first leaves the recipient subscribed only on
            // the new one; a null old messenger is skipped.
            Unregister(oldMessenger, rm);
            rm.messenger = newMessenger;
            rm.RegisterMessages(newMessenger);
        }
    }
}
