/*
 * Exposes the current operation and an idle flag, with methods to set an operation or go back to
 * the idle state.
 */
namespace LORRAVIA.CommonCode
{
    public interface IOperationManager
    {
        bool isIdleState { get; }

        IOperation currentOperation { get; }

        void SetOperation(IOperation op);
        void SetIdleState();
    }
}
