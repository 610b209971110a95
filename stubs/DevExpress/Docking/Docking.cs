// Stands in for DevExpress.Xpf.Docking's DockLayoutManager, DocumentGroup and DocumentPanel: a tab
// control of document panels, and side groups laid out with a grid and a GridSplitter. The
// layout saved and restored is the plainest: each group's panels (by name) in tab order and the
// selected one.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Layout.Core;
using WpfGrid = System.Windows.Controls.Grid;

namespace DevExpress.Xpf.Docking
{
    /// <summary>
    /// Hosts the docking layout (its Content, which holds the document groups) and moves panels
    /// within it through DockController.
    /// </summary>
    public class DockLayoutManager : ContentControl
    {
        public DockLayoutManager()
        {
            DockController = new DockController(this);
        }

        public DockController DockController { get; }

        /// <summary>
        /// Brings a group or a panel forward: a panel becomes its group's selected tab; a group
        /// keeps a tab selected while it has any, and takes the focus.
        /// </summary>
        public void Activate(FrameworkElement item)
        {
            if (item is DocumentPanel panel && panel.Group is DocumentGroup owner)
            {
                owner.SelectedItem = panel;
                owner.Focus();
            }
            else if (item is DocumentGroup group)
            {
                if (group.SelectedIndex < 0 && group.Items.Count > 0)
                    group.SelectedIndex = 0;
                group.Focus();
            }
        }

