/*
 * Backs a project settings dialog whose bound properties read from and write straight into the
 * ProjectSettings model passed in, so edits change that object as they are made. Unit system and
 * orientation convention are shown through enum view-model wrappers that map each enum value to a
 * display object. On OK, a change to the cluster analysis mode while sets exist must first be
 * confirmed in a yes/no box, and the answer is left in ShouldDeleteSetsOnModeChange for the caller
 * to read. The Defaults command either resets the stored defaults and swaps in a fresh model, or
 * saves the current model as the new defaults.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Note this class needs to be public since its the DataContext for a window.
    /// </summary>
    public partial class ProjectSettingsDialogVM : DialogViewModelBase
    {
        /// <summary>
        /// Value of the cluster analysis flag at construction; OkayAction compares the model
        /// against it to tell whether the mode was switched while the dialog was open.
        /// </summary>
        readonly bool originalUseAutomaticClusterAnalysis;
        /// <summary>
        /// When false, a mode switch needs no confirmation because there are no sets that could be
        /// deleted.
        /// </summary>
        readonly bool setsExist;
        readonly IDialogLauncher dialogLauncher;
        readonly IStreamDefaultsProvider<ProjectSettings> defaultsProvider;

        /// <summary>Constructor</summary>
        /// <param name="model">Project setting</param>
        public ProjectSettingsDialogVM(ProjectSettings model, IStreamDefaultsProvider<ProjectSettings> defaultsProvider, bool setsExist)
        {
            this.model = model;
            this.defaultsProvider = defaultsProvider;
            this.originalUseAutomaticClusterAnalysis = model.UseAutomaticClusterAnalysis;
            this.setsExist = setsExist;

            // Asks whichever recipient answers DialogLauncherRequestMessage on the default
            // messenger for the launcher that later shows the confirmation box.
            dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            showHelpButton = true;
        }

        /// <summary>Gets or sets the model.</summary>
        /// <value>The model.</value>
        public ProjectSettings model { get; set; }

        public override string DefaultTitle => "Project Settings";


        public IEnumerable<UnitSystemVM> UnitSystems => EnumViewModel<eUnitSystem, UnitSystemVM>.AllOptions;

        public UnitSystemVM SelectedUnitSystem
        {
            // Maps the model's stored enum to its matching wrapper instance, so the bound selector
            // shows the current choice.
            get => EnumViewModel<eUnitSystem, UnitSystemVM>.FromEnumValue(model.ReportingUnitConvention);

            // SetProperty writes the new enum into the model through the callback and raises
            // change notification only when it differs from the current value.
            set => SetProperty(model.ReportingUnitConvention, value.enumValue,
                model, (m, v) => m.ReportingUnitConvention = v,
                nameof(SelectedUnitSystem));
        }

        /// <summary>
        /// The constructor is protected, so Metric and Imperial are the only unit system instances
        /// on offer.
        /// </summary>
        public class UnitSystemVM : EnumViewModel<eUnitSystem, UnitSystemVM>
        {
            public static readonly UnitSystemVM Metric = new(eUnitSystem.Metric, "Metric");
            public static readonly UnitSystemVM Imperial = new(eUnitSystem.Imperial, "Imperial");

            protected UnitSystemVM(eUnitSystem enumValue, string displayName) : base(enumValue,
                displayName)
            {
            }

            protected override UnitSystemVM convertToSelf()
            {
                return this;
            }
        }

        /// <summary>
        /// Builds a new array on each read, listing the four conventions in this fixed order.
        /// </summary>
        public IEnumerable<OrientationConventionVM> OrientationConventions =>
            new OrientationConventionVM[]
            {
                OrientationConventionVM.DipDipDirectionOrientation,
                OrientationConventionVM.StrikeRightDipOrientation,
                OrientationConventionVM.StrikeLeftDipOrientation,
                OrientationConventionVM.TrendPlungeOrientation,
            };


        public OrientationConventionVM SelectedOrientationConvention
        {
            get => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(
                model.ReportingOrientationConvention);

            set => SetProperty(model.ReportingOrientationConvention, value.enumValue,
                model, (m, v) => m.ReportingOrientationConvention = v,
                nameof(SelectedOrientationConvention));
        }


        public class ReportingOrientationConventionVM : EnumViewModel<eOrientationConvention,
            ReportingOrientationConventionVM>
        {
            public static readonly ReportingOrientationConventionVM DipDipDirection =
                new(eOrientationConvention.DipDipDirectionOrientation, "Dip/Dip Direction");

            public static readonly ReportingOrientationConventionVM StrikeRightDip =
                new(eOrientationConvention.StrikeRightDipOrientation, "Strike (right) / Dip");

            public static readonly ReportingOrientationConventionVM StrikeLeftDip =
                new(eOrientationConvention.StrikeLeftDipOrientation, "Strike (left) / Dip");

            public static readonly ReportingOrientationConventionVM TrendPlunge =
                new(eOrientationConvention.TrendPlungeOrientation, "Trend / Plunge");

            protected ReportingOrientationConventionVM(eOrientationConvention enumValue, string displayName) : base(
                enumValue,
                displayName)
            {
            }

            protected override ReportingOrientationConventionVM convertToSelf()
            {
                return this;
            }
        }

        public bool UseAutomaticClusterAnalysis
        {
            get => model.UseAutomaticClusterAnalysis;

            set
            {
                SetProperty(model.UseAutomaticClusterAnalysis, value,
                    model, (m, v) => m.UseAutomaticClusterAnalysis = v,
                    nameof(UseAutomaticClusterAnalysis));
            }
        }

        /// <summary>
        /// Set only when the confirmation box is shown; it stays false when OK goes through without
        /// a prompt.
        /// </summary>
        public bool ShouldDeleteSetsOnModeChange { get; private set; }

        public override void OkayAction()
        {
            // Prompts only if the flag differs from its starting value and sets exist. Example:
            // the flag was true at start and is now false, sets exist, and the user answers No, so
            // base.OkayAction is not reached.
            if (originalUseAutomaticClusterAnalysis != model.UseAutomaticClusterAnalysis && setsExist && !ShowModeChangeConfirmation())
                return;

            base.OkayAction();
        }

        bool ShowModeChangeConfirmation()
        {
            bool userCancelled;
            var shouldDelete = dialogLauncher.ShowYesNoMessageBox("Confirm Set Analysis Mode Switch",
                "Switching set analysis modes will delete all existing sets. Do you want to continue?",
                out userCancelled, false);
            ShouldDeleteSetsOnModeChange = shouldDelete;
            // OK goes on only if the user answers yes and did not cancel;
            // ShouldDeleteSetsOnModeChange keeps the yes answer even when a cancel is also
            // reported.
            return shouldDelete && !userCancelled;
        }

        [RelayCommand]
        void Defaults()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var vm = new DefaultsDlgVM(null);
            dialogLauncher.ShowDialog(vm, true, false);
            if (vm.DialogResult)
            {
                // Restoring resets the provider's stored defaults and then replaces the model
                // object. The model property raises no notification itself, so the three raises
                // below make bound controls re-read from the new object.
                if (vm.RestoreOriginal)
                {
                    defaultsProvider.ResetDefaultsToProgramDefaults();
                    this.model = defaultsProvider.Defaults();

                    OnPropertyChanged(nameof(SelectedUnitSystem));
                    OnPropertyChanged(nameof(SelectedOrientationConvention));
                    OnPropertyChanged(nameof(UseAutomaticClusterAnalysis));
                }
                else
                {
                    // Otherwise the current model is saved as the defaults, including edits not
                    // yet confirmed with OK, since bindings write to it directly.
                    defaultsProvider.SaveDefaultsToFile(model);
                }
            }
        }
    }
}
