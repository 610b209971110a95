/*
 * Message types for the CommunityToolkit messenger. Each RequestMessage type lets code ask
 * whichever recipient is registered for it to reply with a shared service or view model, which is
 * read back from Response. Each ValueChangedMessage type broadcasts the newly active document view
 * or properties view model to all listeners.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LORRAVIA.CommonCode
{
    public class HelpPageRetrieverRequestMessage : RequestMessage<IHelpPageRetriever>
    {

    }

    public class DialogLauncherRequestMessage : RequestMessage<IDialogLauncher>
    {

    }

    public class ActiveDocumentViewRequestMessage : RequestMessage<IDocumentViewModel>
    {

    }

    public class ActiveDocumentViewChangedMessage : ValueChangedMessage<IDocumentViewModel>
    {
        public ActiveDocumentViewChangedMessage(IDocumentViewModel value):base(value){}
    }

    /// <summary>
    /// The properties view model travels as a plain object, so receivers must cast it themselves.
    /// </summary>
    public class ActivePropertiesViewModelChangedMessage: ValueChangedMessage<object>
    {
        public ActivePropertiesViewModelChangedMessage(object value) : base(value){}
    }

    public class ActivePropertiesViewModelRequestMessage: RequestMessage<object>
    {
    }

    public class SystemInformationRequestMessage: RequestMessage<ISystemInformation>
    {
    }
    public class ClipboardRequestMessage: RequestMessage<IClipboard>
    {
    }

    public class LicenseDataRequestMessage : RequestMessage<ILicenseData>
    {
    }

    public class FeatureGateRequestMessage : RequestMessage<IFeatureGate>
    {
    }

    public class LongActionHandlerRequestMessage : RequestMessage<ILongActionHandler>
    {
    }
}
