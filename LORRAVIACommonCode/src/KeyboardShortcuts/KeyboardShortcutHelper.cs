/*
 * Builds keyboard shortcuts for the leaf commands of a command tree, lets a settings file override
 * them, and applies them through IKeyHelper. AssignShortcuts runs the whole pipeline: it creates
 * one KeyboardShortcut per leaf, copies these defaults, loads the file over the live list, then
 * binds keys and writes the menu gesture text. Some steps match commands by uiCommand reference
 * (check_duplicates, AssignShortcutsToMenu) and others by uiCommand.Name (file loading, bindings).
 * SaveToFile and LoadShortcutsFromFile share the line format #Name*$key%$key%.
 */
using System;
using System.Linq;

namespace LORRAVIA.CommonCode.KeyboardShortcuts
{
    /// <summary>
    /// Testable core logic for keyboard shortcuts.
    /// Provides assign, check_duplicates, save/load, and binding creation.
    /// </summary>
    public static class KeyboardShortcutHelper
    {
        /// <summary>
        /// Full pipeline: init from UI commands, load from file, bind, and set input gestures.
        /// </summary>
        public static System.Collections.Generic.IList<IKeyboardShortcut> AssignShortcuts(
            bool bindShortcuts,
            System.Collections.Generic.IList<ISearchableUICommand> menu_item_list,
            IKeyHelper keyHelper,
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts = null,
            string settingsFileLocation = null)
        {
            // A list supplied by the caller is appended to, not cleared, so entries it already
            // holds remain.
            if (allShortcuts == null)
                allShortcuts = new System.Collections.Generic.List<IKeyboardShortcut>();

            initialize_shortcuts_from_menu(menu_item_list, allShortcuts, keyHelper);

            // Save a copy of the default shortcuts before loading from file
            var allShortcuts_default = new System.Collections.Generic.List<IKeyboardShortcut>();
            // The foreach casts every element to KeyboardShortcut, so each must be that concrete
            // type. The copies keep the pre-file defaults; this list is what the method returns,
            // while allShortcuts keeps the loaded values.
            foreach (KeyboardShortcut item in allShortcuts)
            {
                allShortcuts_default.Add(new KeyboardShortcut(item));
            }

            // A missing file leaves the menu defaults in effect.
            if (settingsFileLocation != null && System.IO.File.Exists(settingsFileLocation))
            {
                LoadShortcutsFromFile(allShortcuts, settingsFileLocation, keyHelper);
            }

            // When false, no key bindings are made and the menu gesture text is left untouched.
            if (bindShortcuts)
            {
                AddBindings(menu_item_list, allShortcuts, keyHelper);
                AssignShortcutsToMenu(menu_item_list, allShortcuts);
            }

            return allShortcuts_default;
        }

        /// <summary>
        /// Build a flat list of IKeyboardShortcuts from a menu/command tree.
        /// Skips nested menus (only creates shortcuts for leaf commands).
        /// </summary>
        public static void initialize_shortcuts_from_menu(
            System.Collections.Generic.IList<ISearchableUICommand> commands,
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts,
            IKeyHelper keyHelper)
        {
            if (commands == null)
                return;

            foreach (var command in commands)
            {
                // A command with children adds only its descendants, so each leaf gets exactly one
                // shortcut entry.
                if (command.hasChildren)
                {
                    initialize_shortcuts_from_menu(command.searchableChildren, allShortcuts, keyHelper);
                }
                else if (command is ISearchableUICommand searchableCommand)
                {
                    allShortcuts.Add(new KeyboardShortcut(searchableCommand, keyHelper));
                }
            }
        }

