// Stands in for DevExpress.Xpf.Bars' bar items and PopupMenu: menu items and a context menu built
// on WPF's MenuItem, Separator and ContextMenu.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// A menu entry: Content is its text and Glyph its icon.
    /// </summary>
    public abstract class BarItem : MenuItem
    {
        public object Content
        {
            get => Header;
            set => Header = value;
        }

        public ImageSource? Glyph
        {
            get => (Icon as Image)?.Source;
            set => Icon = value == null ? null : new Image { Source = value, Width = 16, Height = 16 };
        }
    }

    /// <summary>An entry that runs its Command when clicked.</summary>
    public class BarButtonItem : BarItem
    {
    }

    /// <summary>An entry that opens a submenu of its Items.</summary>
    public class BarSubItem : BarItem
    {
    }

    /// <summary>A line between entries.</summary>
    public class BarItemSeparator : Separator
    {
        public BarItemSeparator()
        {
            SetResourceReference(StyleProperty, MenuItem.SeparatorStyleKey);
        }
    }

    /// <summary>A context menu of bar items, opened by setting IsOpen.</summary>
    public class PopupMenu : ContextMenu
    {
    }
}
