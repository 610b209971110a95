/*
 * Exposes the current operation's description as a bindable property and raises a change
 * notification for it whenever an ActiveOperationChangedMessage arrives, so bound views reread it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using LORRAVIA.CommonCode;

namespace DipsProject
{
    public class OperationInfoVM : ObservableObject, IRegisterMessages
    {
        public OperationInfoVM(IOperationManager operationManager, IMessenger messenger)
        {
            this.messenger = messenger;
            this.operationManager = operationManager;

            RegisterMessages(messenger);
        }

        // Properties
        public string operationDescription
        {
            get
            {
                // Null when there is no manager or no current operation.
                return operationManager?.currentOperation?.operationDescription;
            }
        }

        // Internal
        public IMessenger messenger { get; set; }
        IOperationManager operationManager { get; set; }

        public void RegisterMessages(IMessenger m)
        {
            // A null messenger registers nothing, so the property never notifies.
            m?.Register<ActiveOperationChangedMessage>(this, (r, a) => { ReceiveActiveOperationChangedMessage(a); });
        }

        void ReceiveActiveOperationChangedMessage(ActiveOperationChangedMessage m)
        {
            OnPropertyChanged(nameof(operationDescription));
        }
    }
}
