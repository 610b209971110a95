/*
 * Messenger message carrying the newly active operation, sent whenever the current operation
 * changes.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LORRAVIA.CommonCode
{
    public class ActiveOperationChangedMessage : ValueChangedMessage<IOperation>
    {
        public ActiveOperationChangedMessage(IOperation value) : base(value) { }
    }
}
