/*
 * Code-behind for the keyboard-shortcut editor, which forwards user input to an
 * EditKeyboardShortcutsViewModel and lets that view model drive the visible controls through
 * delegates it calls back. On load it attaches the view model's callbacks to the methods that edit
 * the alert text, the assign box, the sort order of the current-keys list, and that show a popup.
 * Tree selection, key presses, mouse presses and list selection are each passed on to the view
 * model. Every handler acts only when the DataContext is that view model type; otherwise the input
 * is ignored.
 */
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.KeyboardShortcuts;
using LORRAVIA.CommonCode_WPF.KeyboardShortcuts;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View;

public partial class EditKeyboardShorctutsUC : UserControl
{
    public EditKeyboardShorctutsUC()
    {
        this.InitializeComponent();
        this.Loaded += EditKeyboardShorctutsUC_Loaded;
    }

    private void ClearAlertText()
    {
        AlertTextBlock.Text = string.Empty;
    }

    /// <summary>
    /// Each call appends a plain run after any existing inlines, so a message can be built up in
    /// pieces; a null piece is skipped.
    /// </summary>
    private void AddAlertTextInline(string text)
    {
        if (text != null)
        {
            this.AlertTextBlock.Inlines.Add(text);
        }
    }

    /// <summary>
    /// Same as the plain version but wraps the run in Bold, so bold and plain pieces can alternate
    /// inside one alert line.
    /// </summary>
    private void AddAlertTextInlineBold(string text)
    {
        if (text != null)
        {
            this.AlertTextBlock.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(text) { }));
        }
    }

    private void ShowErrorBox(string text)
    {
        // PointToScreen of a default Point gives the screen position of AssignButton's top-left
        // corner, so the popup's arrow points at that button; the owner is set only when the
        // Parent is a Window.
        NotificationWindow w = new NotificationWindow(AssignButton.PointToScreen(new Point()), "Single key shortcuts are not allowed (Function keys are the exception)", this.Parent as Window, "Warning");
        w.Show();
    }


    private void EditKeyboardShorctutsUC_Loaded(object sender, RoutedEventArgs e)
    {
        // Callbacks are attached only if the view model is already the DataContext when the
        // control loads; a view model set later gets no callbacks.
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            shortcutsViewModel.ClearAlertText += ClearAlertText;
            shortcutsViewModel.AddAlertTextInline += AddAlertTextInline;
            shortcutsViewModel.AddAlertTextInlineBold += AddAlertTextInlineBold;
            shortcutsViewModel.showErrorBox += ShowErrorBox;
            shortcutsViewModel.SortDescriptions += SortDescriptions;
            shortcutsViewModel.SetAssignTextCaretIndex += SetAssignTextCaretIndex;
            shortcutsViewModel.SetAssignText += SetAssignText;
        }
    }

    private void CommandsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            shortcutsViewModel.HandleCommandsTreeViewSelectedItemChanged(e.NewValue);
        }
    }

    private void SetAssignTextCaretIndex(int index)
    {
        this.AssignTextBox.CaretIndex = index;
    }

    private void SetAssignText(string input)
    {
        this.AssignTextBox.Text = input;
    }


    private void SortDescriptions()
    {
        // An empty PropertyName makes the view sort the items by their own values rather than by a
        // property; each call adds another description to the collection.
        this.CurrentKeysListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription() { PropertyName = string.Empty, Direction = System.ComponentModel.ListSortDirection.Ascending });
    }

    private void AssignTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            // While Alt is held WPF reports Key.System and puts the real key in SystemKey, so this
            // mapping lets Alt combinations be recorded as the actual key.
            var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
            shortcutsViewModel.OnTextAssignPreviewKeyDown(new KeyModel(key));
            // Marking the event handled stops the TextBox from inserting the typed character, so
            // its text changes only through SetAssignText.
            e.Handled = true;
        }
    }

    private void SearchBar_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            shortcutsViewModel.HandleSearchBarPreviewKeyDown(new KeyModel(e.Key));
        }
    }

    private void TextAssign_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            shortcutsViewModel.HandleTextAssign_KeyUp();
        }
    }

    private void CommandsTreeView_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            shortcutsViewModel.IsSearch = false;
        }
    }

    private void SearchBar_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            // An index of -1 clears the current-keys selection when the user clicks into the
            // search bar.
            shortcutsViewModel.CurrentKeysListBoxSelectedIndex = -1;
        }
    }

    private void ResetDefaults(object sender, RoutedEventArgs e)
    {
        // Because of the short-circuit, the confirmation box is shown only when the view model is
        // present, and the reset runs only on Yes.
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel && MessageBox.Show("Reset all shortcut keys to defaults?", "Reset All", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            shortcutsViewModel.HandleResetDefaults();
        }
    }

    private void CurrentKeysListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (this.DataContext is EditKeyboardShortcutsViewModel shortcutsViewModel)
        {
            shortcutsViewModel.HandleKeySelectionChanged();
        }
    }
}
