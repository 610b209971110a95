/*
 * Backs a dialog that edits kinematic analysis display options: visibility toggles, three critical
 * zone colours, a transparency percentage and three line formats.
 * KinematicAnalysisDisplayOptionsVM keeps the scalar edits in editCopy through its property
 * setters, and hands each line format to its own LineFormatVM. GetModel gathers both kinds into a
 * new options object. Two delegates passed in at construction load and store defaults, so
 * restore_defaults and set_current_defaults never reach storage directly.
 * KinematicAnalysisDisplayOptionsDialogVM wraps that view model with a title and an icon, and
 * exposes the rebuilt model as its result.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsProject.Validators;
using DipsProject.ViewModels.AnnotativeTools;
using FluentValidation.Results;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject
{
    public class KinematicAnalysisDisplayOptionsVM : ValidateableVMBase<KinematicAnalysisDisplayOptions>, IHaveDefaults
    {
        /// <summary>
        /// Called by restore_defaults to get a defaults object, which is read member by member and
        /// not kept.
        /// </summary>
        protected readonly Func<KinematicAnalysisDisplayOptions> restoreDefault;
        /// <summary>
        /// Receives the rebuilt model, and only when validation passes in set_current_defaults.
        /// </summary>
        protected readonly Action<KinematicAnalysisDisplayOptions> saveDefault;
        
        /// <summary>
        /// The three line format view models are built once here from the incoming model. Their
        /// properties are get-only, so later changes, restored defaults included, are applied to
        /// these same instances.
        /// </summary>
        public KinematicAnalysisDisplayOptionsVM(KinematicAnalysisDisplayOptions model, Func<KinematicAnalysisDisplayOptions> restoreDefault, Action<KinematicAnalysisDisplayOptions> saveDefault) : base(model, KinematicAnalysisDisplayOptionsValidator.Instance)
        {
            ConstructionLineVM = new LineFormatVM(model.ConstructionLine);
            CriticalZoneLineVM = new LineFormatVM(model.CriticalZoneLine);
            SlopePlaneLineVM = new LineFormatVM(model.SlopePlaneLine);

            this.restoreDefault = restoreDefault;
            this.saveDefault = saveDefault;
        }

        /// <summary>
        /// Builds a new options object on every call rather than returning editCopy, because the
        /// three line formats are held by their own view models and must be read back through their
        /// GetModel.
        /// </summary>
        public override KinematicAnalysisDisplayOptions GetModel() => new ()
        {
            ConstructionLine = ConstructionLineVM.GetModel(),
            CriticalZoneLine = CriticalZoneLineVM.GetModel(),
            SlopePlaneLine = SlopePlaneLineVM.GetModel(),
            CriticalZonePrimaryColor = CriticalZone_Primary,
            CriticalZoneSecondaryColor = CriticalZone_Secondary,
            CriticalZoneTertiaryColor = CriticalZone_Tertiary,
            CriticalZoneTransparencyPercentage = CriticalZoneTransparencyPercentage,
            ShowConstructionLines = ShowConstructionLines,
            ShowSlopePlaneLine = ShowSlopePlaneLine,
            ShowCriticalZoneOutline = ShowCriticalZoneOutline,
            ShowCriticalZoneFill = ShowCriticalZoneFill,
        };

        public bool ShowConstructionLines
        {
            get => editCopy.ShowConstructionLines;
            // Each setter passes SetProperty the current value, the new value, editCopy and a
            // writer callback, so the write to editCopy and any change notice go through the base
            // class.
            set => SetProperty(editCopy.ShowConstructionLines, value, editCopy, (m, v) => m.ShowConstructionLines = v);
        }

        public bool ShowCriticalZoneOutline
        {
            get => editCopy.ShowCriticalZoneOutline;
            set => SetProperty(editCopy.ShowCriticalZoneOutline, value, editCopy, (m, v) => m.ShowCriticalZoneOutline = v);
        }
        
        public bool ShowSlopePlaneLine
        {
            get => editCopy.ShowSlopePlaneLine;
            set => SetProperty(editCopy.ShowSlopePlaneLine, value, editCopy, (m, v) => m.ShowSlopePlaneLine = v);
        }
        
        public bool ShowCriticalZoneFill
        {
            get => editCopy.ShowCriticalZoneFill;
            set => SetProperty(editCopy.ShowCriticalZoneFill, value, editCopy, (m, v) => m.ShowCriticalZoneFill = v);
        }

        public LineFormatVM ConstructionLineVM { get; }
        
        public LineFormatVM CriticalZoneLineVM { get; }
        
        public LineFormatVM SlopePlaneLineVM { get; }
        
        /// <summary>
        /// The property name differs from the model member it edits; GetModel and restore_defaults
        /// map CriticalZone_Primary to CriticalZonePrimaryColor and back.
        /// </summary>
        public System.Drawing.Color CriticalZone_Primary
        {
            get => editCopy.CriticalZonePrimaryColor;
            set => SetProperty(editCopy.CriticalZonePrimaryColor, value, editCopy, (m, v) => m.CriticalZonePrimaryColor = v);
        }

        public System.Drawing.Color CriticalZone_Secondary
        {
            get => editCopy.CriticalZoneSecondaryColor;
            set => SetProperty(editCopy.CriticalZoneSecondaryColor, value, editCopy, (m, v) => editCopy.CriticalZoneSecondaryColor = v);
        }
        
        public System.Drawing.Color CriticalZone_Tertiary
        {
            get => editCopy.CriticalZoneTertiaryColor;
            set => SetProperty(editCopy.CriticalZoneTertiaryColor, value, editCopy, (m, v) => editCopy.CriticalZoneTertiaryColor = v);
        }

        /// <summary>
        /// The member name is passed with nameof, so renaming the model property without updating
        /// this reference fails at compile time.
        /// </summary>
        [UseModelValidationRules(nameof(KinematicAnalysisDisplayOptions.CriticalZoneTransparencyPercentage))]
        public double CriticalZoneTransparencyPercentage
        {
            get => editCopy.CriticalZoneTransparencyPercentage;
            set => SetProperty(editCopy.CriticalZoneTransparencyPercentage, value, editCopy, (m, v) => editCopy.CriticalZoneTransparencyPercentage = v);
        }

        /// <summary>
        /// Gets a fresh defaults object and copies it through the public setters rather than
        /// replacing editCopy, so each value goes through SetProperty. The line format colour and
        /// width are set one by one, so the same LineFormatVM instances stay in use.
        /// </summary>
        public void restore_defaults()
        {
            var defaults = this.restoreDefault();
            ShowConstructionLines = defaults.ShowConstructionLines;
            ShowSlopePlaneLine = defaults.ShowSlopePlaneLine;
            ShowCriticalZoneOutline = defaults.ShowCriticalZoneOutline;
            ConstructionLineVM.LineColor = defaults.ConstructionLine.LineColor;
            ConstructionLineVM.LineWidth = defaults.ConstructionLine.LineWidth;
            CriticalZoneLineVM.LineColor = defaults.CriticalZoneLine.LineColor;
            CriticalZoneLineVM.LineWidth = defaults.CriticalZoneLine.LineWidth;
            SlopePlaneLineVM.LineColor = defaults.SlopePlaneLine.LineColor;
            SlopePlaneLineVM.LineWidth = defaults.SlopePlaneLine.LineWidth;
            CriticalZone_Primary = defaults.CriticalZonePrimaryColor;
            CriticalZone_Secondary = defaults.CriticalZoneSecondaryColor;
            CriticalZone_Tertiary = defaults.CriticalZoneTertiaryColor;
            CriticalZoneTransparencyPercentage = defaults.CriticalZoneTransparencyPercentage;
            ShowCriticalZoneFill = defaults.ShowCriticalZoneFill;
        }

        /// <summary>
        /// Validates the current edits with RunValidateModel first, so a model the validator
        /// rejects is never handed to saveDefault.
        /// </summary>
        public void set_current_defaults()
        {
            var result = this.RunValidateModel();
            if (result.IsValid)
            {
                saveDefault(GetModel());
            }
            else
            {
                // On failure nothing is saved. A dialog launcher is fetched by sending a request
                // message on the default weak-reference messenger, so this view model holds no
                // direct reference to the UI, and the launcher shows the error box.
                var launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
                launcher.ShowErrorMessageBox("Save Current Defaults", "Invalid inputs. Cannot save current inputs as defaults.");
            }
        }
    }

    /// <summary>
    /// Thin dialog wrapper: supplies the title and icon and owns a single options view model built
    /// from the constructor arguments.
    /// </summary>
    public class KinematicAnalysisDisplayOptionsDialogVM : DialogViewModelBase
    {
        public override string DefaultTitle => "Kinematic Analysis";

        private readonly KinematicAnalysisDisplayOptionsVM modelVM;
        
        public KinematicAnalysisDisplayOptionsDialogVM(
            KinematicAnalysisDisplayOptions model,
            Func<KinematicAnalysisDisplayOptions> restoreDefault,
            Action<KinematicAnalysisDisplayOptions> saveDefault)
        {
            this.IconName = DipsIconLibraryMap.KinematicAnalysis.Name;
            modelVM = new KinematicAnalysisDisplayOptionsVM(model, restoreDefault, saveDefault);
        }

        /// <summary>
        /// Exposes the options view model, typed only as object, through the base contract.
        /// </summary>
        public override object ViewModel => modelVM;

        /// <summary>
        /// Rebuilt from the view model on every read, so callers see the edits as they stand at
        /// that moment.
        /// </summary>
        public KinematicAnalysisDisplayOptions Model => modelVM.GetModel();
    }
}
