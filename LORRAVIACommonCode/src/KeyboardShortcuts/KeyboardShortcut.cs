using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.CommonCode.KeyboardShortcuts
{
    /// <summary>
    /// The shortcuts of one command, as texts like "Ctrl+S". A command's built-in shortcuts are
    /// read from its gesture text, where several are written "Ctrl+S , F2".
    /// </summary>
    public class KeyboardShortcut : IKeyboardShortcut
    {
        public KeyboardShortcut(ISearchableUICommand searchableCommand, IKeyHelper keyHelper)
        {
            this.searchableCommand = searchableCommand;
            shortcuts = (searchableCommand.InputGestureText ?? string.Empty)
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0 && (keyHelper == null || !keyHelper.IsNoneKey(getKey(keyHelper, s.ToUpper()))))
                .ToList();
        }

        /// <summary>
        /// A copy with its own list of shortcuts.
        /// </summary>
        public KeyboardShortcut(KeyboardShortcut other)
        {
            searchableCommand = other.searchableCommand;
            shortcuts = new List<string>(other.shortcuts);
        }

        public ISearchableUICommand searchableCommand { get; }

        public IList<string> shortcuts { get; set; }

        /// <summary>
        /// The key of a shortcut text, after its modifiers: "CTRL+SHIFT+S" gives S, and "CTRL++"
        /// gives the plus key.
        /// </summary>
        public static IKeyModel getKey(IKeyHelper keyHelper, string shortcut)
        {
            var text = shortcut.Trim();
            var plus = text.LastIndexOf('+', text.Length - 2 < 0 ? 0 : text.Length - 2);
            var keyText = plus >= 0 && text.Length > 1 ? text.Substring(plus + 1) : text;
            return keyHelper.KeyFromString(keyText.Trim());
        }
    }
}
