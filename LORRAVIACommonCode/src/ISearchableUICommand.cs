using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// An interface to create an interface so that if a command has shortcuts, the user can customize them
    /// </summary>
    public interface ISearchableUICommand
    {
        /// <summary>
        /// Caption used in Menu items 
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// Alternative means of checking caption. If set to null, ignored
        /// </summary>
        string AlternateCaption { get; }

        /// <summary>
        /// Shortcut text shown beside the menu item; AssignShortcutsToMenu overwrites it.
        /// </summary>
        string InputGestureText { get; set; }

        /// <summary>
        /// Does this command appear as a separate window?
        /// </summary>
        bool isPopup { get; }

        bool IsEnabled { get; }

        /// <summary>
        /// The command that shortcuts bind to; entries are matched on it.
        /// </summary>
        IUICommandModel uiCommand { get; }

        IList<string> tags { get; }

        /// <summary>
        /// This just makes the code a little easier by  returning the same type as this one
        /// </summary>
        IList<ISearchableUICommand> searchableChildren { get; }

        /// <summary>
        /// When true, the shortcut code walks searchableChildren and ignores the command itself.
        /// </summary>
        bool hasChildren { get; }
    }
}