        /// <summary>
        /// Writes the layout as XML: each document group of the layout, in order, with its panels'
        /// names in tab order and the name of its selected panel.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            new XElement("Layout", Groups(this).Select(g => new XElement("Group",
                new XAttribute("Selected", (g.SelectedItem as DocumentPanel)?.Name ?? string.Empty),
                g.Items.OfType<DocumentPanel>().Select(p => new XElement("Panel", new XAttribute("Name", p.Name)))))).Save(stream);
        }

        /// <summary>
        /// Reads what SaveLayoutToStream wrote: the panels of each group, matched by name, take
        /// their saved tab order (panels it does not name follow them), and the saved selected panel
        /// is selected again.
        /// </summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            var saved = XElement.Load(stream).Elements("Group").ToList();
            var groups = Groups(this).ToList();
            for (int i = 0; i < groups.Count && i < saved.Count; i++)
            {
                var names = saved[i].Elements("Panel").Select(p => (string?)p.Attribute("Name")).ToList();
                var selected = groups[i].SelectedItem as DocumentPanel;
                var ordered = groups[i].Items.OfType<DocumentPanel>()
                    .OrderBy(p => names.IndexOf(p.Name) is int k && k >= 0 ? k : int.MaxValue).ToList();
                for (int k = 0; k < ordered.Count; k++)
                {
                    if (groups[i].Items.IndexOf(ordered[k]) == k)
                        continue;
                    groups[i].Items.Remove(ordered[k]);
                    groups[i].Items.Insert(k, ordered[k]);
                }
                string? savedSelected = (string?)saved[i].Attribute("Selected");
                selected = ordered.FirstOrDefault(p => p.Name.Length > 0 && p.Name == savedSelected) ?? selected;
                if (selected != null)
                    Activate(selected);
            }
        }

        /// <summary>The document groups under the element, in the order of the logical tree.</summary>
        private static IEnumerable<DocumentGroup> Groups(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is DocumentGroup group)
                    yield return group;
                else
                    foreach (var inner in Groups(child))
                        yield return inner;
            }
        }
    }

    /// <summary>
    /// Adds, docks and closes document panels in a DockLayoutManager's layout.
    /// </summary>
    public class DockController
    {
        private readonly DockLayoutManager _manager;

        internal DockController(DockLayoutManager manager)
        {
            _manager = manager;
        }

        /// <summary>Creates an empty panel as a new tab of the group.</summary>
        public DocumentPanel AddDocumentPanel(DocumentGroup group)
        {
            var panel = new DocumentPanel();
            group.Items.Add(panel);
            return panel;
        }

        /// <summary>
        /// Fill (or None) puts the panel into the target group as its selected tab. Left, Right,
        /// Top and Bottom put it in a group of its own beside the target, with a splitter between;
        /// the panel's ItemWidth sets that group's extent (its width, or its height for Top and
        /// Bottom).
        /// </summary>
        public void Dock(DocumentPanel item, DocumentGroup target, DockType type)
        {
            item.Group?.Items.Remove(item);

            if (type is DockType.Fill or DockType.None)
            {
                target.Items.Add(item);
                target.SelectedItem = item;
                return;
            }

            var side = new DocumentGroup { IsSideGroup = true };
            side.Items.Add(item);
            side.SelectedItem = item;

            DependencyObject? parent = LogicalTreeHelper.GetParent(target) ?? System.Windows.Media.VisualTreeHelper.GetParent(target);
            var split = new WpfGrid();
            bool horizontal = type is DockType.Left or DockType.Right;
            bool sideFirst = type is DockType.Left or DockType.Top;
            GridLength extent = item.ItemWidth;

            ReplaceChild(parent, target, split);

            var splitter = new GridSplitter
            {
                ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            UIElement[] order = sideFirst ? new UIElement[] { side, splitter, target } : new UIElement[] { target, splitter, side };
            for (int i = 0; i < 3; i++)
            {
                UIElement child = order[i];
                GridLength length = child == splitter ? new GridLength(4) : child == side ? extent : new GridLength(1, GridUnitType.Star);
                if (horizontal)
                {
                    split.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
                    WpfGrid.SetColumn(child, i);
                }
                else
                {
                    split.RowDefinitions.Add(new RowDefinition { Height = length });
                    WpfGrid.SetRow(child, i);
                }
                split.Children.Add(child);
            }
        }

        /// <summary>
        /// Removes the panel from its group; a side group left empty is removed with its splitter
        /// and the docked-against item takes its place again.
        /// </summary>
        public void Close(DocumentPanel item)
        {
            DocumentGroup? group = item.Group;
            if (group == null)
                return;
            group.Items.Remove(item);

            if (group.IsSideGroup && group.Items.Count == 0 && LogicalTreeHelper.GetParent(group) is WpfGrid split)
            {
                UIElement? other = null;
                foreach (UIElement child in split.Children)
                {
                    if (child != group && child is not GridSplitter)
                        other = child;
                }
                DependencyObject? parent = LogicalTreeHelper.GetParent(split);
                split.Children.Clear();
                if (other != null)
                    ReplaceChild(parent, split, other);
            }
        }

        private static void ReplaceChild(DependencyObject? parent, UIElement oldChild, UIElement newChild)
        {
            switch (parent)
            {
                case Panel panel:
                    int index = panel.Children.IndexOf(oldChild);
                    // The grid position and dock side of the old child pass to its replacement.
                    foreach (var dp in new[] { WpfGrid.RowProperty, WpfGrid.ColumnProperty, WpfGrid.RowSpanProperty, WpfGrid.ColumnSpanProperty, DockPanel.DockProperty })
                        newChild.SetValue(dp, oldChild.GetValue(dp));
                    panel.Children.RemoveAt(index);
                    panel.Children.Insert(index, newChild);
                    break;
                case ContentControl content:
                    content.Content = null;
                    content.Content = newChild;
                    break;
                case Decorator decorator:
                    decorator.Child = null;
                    decorator.Child = newChild;
                    break;
                default:
                    throw new System.InvalidOperationException("The docking target is not inside a panel, content control or decorator.");
            }
        }
    }

    /// <summary>A tab control of document panels.</summary>
    public class DocumentGroup : TabControl
    {
        /// <summary>True for a group made to hold a panel docked at a side.</summary>
        internal bool IsSideGroup { get; set; }
    }

    /// <summary>
    /// One document tab: Caption is shown on the tab with a close button that runs CloseCommand;
    /// ItemWidth is its extent when docked at a side.
    /// </summary>
    public class DocumentPanel : TabItem
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(DocumentPanel));

        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register(nameof(ItemWidth), typeof(GridLength), typeof(DocumentPanel), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(DocumentPanel));

        public DocumentPanel()
        {
            var caption = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
            caption.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Caption)) { Source = this });

            var close = new Button { Content = "\u00D7", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), BorderThickness = new Thickness(0), Background = null, ToolTip = "Close" };
            close.SetBinding(Button.CommandProperty, new Binding(nameof(CloseCommand)) { Source = this });
            close.SetBinding(VisibilityProperty, new Binding(nameof(CloseCommand)) { Source = this, Converter = new NullToCollapsedConverter() });

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(caption);
            header.Children.Add(close);
            Header = header;
        }

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public GridLength ItemWidth
        {
            get => (GridLength)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        /// <summary>The element shown in the panel.</summary>
        public UIElement? Control => Content as UIElement;

        internal DocumentGroup? Group => ItemsControl.ItemsControlFromItemContainer(this) as DocumentGroup ?? Parent as DocumentGroup;

        private sealed class NullToCollapsedConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value == null ? Visibility.Collapsed : Visibility.Visible;

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new System.NotSupportedException();
        }
    }
}
