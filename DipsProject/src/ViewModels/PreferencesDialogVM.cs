/*
 * Backs a resizable preferences dialog with a single setting, whether automatic cluster analysis
 * usage tracking is allowed, seeded from the constructor argument.
 */
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels;

public partial class PreferencesDialogVM : DialogViewModelBase, IResizableDialogViewModel
{
    #region Properties

    /// <summary>
    /// The toolkit generates the AllowAutomaticClusterAnalysisUsageTracking property, with change
    /// notification, from this field.
    /// </summary>
    [ObservableProperty]
    private bool allowAutomaticClusterAnalysisUsageTracking;

    #endregion

    #region Constructors

    public PreferencesDialogVM(bool allowAutomaticClusterAnalysisUsageTracking)
    {
        AllowAutomaticClusterAnalysisUsageTracking = allowAutomaticClusterAnalysisUsageTracking;

        showHelpButton = false;
    }
    #endregion
    #region Overrides

    public override string DefaultTitle => "Preferences";

    #endregion

    #region Implementations

    public bool isResizable => true;
    public double DialogWidth => 400;

    public double DialogHeight => 120;
    #endregion

}
