/*
 * Tree node for showing shortcuts: a header, a command, expand and bold display flags, and child
 * items that form the hierarchy.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.KeyboardShortcuts
{
    public interface IShortcutTreeItem
    {
        ISearchableUICommand searchableCommand { get; set; }
        string Header { get; set; }
        bool IsExpanded { get; set; }
        bool IsFontBold { get; set; }
        IList<IShortcutTreeItem> Items { get; set; }
    }
}
