/*
 * Edits manual cluster analysis settings in an OK/Cancel dialog. The constructor splits the
 * settings into an AngleVM for the maximum cluster size, checked by
 * LowerHemispherePlungeAngleValidator, an observable color, and a SetStatisticsVM. GetModel builds
 * a new settings object from these and always gives it an empty InitialGuesses list, so any
 * guesses in the input settings are not carried over.
 */
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public partial class ManualClusterAnalysisVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public ManualClusterAnalysisVM(ManualClusterAnalysisSettings options)
        {
            MaximumClusterSizeAngleVM = new AngleVM(options.MaximumClusterSize, Validators.LowerHemispherePlungeAngleValidator.Instance);
            EntityColor = options.EntityColor;
            SetStatistics = new SetStatisticsVM(options.SetStatisticsSettings);
            showHelpButton = true;
        }

        public override string DefaultTitle => "Manual Cluster Analysis";
        public AngleVM MaximumClusterSizeAngleVM { get; }
        [ObservableProperty] private Color entityColor;
        public SetStatisticsVM SetStatistics { get; set; }

        public ManualClusterAnalysisSettings GetModel()
        {
            return new ManualClusterAnalysisSettings()
            {
                MaximumClusterSize = MaximumClusterSizeAngleVM.GetModel(),
                EntityColor = this.EntityColor,
                InitialGuesses = new List<TrendPlunge>(),
                SetStatisticsSettings = this.SetStatistics.GetModel()
            };
        }
    }
}
