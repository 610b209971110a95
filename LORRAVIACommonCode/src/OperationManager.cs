/*
 * Tracks the current operation, starting at Idle, and broadcasts an ActiveOperationChangedMessage
 * each time the operation is set or reset. With a null messenger, only the stored state changes.
 * isIdleState compares references against the shared Idle instance.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode
{
    public class OperationManager : IOperationManager
    {
        public OperationManager(IMessenger messenger)
        {
            this.messenger = messenger;

            currentOperation = Operation.Idle;
        }

        public bool isIdleState => currentOperation == Operation.Idle;

        public IMessenger messenger { get; set; }

        public IOperation currentOperation { get; set; }

        public void SetOperation(IOperation op)
        {
            currentOperation = op;
            messenger?.Send(new ActiveOperationChangedMessage(op));
        }

        public void SetIdleState()
        {
            currentOperation = Operation.Idle;
            messenger?.Send(new ActiveOperationChangedMessage(Operation.Idle));
        }
    }
}
