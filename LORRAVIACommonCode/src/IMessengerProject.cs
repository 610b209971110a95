/*
 * Holds a settable CommunityToolkit messenger.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode
{
    public interface IMessengerProject
    {
        IMessenger messenger { get; set; }
    }
}
