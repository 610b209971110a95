/*
 * Backs the weighting options dialog: it wraps the minimum bias angle in a validated AngleVM for
 * editing, and reading Model returns new settings with the original weighting option and the
 * edited angle.
 */
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public class WeightingOptionsDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        private readonly WeightingSettings model;
        public WeightingOptionsDialogVM(WeightingSettings model)
        {
            this.model = model;
            MinimumBiasAngleVM = new AngleVM(model.MinimumBiasAngle, MinimumBiasAngleValidator.Instance);
            showHelpButton = true;
        }

        public override string DefaultTitle => "Weighting Options";

        /// <summary>
        /// Each read builds a new object; the settings passed to the constructor are only read
        /// here.
        /// </summary>
        public WeightingSettings Model => new()
        {
            WeightingOption = this.model.WeightingOption,
            MinimumBiasAngle = this.MinimumBiasAngleVM.GetModel(),
        };

        public AngleVM MinimumBiasAngleVM { get; }
    }
}
