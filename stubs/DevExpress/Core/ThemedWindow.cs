// Stands in for DevExpress.Xpf.Core's ThemedWindow and HeaderItemControl: a plain WPF Window whose
// template (Themes/Generic.xaml) shows the header items in a strip above the content.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// A Window that shows the items of HeaderItemsSource, each in a HeaderItemControl, in a strip
    /// at the top right of the window; the strip picks each item's style with
    /// HeaderItemContainerStyleSelector.
    /// </summary>
    public class ThemedWindow : Window
    {
        public static readonly DependencyProperty HeaderItemsSourceProperty =
            DependencyProperty.Register(nameof(HeaderItemsSource), typeof(IEnumerable), typeof(ThemedWindow));

        public static readonly DependencyProperty HeaderItemContainerStyleSelectorProperty =
            DependencyProperty.Register(nameof(HeaderItemContainerStyleSelector), typeof(StyleSelector), typeof(ThemedWindow));

        static ThemedWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemedWindow), new FrameworkPropertyMetadata(typeof(ThemedWindow)));
        }

        public IEnumerable HeaderItemsSource
        {
            get => (IEnumerable)GetValue(HeaderItemsSourceProperty);
            set => SetValue(HeaderItemsSourceProperty, value);
        }

        public StyleSelector HeaderItemContainerStyleSelector
        {
            get => (StyleSelector)GetValue(HeaderItemContainerStyleSelectorProperty);
            set => SetValue(HeaderItemContainerStyleSelectorProperty, value);
        }
    }

    /// <summary>
    /// The container of one header item; its look comes from the style chosen for the item.
    /// </summary>
    public class HeaderItemControl : ContentControl
    {
    }

    /// <summary>
    /// The strip of header items in ThemedWindow's template; it wraps every item in a
    /// HeaderItemControl.
    /// </summary>
    public class HeaderItemsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new HeaderItemControl();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is HeaderItemControl;
    }
}
