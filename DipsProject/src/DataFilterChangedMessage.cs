using AppAPI;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsData;

namespace DipsProject
{
    // Requests to update the script data given a new auto-property change to a filter, other filter property or change in dataset
    public class DataFilterChangedMessage : ValueChangedMessage<ProtoReference<DataFilter>>
    {
        /// <summary>
        /// Value is a ProtoReference to the filter, not the filter itself, so receivers resolve it
        /// when they handle the message.
        /// </summary>
        public DataFilterChangedMessage(ProtoReference<DataFilter> dataFilter)
            :base(dataFilter)
        {  }
    }
}
