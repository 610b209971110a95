using System;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Base of the undo history's entries: a name shown to the user, an ID of its own for the
    /// range methods of <see cref="IUndoRedoManager"/>, and the Do and Undo that subclasses write.
    /// </summary>
    public abstract class UndoableAction : IUndoableAction
    {
        protected UndoableAction(string name)
        {
            Name = name;
            ID = Guid.NewGuid();
        }

        public string Name { get; protected set; }

        public Guid ID { get; }

        public string Log { get; protected set; } = string.Empty;

        public abstract bool Do();

        public abstract bool Undo();
    }
}
