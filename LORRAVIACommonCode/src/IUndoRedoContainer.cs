using System;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Holds an undo history together with the modified flag that depends on it.
    /// </summary>
    public interface IUndoRedoContainer
    {
        IUndoRedoManager UndoRedoManager { get; }
        bool IsModified { get; set; }

        /// <summary>
        /// See https://www.msopentech.com/blog/2013/05/16/dirty-secrets-of-undo-redo/
        /// This ui concern should be provided by the application layer.
        /// </summary>
        bool IsNewNoLocation { get; }
        /// <summary>
        /// ID of the action at which the document counts as unmodified.
        /// </summary>
        Guid CleanActionID { get; set; }
    }
}
