using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : UserControl
    {
        /// <summary>
        /// Loads the XAML layout.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
