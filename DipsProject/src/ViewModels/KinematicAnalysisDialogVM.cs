/*
 * Edits kinematic analysis settings while keeping a temporary entity in step with them. Four
 * AngleVM editors and the failure mode selection hold the inputs. A change to any of them rebuilds
 * a settings object through GetModel and copies its fields onto the shared temp entity, and the
 * apply checkbox drives the entity's visibility. OK validates the rebuilt settings with
 * KinematicAnalysisSettingsValidator before the base OK handling runs.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation.Results;
using LORRAVIA.CommonCode;
using System.Collections.Generic;

namespace DipsProject.ViewModels
{
    public partial class KinematicAnalysisDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        [ObservableProperty]
        bool applyKinematicAnalysis;

        /// <summary>
        /// Shared with the caller. This view model writes settings and visibility onto it on every
        /// edit, so the entity changes while the dialog is still open.
        /// </summary>
        private readonly TempKinematicAnalysisEntity tempEntity;

        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

        public KinematicAnalysisDialogVM(TempKinematicAnalysisEntity tempEntity, bool apply, KinematicAnalysisSettings model)
        {
            this.tempEntity = tempEntity;
            // tempEntity must be assigned first. When apply is true, this setter runs
            // OnApplyKinematicAnalysisChanged, which writes tempEntity.IsVisible.
            this.ApplyKinematicAnalysis = apply;

            this.SlopeDipVM = new AngleVM(model.SlopeDip, LowerHemispherePlungeAngleValidator.Instance);
            this.SlopeDipDirectionVM = new AngleVM(model.SlopeDipDirection, CompassTrendAngleValidator.Instance);
            this.FrictionAngleVM = new AngleVM(model.FrictionAngle, ConeAngleValidator.Instance);
            this.LateralLimitsVM = new AngleVM(model.LateralLimits, LateralLimitsAngleValidator.Instance);

            // A property change of any name on an angle editor resyncs the whole temp entity.
            this.SlopeDipVM.PropertyChanged += (s, e) => UpdateTempEntitySettings();
            this.SlopeDipDirectionVM.PropertyChanged += (s, e) => UpdateTempEntitySettings();
            this.FrictionAngleVM.PropertyChanged += (s, e) => UpdateTempEntitySettings();
            this.LateralLimitsVM.PropertyChanged += (s, e) => UpdateTempEntitySettings();

            // This is set last because the setter calls UpdateTempEntitySettings, which reads all
            // four angle editors through GetModel. When the option differs from the initial null,
            // this also pushes the loaded settings onto the temp entity.
            this.SelectedFailureModeOption = EnumViewModel<eFailureModeOption, FailureModeOptionVM>.FromEnumValue(model.FailureModeOption);
            showHelpButton = true;
        }

        public override string DefaultTitle => "Kinematic Analysis";

        public KinematicAnalysisSettings GetModel() => new KinematicAnalysisSettings()
        {
            FailureModeOption = SelectedFailureModeOption.enumValue,
            SlopeDip = SlopeDipVM.GetModel(),
            SlopeDipDirection = SlopeDipDirectionVM.GetModel(),
            FrictionAngle = FrictionAngleVM.GetModel(),
            LateralLimits = LateralLimitsVM.GetModel()
        };


        public IEnumerable<FailureModeOptionVM> FailureModeOptions => EnumViewModel<eFailureModeOption, FailureModeOptionVM>.AllOptions;


        public AngleVM SlopeDipVM { get; }
        public AngleVM SlopeDipDirectionVM { get; }
        public AngleVM FrictionAngleVM { get; }
        public AngleVM LateralLimitsVM { get; }

        private FailureModeOptionVM selectedFailureModeOption;
        public FailureModeOptionVM SelectedFailureModeOption
        {
            get => selectedFailureModeOption;
            set
            {
                if (SetProperty(ref selectedFailureModeOption, value))
                {
                    OnPropertyChanged(nameof(SelectedFailureModeOption));
                    OnPropertyChanged(nameof(IsLateralLimitEnabled));
                    UpdateTempEntitySettings();
                }
            }
        }

        /// <summary>
        /// Lateral limits are editable only for these three failure modes; any other mode disables
        /// them.
        /// </summary>
        public bool IsLateralLimitEnabled
        {
            get => SelectedFailureModeOption.enumValue == eFailureModeOption.FlexuralToppling || SelectedFailureModeOption.enumValue == eFailureModeOption.PlanarSliding
                || SelectedFailureModeOption.enumValue == eFailureModeOption.DirectToppling;
        }

        /// <summary>
        /// Copies the values field by field rather than replacing the entity, so the caller's
        /// reference to tempEntity keeps seeing the edits.
        /// </summary>
        private void UpdateTempEntitySettings()
        {
            var model = GetModel();
            tempEntity.FailureModeOption = model.FailureModeOption;
            tempEntity.SlopeDip = model.SlopeDip;
            tempEntity.SlopeDipDirection = model.SlopeDipDirection;
            tempEntity.FrictionAngle = model.FrictionAngle;
            tempEntity.LateralLimits = model.LateralLimits;
        }

        /// <summary>
        /// Validation runs on a freshly built model. On failure the error text is shown and
        /// base.OkayAction is not called.
        /// </summary>
        public override void OkayAction()
        {
            var result = KinematicAnalysisSettingsValidator.Instance.Validate(GetModel());
            if (result.IsValid)
            {
                base.OkayAction();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox(DefaultTitle, result.ToString());
            }
        }

        partial void OnApplyKinematicAnalysisChanged(bool value)
        {
            tempEntity.IsVisible = value;
        }
    }
}
