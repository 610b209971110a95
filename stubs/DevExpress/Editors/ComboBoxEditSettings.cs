// Stands in for DevExpress.Xpf.Editors' edit settings: what editor a grid column uses for its
// cells. ComboBoxEditSettings makes the cells edit through a WPF ComboBox.
using System.Collections;
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>
    /// Editor settings of a grid column; as a logical child of the column they see its
    /// DataContext, so their properties can be bound.
    /// </summary>
    public abstract class BaseEditSettings : FrameworkContentElement
    {
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// The cells are edited with a combo box listing ItemsSource, each item shown by its
    /// DisplayMember property.
    /// </summary>
    public class ComboBoxEditSettings : Settings.BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBoxEditSettings));

        public static readonly DependencyProperty DisplayMemberProperty =
            DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(ComboBoxEditSettings));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }
    }
}
