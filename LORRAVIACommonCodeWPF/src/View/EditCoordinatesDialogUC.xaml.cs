/*
 * Code-behind for a user control whose layout is defined in XAML; its constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View
{
    /// <summary>
    /// Interaction logic for EditCoordinatesDialogUC.xaml
    /// </summary>
    public partial class EditCoordinatesDialogUC : UserControl
    {
        public EditCoordinatesDialogUC()
        {
            InitializeComponent();
        }
    }
}
