/*
 * Code-behind for a user control whose layout is defined in XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View
{
    /// <summary>
    /// Interaction logic for DefaultsDlgUC.xaml
    /// </summary>
    public partial class DefaultsDlgUC : UserControl
    {
        public DefaultsDlgUC()
        {
            InitializeComponent();
        }
    }
}
