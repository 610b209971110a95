namespace LORRAVIA
{
    /// <summary>
    /// An opaque snapshot of an originator's state.
    /// </summary>
    public interface IMemento
    {
    }

    /// <summary>
    /// An object that can take a snapshot of its state and later return to it.
    /// </summary>
    public interface IMementoOriginator
    {
        IMemento GetMemento();
        void RestoreFromMemento(IMemento memento);
    }
}
