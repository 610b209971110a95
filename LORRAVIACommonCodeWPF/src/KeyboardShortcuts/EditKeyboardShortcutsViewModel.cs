/*
 * Lets the user edit the keyboard shortcuts of the commands in menu without touching the live list
 * until OK. The constructor copies the shortcuts into workingShortcuts, and Assign and
 * HandleResetDefaults change only those copies. Selecting a command, from the tree or by Enter in
 * the search box, goes through Select, which finds its working copy and fills CurrentActiveKeys.
 * The view shows alerts, errors, sorting and the assign box's text by handling the events; each is
 * raised with ?., so an unhandled one shows nothing. OkayAction moves the working entries into
 * liveShortcuts, then saves, binds and labels the menus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.KeyboardShortcuts;

namespace LORRAVIA.CommonCode_WPF.KeyboardShortcuts
{
    /// <summary>
    /// The keyboard shortcut editor: a tree of the commands (or the commands matching the search
    /// text), the shortcuts of the selected command, and a box where a key combination is pressed
    /// and assigned. The edits are made on copies; OK checks them for duplicates, saves them to
    /// the settings file and binds them, Cancel drops them.
    /// </summary>
    public partial class EditKeyboardShortcutsViewModel : DialogViewModelBase, IOkCancelDialogViewModel
    {
        /// <summary>
        /// Source of the tree, of the search results and of the bindings made on OK.
        /// </summary>
        private readonly IList<ISearchableUICommand> menu;
        /// <summary>
        /// The caller's list; it is changed in place, and only by OkayAction.
        /// </summary>
        private readonly IList<IKeyboardShortcut> liveShortcuts;
        /// <summary>
        /// Only ever copied, so resetting twice starts from the same defaults.
        /// </summary>
        private readonly IList<IKeyboardShortcut> defaultShortcuts;
        private readonly IKeyHelper keyHelper;
        /// <summary>
        /// Null skips saving on OK; the shortcuts are still bound and shown in the menus.
        /// </summary>
        private readonly string? settingsFileLocation;
        /// <summary>
        /// Built once from menu and put back into TopLevelCommands whenever the search text is
        /// emptied.
        /// </summary>
        private readonly List<IShortcutTreeItem> fullTree;
        /// <summary>
        /// Replaced wholesale on reset, so a reference to the old list goes stale.
        /// </summary>
        private List<IKeyboardShortcut> workingShortcuts;
        /// <summary>
        /// The working entry of the selected command; null until a command is selected or when none
        /// matches, and then Assign does nothing.
        /// </summary>
        private IKeyboardShortcut? selectedShortcut;
        private string searchBarText = string.Empty;
        private string assignText = string.Empty;
        private int currentKeysListBoxSelectedIndex = -1;
        private bool isSearch;
        /// <summary>
        /// Makes SortDescriptions fire only once, at the first selection.
        /// </summary>
        private bool sortAdded;

        public event Action? ClearAlertText;
        public event Action<string>? AddAlertTextInline;
        public event Action<string>? AddAlertTextInlineBold;
        public event Action<string>? showErrorBox;
        public event Action? SortDescriptions;
        public event Action<int>? SetAssignTextCaretIndex;
        public event Action<string>? SetAssignText;

        public EditKeyboardShortcutsViewModel(IList<ISearchableUICommand> menu, IList<IKeyboardShortcut> allShortcuts, IList<IKeyboardShortcut> defaultShortcuts, IKeyHelper keyHelper, string? settingsFileLocation = null)
        {
            this.menu = menu;
            liveShortcuts = allShortcuts;
            this.defaultShortcuts = defaultShortcuts;
            this.keyHelper = keyHelper;
            this.settingsFileLocation = settingsFileLocation;
            // Each copy gets its own key list, so assigning and removing keys leaves allShortcuts
            // untouched until OK.
            workingShortcuts = Copy(allShortcuts);
            fullTree = BuildTree(menu);
            TopLevelCommands = new ObservableCollection<IShortcutTreeItem>(fullTree);
            AssignCommand = new RelayCommand(Assign);
        }

        public override string DefaultTitle => "Keyboard Shortcuts";

        /// <summary>The command tree, or while searching the commands whose caption or tags hold the search text.</summary>
        public ObservableCollection<IShortcutTreeItem> TopLevelCommands { get; }

        /// <summary>The shortcuts of the selected command.</summary>
        public ObservableCollection<string> CurrentActiveKeys { get; } = new();

        public ICommand AssignCommand { get; }

        public string SearchBarText
        {
            get => searchBarText;
            set
            {
                // Null is stored as empty; the search reruns only when the text really changes.
                if (SetProperty(ref searchBarText, value ?? string.Empty))
                    ApplySearch();
            }
        }

        public string AssignText
        {
            get => assignText;
            set => SetProperty(ref assignText, value ?? string.Empty);
        }

        public int CurrentKeysListBoxSelectedIndex
        {
            get => currentKeysListBoxSelectedIndex;
            set => SetProperty(ref currentKeysListBoxSelectedIndex, value);
        }

        /// <summary>True while the tree shows search results rather than the whole tree.</summary>
        public bool IsSearch
        {
            get => isSearch;
            set => SetProperty(ref isSearch, value);
        }

        public void HandleCommandsTreeViewSelectedItemChanged(object item)
        {
            // Group nodes carry no searchable command, so selecting one leaves the selection as it
            // was.
            if (item is IShortcutTreeItem { searchableCommand: ISearchableUICommand command })
                Select(command);
        }

        /// <summary>
        /// Takes the key pressed in the assign box, with the modifiers held, as the shortcut text
        /// ("Ctrl+Shift+S"); Back and Delete without modifiers clear it. The text's current owner,
        /// if any, is shown.
        /// </summary>
        public void OnTextAssignPreviewKeyDown(KeyModel key)
        {
            // The prefix always comes in the order Ctrl, Shift, Alt, whatever order the keys were
            // pressed in; the Windows key adds nothing.
            ModifierKeys mods = Keyboard.Modifiers;
            string prefix = (mods.HasFlag(ModifierKeys.Control) ? "Ctrl+" : string.Empty)
                + (mods.HasFlag(ModifierKeys.Shift) ? "Shift+" : string.Empty)
                + (mods.HasFlag(ModifierKeys.Alt) ? "Alt+" : string.Empty);

            string text;
            // A modifier key alone shows just the prefix, such as "Ctrl+Shift+", which ends in "+"
            // and so is neither looked up nor assignable; with a modifier held, Back and Delete
            // form ordinary combinations.
            if (key.Key is Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin)
                text = prefix;
            else if (prefix.Length == 0 && key.Key is Key.Back or Key.Delete)
                text = string.Empty;
            else
                text = prefix + keyHelper.getUserInputString(key);

            ShowAssignText(text);
            // Only a complete combination is checked against the commands' keys.
            if (text.Length > 0 && !text.EndsWith("+"))
                ShowOwner(text);
        }

        /// <summary>A text of modifiers only ("Ctrl+") is dropped once the keys are let go.</summary>
        public void HandleTextAssign_KeyUp()
        {
            // While any modifier is still held the partial text stays, so the user can go on to
            // press the main key.
            if (AssignText.EndsWith("+") && Keyboard.Modifiers == ModifierKeys.None)
                ShowAssignText(string.Empty);
        }

        /// <summary>Escape clears the search; Enter selects the first command found.</summary>
        public void HandleSearchBarPreviewKeyDown(KeyModel key)
        {
            // Enter takes the first top-level entry with a command: in search mode the first
            // result, otherwise the first ungrouped command, if any.
            if (key.Key == Key.Escape)
                SearchBarText = string.Empty;
            else if (key.Key == Key.Enter && TopLevelCommands.FirstOrDefault(t => t.searchableCommand != null)?.searchableCommand is ISearchableUICommand first)
                Select(first);
        }

        public void HandleResetDefaults()
        {
            // The defaults replace every edit so far, but only in the working copies; Select then
            // finds the new copy for the same command and refreshes its keys.
            workingShortcuts = Copy(defaultShortcuts);
            if (selectedShortcut != null)
                Select(selectedShortcut.searchableCommand);
        }

        /// <summary>Shows which command the selected shortcut runs.</summary>
        public void HandleKeySelectionChanged()
        {
            // The index is checked against CurrentActiveKeys, which Select clears and refills.
            if (selectedShortcut == null || CurrentKeysListBoxSelectedIndex < 0 || CurrentKeysListBoxSelectedIndex >= CurrentActiveKeys.Count)
                return;
            ClearAlertText?.Invoke();
            AddAlertTextInlineBold?.Invoke(CurrentActiveKeys[CurrentKeysListBoxSelectedIndex]);
            AddAlertTextInline?.Invoke(" runs ");
            AddAlertTextInlineBold?.Invoke(selectedShortcut.searchableCommand.Caption);
        }

        /// <summary>
        /// Gives the assign text to the selected command, taking it from any command that had it.
        /// A single key without modifiers is refused unless it is a function key.
        /// </summary>
        private void Assign()
        {
            string text = AssignText.Trim();
            // A text ending in "+" holds only modifiers and is ignored, as is an empty text or a
            // missing selection.
            if (selectedShortcut == null || text.Length == 0 || text.EndsWith("+"))
                return;

            IKeyModel key = KeyboardShortcut.getKey(keyHelper, text.ToUpper());
            // Stops silently when the helper finds no key in the upper-cased text.
            if (keyHelper.IsNoneKey(key))
                return;
            // A bare key such as "S" is refused and passed to showErrorBox; a key the helper
            // counts as a function key may stand alone.
            if (keyHelper.GetModifiers(text).isNone && !keyHelper.IsFunctionKey(key))
            {
                showErrorBox?.Invoke(text);
                return;
            }

            // Takes the text from every working entry, the selected one too, so re-assigning a key
            // the command already has does not list it twice; case is ignored, so "ctrl+s" also
            // removes "Ctrl+S".
            foreach (var other in workingShortcuts)
            {
                // Walking backwards keeps RemoveAt from skipping the entry that slides into the
                // removed slot.
                for (int i = other.shortcuts.Count - 1; i >= 0; i--)
                {
                    if (string.Equals(other.shortcuts[i], text, StringComparison.OrdinalIgnoreCase))
                        other.shortcuts.RemoveAt(i);
                }
            }
            // After the loop no other working entry holds this text.
            selectedShortcut.shortcuts.Add(text);
            ShowAssignText(string.Empty);
            // Refreshes CurrentActiveKeys and the alert line for the new key.
            Select(selectedShortcut.searchableCommand);
        }

        /// <summary>OK: the edited shortcuts replace the live ones, are saved, bound and shown in the menus.</summary>
        public override void OkayAction()
        {
            try
            {
                // A duplicate keeps the dialog open with the message shown and changes nothing
                // live; only DuplicateNameException is caught.
                KeyboardShortcutHelper.check_duplicates(workingShortcuts);
            }
            catch (System.Data.DuplicateNameException ex)
            {
                ClearAlertText?.Invoke();
                AddAlertTextInline?.Invoke(ex.Message);
                return;
            }

            // Refilled in place so every holder of this list sees the edited entries; the working
            // objects themselves become the live ones.
            liveShortcuts.Clear();
            foreach (var shortcut in workingShortcuts)
                liveShortcuts.Add(shortcut);
            if (settingsFileLocation != null)
                KeyboardShortcutHelper.SaveToFile(liveShortcuts, settingsFileLocation);
            KeyboardShortcutHelper.AddBindings(menu, liveShortcuts, keyHelper);
            KeyboardShortcutHelper.AssignShortcutsToMenu(menu, liveShortcuts);
            // Runs last, after saving, binding and menu labels have all read the refilled live
            // list.
            base.OkayAction();
        }

        private void Select(ISearchableUICommand command)
        {
            // Matches on the shared UI command first, so a command placed in several menus maps to
            // one entry; reference equality of the searchable command is the fallback.
            selectedShortcut = workingShortcuts.FirstOrDefault(s => s.searchableCommand.uiCommand == command.uiCommand && s.searchableCommand.uiCommand != null)
                               ?? workingShortcuts.FirstOrDefault(s => s.searchableCommand == command);
            CurrentActiveKeys.Clear();
            foreach (string s in selectedShortcut?.shortcuts ?? Enumerable.Empty<string>())
                CurrentActiveKeys.Add(s);
            if (!sortAdded)
            {
                sortAdded = true;
                SortDescriptions?.Invoke();
            }

            // The alert shows the caption in bold, followed by ": " and the description when there
            // is one.
            ClearAlertText?.Invoke();
            AddAlertTextInlineBold?.Invoke(command.Caption);
            if (!string.IsNullOrEmpty(command.uiCommand?.Description))
                AddAlertTextInline?.Invoke(": " + command.uiCommand.Description);
        }

        private void ShowAssignText(string text)
        {
            AssignText = text;
            // Also pushes the text into the view's box and puts the caret at its end, e.g. 6 for
            // "Ctrl+S".
            SetAssignText?.Invoke(text);
            SetAssignTextCaretIndex?.Invoke(text.Length);
        }

        private void ShowOwner(string text)
        {
            // The first working entry holding the text, case ignored; the alert is cleared even
            // when no entry holds it.
            var owner = workingShortcuts.FirstOrDefault(s => s.shortcuts.Any(k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase)));
            ClearAlertText?.Invoke();
            if (owner == null)
                return;
            AddAlertTextInline?.Invoke("Currently assigned to ");
            AddAlertTextInlineBold?.Invoke(owner.searchableCommand.Caption);
        }

        private void ApplySearch()
        {
            TopLevelCommands.Clear();
            string text = SearchBarText.Trim();
            // Whitespace alone counts as no search and restores the full tree.
            IsSearch = text.Length > 0;
            if (!IsSearch)
            {
                foreach (var item in fullTree)
                    TopLevelCommands.Add(item);
                return;
            }

            // Results are a flat list of leaf commands; a command placed in several menus appears
            // once per place.
            foreach (var command in Leaves(menu))
            {
                // One substring test on the whole trimmed text, case ignored: "ave" finds "Save",
                // but "as save" does not find "Save As".
                bool matches = (command.Caption?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                               || (command.AlternateCaption?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                               || (command.tags?.Any(t => t.Contains(text, StringComparison.OrdinalIgnoreCase)) ?? false);
                if (matches)
                    TopLevelCommands.Add(new ShortcutTreeViewItem { Header = command.Caption, searchableCommand = command });
            }
        }

        private static IEnumerable<ISearchableUICommand> Leaves(IEnumerable<ISearchableUICommand>? commands)
        {
            // Depth first in menu order; null entries are skipped and groups yield only their
            // leaves.
            foreach (var command in commands ?? Enumerable.Empty<ISearchableUICommand>())
            {
                if (command == null)
                    continue;
                if (command.hasChildren)
                {
                    foreach (var leaf in Leaves(command.searchableChildren))
                        yield return leaf;
                }
                else
                {
                    yield return command;
                }
            }
        }

        private static List<IShortcutTreeItem> BuildTree(IEnumerable<ISearchableUICommand>? commands)
        {
            var items = new List<IShortcutTreeItem>();
            foreach (var command in commands ?? Enumerable.Empty<ISearchableUICommand>())
            {
                if (command == null)
                    continue;
                // Groups become bold nodes with children and no command, which is why selecting
                // them does nothing.
                if (command.hasChildren)
                    items.Add(new ShortcutTreeViewItem { Header = command.Caption, IsFontBold = true, Items = BuildTree(command.searchableChildren) });
                else
                    items.Add(new ShortcutTreeViewItem { Header = command.Caption, searchableCommand = command });
            }
            return items;
        }

        /// <summary>
        /// Only the key list is copied; the searchable command is shared with the source entry.
        /// </summary>
        private static List<IKeyboardShortcut> Copy(IEnumerable<IKeyboardShortcut> shortcuts) =>
            shortcuts.Select(s => (IKeyboardShortcut)new KeyboardShortcut(s.searchableCommand, null!) { shortcuts = new List<string>(s.shortcuts) }).ToList();
    }
}
