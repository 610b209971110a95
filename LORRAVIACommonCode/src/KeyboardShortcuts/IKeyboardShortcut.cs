/*
 * Pairs a searchable UI command with its list of shortcut strings.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.KeyboardShortcuts;
public interface IKeyboardShortcut
{
    ISearchableUICommand searchableCommand { get; }
    IList<string> shortcuts { get; set; }
}
