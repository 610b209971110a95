using DevExpress.Xpf.Controls;
using LORRAVIA.CommonCode;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View
{
    /// <summary>
    /// Interaction logic for WizardUC.xaml
    /// </summary>
    public partial class WizardUC : UserControl
    {

        public WizardUC()
        {
            InitializeComponent();
            // The handler is currently empty, so data context changes need no extra wiring.
            DataContextChanged += WizardUC_DataContextChanged;
        }

        private void WizardUC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void WizardControl_Finish(object sender, CancelEventArgs e)
        {
            // Only a WizardUCVM data context is handled; any other data context lets Finish
            // proceed unchanged.
            if (DataContext is WizardUCVM wiz)
            {
                e.Cancel = !wiz.Finish();
            }
        }

        /// <summary>
        /// Runs when the wizard moves forward: the view model asks the selected step (which may
        /// keep the wizard on its page) and selects the next page itself, which the bound
        /// SelectedItem shows, so the control's own move is cancelled.
        /// </summary>
        private void WizardControl_Next(object sender, CancelEventArgs e)
        {
            if (DataContext is WizardUCVM wiz)
            {
                wiz.Next();
                e.Cancel = true;
            }
        }

    }
}
