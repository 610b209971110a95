/*
 * Code-behind for a user control whose layout is defined in XAML; its constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// Interaction logic for UpdateOptionsWindow.xaml
    /// </summary>
    public partial class UpdateOptionsWindow : UserControl
    {
        public UpdateOptionsWindow()
        {
            InitializeComponent();
        }
    }
}
