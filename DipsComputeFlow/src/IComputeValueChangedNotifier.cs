/*
 * Lets listeners subscribe to a parameterless event that signals a changed value.
 */
namespace DipsComputeFlow;

public interface IComputeValueChangedNotifier
{
    public event Action? ValueChanged;
}
