/*
 * Registers message handling on a given messenger and holds a settable messenger.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode
{
    public interface IRegisterMessages
    {
        void RegisterMessages(IMessenger m);

        IMessenger messenger { get; set; }
    }
}
