using System.ComponentModel;

namespace LORRAVIA.CommonCode;

/// <summary>
/// providing a handler for the moving forward in the sequential wizard
/// some pages might not want this
/// </summary>
public interface IWizardNext
{
    /// <summary>
    /// Setting e.Cancel keeps the wizard on the current page.
    /// </summary>
    void OnGoForward(CancelEventArgs e);
}