        /// <summary>
        /// Throws DuplicateNameException if two different commands have the same shortcut string.
        /// </summary>
        public static void check_duplicates(System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts)
        {
            // Checks every pair once, with i walking down from the end and j over all earlier
            // entries. The comparison ignores case, and the same key on two entries with the same
            // uiCommand reference is allowed. For example, "Ctrl+S" on Save and "ctrl+s" on Open
            // throws.
            for (int i = allShortcuts.Count - 1; i > 0; i--)
            {
                foreach (var shortcut in allShortcuts[i].shortcuts)
                {
                    string current_shortcut = shortcut.ToLower();

                    for (int j = i - 1; j >= 0; j--)
                    {
                        foreach (var otherShortcut in allShortcuts[j].shortcuts)
                        {
                            string other_shortcut = otherShortcut.ToLower();

                            if (current_shortcut == other_shortcut &&
                                allShortcuts[j].searchableCommand.uiCommand != allShortcuts[i].searchableCommand.uiCommand)
                            {
                                throw new System.Data.DuplicateNameException(
                                    "Duplicate program shortcuts found! Check Xaml with command list for " + current_shortcut);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save shortcuts to file using the existing format: #CommandName*$shortcut%$shortcut%
        /// </summary>
        public static void SaveToFile(
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts,
            string settingsFileLocation)
        {
            try
            {
                // File.Create truncates any existing file. Save with Ctrl+S and F2 is written as
                // "#Save*$Ctrl+S%$F2%", and a null uiCommand writes an empty name. Any exception
                // is swallowed, so the caller is not told when a save fails.
                using (System.IO.TextWriter tw = new System.IO.StreamWriter(System.IO.File.Create(settingsFileLocation)))
                {
                    for (int i = 0; i < allShortcuts.Count; i++)
                    {
                        tw.Write("#" + allShortcuts[i].searchableCommand.uiCommand?.Name + "*");
                        for (int j = 0; j < allShortcuts[i].shortcuts.Count; j++)
                        {
                            tw.Write("$" + allShortcuts[i].shortcuts[j] + "%");
                        }
                        tw.WriteLine("");
                    }
                    tw.Close();
                }
            }
            catch (Exception)
            {
                // Error writing shortcuts file
            }
        }

        /// <summary>
        /// Load shortcuts from file, overriding in-memory shortcuts.
        /// File format: #CommandName*$shortcut%$shortcut%
        /// </summary>
        public static void LoadShortcutsFromFile(
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts,
            string settingsFileLocation,
            IKeyHelper keyHelper)
        {
            if (settingsFileLocation == null)
                return;

            try
            {
                using (System.IO.TextReader tr = new System.IO.StreamReader(
                    System.IO.File.Open(settingsFileLocation, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)))
                {
                    string fileLine;
                    while ((fileLine = tr.ReadLine()) != null)
                    {
                        // Lines not starting with # are ignored; an empty line makes the index
                        // throw, which ends the load through the catch, with earlier lines already
                        // applied.
                        if (fileLine[0] == '#')
                        {
                            // The number of $ signs sets how many keys are read from the line.
                            int num_shortcuts = fileLine.Count(x => x == '$');

                            // The name is the text between # and the first *, e.g. "Save" from
                            // "#Save*$Ctrl+S%$F2%". A line without * throws and ends the load.
                            string keyString_name = fileLine.Substring(1, fileLine.IndexOf("*") - 1);

                            // Clear existing shortcuts for this command
                            for (int i = 0; i < allShortcuts.Count; i++)
                            {
                                // Every command with this name loses its shortcuts, so a line with
                                // no $ entries leaves it with none.
                                if (keyString_name == allShortcuts[i].searchableCommand.uiCommand?.Name)
                                {
                                    allShortcuts[i].shortcuts.Clear();
                                }
                            }

                            if (fileLine.Contains("$"))
                            {
                                string parsedSequence = fileLine;
                                // Keeps the text from after * through the last %, e.g.
                                // "$Ctrl+S%$F2%".
                                parsedSequence = parsedSequence.Substring(
                                    parsedSequence.IndexOf("*") + 1,
                                    parsedSequence.LastIndexOf("%") - parsedSequence.IndexOf("*"));

                                // Parse shortcuts from the file line
                                var file_shortcuts = new System.Collections.Generic.List<string>();
                                for (int j = num_shortcuts; j > 0; j--)
                                {
                                    // Assumes the remaining text starts with $, and takes what
                                    // lies between it and the first %. "$Ctrl+S%$F2%" yields
                                    // "Ctrl+S"; the step below then leaves "$F2%", which yields
                                    // "F2".
                                    string keyString_value = parsedSequence.Substring(
                                        parsedSequence.IndexOf("$") + 1,
                                        parsedSequence.IndexOf("%") - 1);

                                    if (j > 1)
                                    {
                                        parsedSequence = parsedSequence.Substring(
                                            parsedSequence.IndexOf("%") + 1,
                                            parsedSequence.LastIndexOf("%") - parsedSequence.IndexOf("%"));
                                    }

                                    file_shortcuts.Add(keyString_value);
                                }

                                // Apply shortcuts
                                for (int i = 0; i < allShortcuts.Count; i++)
                                {
                                    if (keyString_name == allShortcuts[i].searchableCommand.uiCommand?.Name)
                                    {
                                        // The same list object is assigned, so commands sharing a
                                        // name also share one list.
                                        allShortcuts[i].shortcuts = file_shortcuts;
                                    }
                                    else
                                    {
                                        // Prevent user from assigning the same shortcut to two commands
                                        for (int j = allShortcuts[i].shortcuts.Count - 1; j >= 0; j--)
                                        {
                                            for (int k = 0; k < num_shortcuts; k++)
                                            {
                                                if (allShortcuts[i].shortcuts[j] == file_shortcuts[k])
                                                {
                                                    allShortcuts[i].shortcuts.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    tr.Close();
                }
            }
            catch (Exception)
            {
                // Error reading shortcuts file
            }
        }

        /// <summary>
        /// Assign input gesture text to menu/command tree items for display.
        /// </summary>
        public static void AssignShortcutsToMenu(
            System.Collections.Generic.IList<ISearchableUICommand> commands,
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts)
        {
            if (commands == null)
                return;

            foreach (var command in commands)
            {
                if (command.hasChildren)
                {
                    AssignShortcutsToMenu(command.searchableChildren, allShortcuts);
                }
                else
                {
                    // Reset first so a command with no shortcut shows no text.
                    command.InputGestureText = string.Empty;

                    foreach (var shortcut in allShortcuts)
                    {
                        // Matches by uiCommand reference and shows at most the first two keys,
                        // e.g. Ctrl+S and F2 give "Ctrl+S , F2".
                        if (shortcut.searchableCommand.uiCommand == command.uiCommand)
                        {
                            for (int i = 0; i < 2 && i < shortcut.shortcuts.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(shortcut.shortcuts[i]))
                                {
                                    if (shortcut.shortcuts.Count == 1)
                                    {
                                        command.InputGestureText = shortcut.shortcuts[i];
                                    }
                                    else if (shortcut.shortcuts.Count > 1)
                                    {
                                        if (i == 0)
                                        {
                                            command.InputGestureText = shortcut.shortcuts[i];
                                        }
                                        else if (i == 1)
                                        {
                                            command.InputGestureText =
                                                command.InputGestureText + " , " + shortcut.shortcuts[i];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear and rebuild all key bindings from the shortcut list.
        /// </summary>
        public static void AddBindings(
            System.Collections.Generic.IList<ISearchableUICommand> menu,
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts,
            IKeyHelper keyHelper)
        {
            // Clearing first keeps keys from an earlier assignment from staying bound.
            keyHelper.ClearBindings();
            AddBindings_recursive(menu, allShortcuts, keyHelper);
        }

        private static void AddBindings_recursive(
            System.Collections.Generic.IList<ISearchableUICommand> commands,
            System.Collections.Generic.IList<IKeyboardShortcut> allShortcuts,
            IKeyHelper keyHelper)
        {
            if (commands == null)
                return;

            foreach (var command in commands)
            {
                if (command == null)
                    continue;

                if (command.hasChildren)
                {
                    AddBindings_recursive(command.searchableChildren, allShortcuts, keyHelper);
                }
                else
                {
                    foreach (var shortcut in allShortcuts)
                    {
                        if (shortcut.searchableCommand.uiCommand == null)
                            continue;
                        // Matches by name rather than by reference, and binds every non-empty key,
                        // not just the two shown in the menu.
                        if (shortcut.searchableCommand.uiCommand.Name != command.uiCommand?.Name)
                            continue;

                        for (int i = 0; i < shortcut.shortcuts.Count; i++)
                        {
                            if (string.IsNullOrEmpty(shortcut.shortcuts[i]))
                                continue;

                            // Upper-casing first means a key written in any case gives the same
                            // modifiers and key.
                            string parsedShortcut = shortcut.shortcuts[i].ToUpper();
                            var modifier = keyHelper.GetModifiers(parsedShortcut);
                            keyHelper.CreateKeyBinding(
                                KeyboardShortcut.getKey(keyHelper, parsedShortcut),
                                modifier,
                                shortcut.searchableCommand.uiCommand);
                        }
                    }
                }
            }
        }
    }
}
