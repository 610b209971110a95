using System.ComponentModel;

namespace LORRAVIA.CommonCode {

    /// <summary>
    /// providing a handler for the finishing of the wizard.
    /// This is an independent counterpart to the IWizardNext.
    /// </summary>
    public interface IWizardFinish {
        /// <summary>
        /// Setting e.Cancel stops the wizard from finishing.
        /// </summary>
        void OnFinish(CancelEventArgs e);
    }
}
