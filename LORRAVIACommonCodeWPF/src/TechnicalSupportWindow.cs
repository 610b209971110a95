/*
 * Code-behind for a user control whose hyperlinks are opened through ProcessHelper.StartProcess
 * with the link's URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// Interaction logic for TechnicalSupportWindow.xaml
    /// </summary>
    public partial class TechnicalSupportWindow : UserControl
    {
        public TechnicalSupportWindow()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            CommonCode.ProcessHelper.StartProcess(e.Uri);
            // Marking the event handled stops the hyperlink's own navigation from also running.
            e.Handled = true;
        }
    }
}
