using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode.KeyboardShortcuts
{
    public partial class ShortcutTreeViewItem : ObservableObject , IShortcutTreeItem
    {
        /// <summary>
        /// Plain property: unlike the generated ones, changing it raises no notification.
        /// </summary>
        public string Header { get; set; } = string.Empty;
        [ObservableProperty]
        private bool isFontBold;
        //note that if you don't have any items - you must still create an empty list, NEVER null.
        //the editor inherited a bug and doesn't checknull it.
        public IList<IShortcutTreeItem> Items { get; set; } = new List<IShortcutTreeItem>();
        /// <summary>
        /// Nodes start expanded.
        /// </summary>
        [ObservableProperty]
        private bool isExpanded = true;

        public ShortcutTreeViewItem()
        { }

        public ISearchableUICommand? searchableCommand { get; set; } = null;
    }
}
