/*
 * Backs the contour options dialog by editing a working copy of ContourOptions (editCopy) through
 * bindable properties and building a new model from it on demand. Scalar properties read from and
 * write straight into editCopy. The three enum settings are offered as lists of named option
 * objects, and the selected item is looked up from the stored enum value each time it is read. The
 * custom range is edited by its own child view model, and custom colors come back from a separate
 * dialog. ContourOptionsDialogVM wraps the view model, validates the whole model when OK is
 * pressed and only then calls the base OK action.
 */
using System;
using System.Collections.Generic;
using DipsData.FeatureAnalysis;
using DipsProject.Validators;
using FluentValidation.Results;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using DipsAPI;
using CommunityToolkit.Mvvm.Input;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// <see cref="DipsAPI.ContourOptions"/> view model
    /// </summary>
    /// <remarks>
    /// This view model is coupled with ColorInterpolationDialogBase.xaml and CustomColorsDialog.xaml.
    /// These dialogs access IntervalCount, MaximumColor, MinimumColor and CustomColors properties.
    /// </remarks>
    public partial class ContourOptionsVM : ValidateableVMBase<ContourOptions>
    {
        /// <summary>
        /// Owns the editing of the custom range; its state is read back through its own GetModel
        /// when this view model builds its model.
        /// </summary>
        public CustomRangeVM CustomRangeVM { get; }
        public ContourOptionsVM(ContourOptions model) : base(model, ContourOptionsValidator.Instance)
        {
            CustomRangeVM = new CustomRangeVM(model.CustomRange, CustomRangeValidator.Instance);
        }

        /// <summary>
        /// Builds a new ContourOptions: enum settings come from the selected option objects, which
        /// mirror editCopy; the custom range comes from the child view model rather than from
        /// editCopy; everything else comes straight from editCopy.
        /// </summary>
        public override ContourOptions GetModel()
        {
            return new ContourOptions
            {
                CustomRange = CustomRangeVM.GetModel(),
                ColorInterpolationMethod = SelectedColorInterpolationMethod.enumValue,
                ContourColorTableMethod = SelectedColorTableMethod.enumValue,
                ContourMode = SelectedContourMode.enumValue,
                CustomColors = editCopy.CustomColors,
                FillAboveMaximum = editCopy.FillAboveMaximum,
                FillBelowMinimum = editCopy.FillBelowMinimum,
                Intervals = editCopy.Intervals,
                MaxColor = editCopy.MaxColor,
                MinColor = editCopy.MinColor
            };
        }

        [UseModelValidationRules(nameof(ContourOptions.Intervals))]
        public int IntervalCount
        {
            get => editCopy.Intervals;
            // SetProperty compares the old and new value, and only when they differ runs the
            // lambda that stores the value in editCopy and raises the change notification; the
            // color and fill properties below follow the same pattern.
            set => SetProperty(editCopy.Intervals, value, editCopy, (m, value) => m.Intervals = value);
        }
        public Color MinimumColor
        {
            get => editCopy.MinColor;
            set => SetProperty(editCopy.MinColor, value, editCopy, (m, value) => m.MinColor = value);
        }
        public Color MaximumColor
        {
            get => editCopy.MaxColor;
            set => SetProperty(editCopy.MaxColor, value, editCopy, (m, value) => m.MaxColor = value);
        }
        public bool FillValueLessThanMinimum
        {
            get => editCopy.FillBelowMinimum;
            set => SetProperty(editCopy.FillBelowMinimum, value, editCopy, (m, value) => m.FillBelowMinimum = value);
        }
        public bool FillValueGreaterThanMaximum
        {
            get => editCopy.FillAboveMaximum;
            set => SetProperty(editCopy.FillAboveMaximum, value, editCopy, (m, value) => m.FillAboveMaximum = value);
        }

        /// Enum Mapping Section Start ----------
        public class ColorTableMethodVM : EnumViewModel<eContourColorTableMethod, ColorTableMethodVM>
        {
            /// <summary>
            /// Each static instance pairs one enum value with the label shown to the user; these
            /// are the choices listed by ColorTableMethods.
            /// </summary>
            public static readonly ColorTableMethodVM Interpolate = new(eContourColorTableMethod.Interpolate, "Interpolate");
            public static readonly ColorTableMethodVM Custom = new(eContourColorTableMethod.Custom, "Custom");
            protected ColorTableMethodVM(eContourColorTableMethod enumValue, string displayName) : base(enumValue, displayName)
            { }
            protected override ColorTableMethodVM convertToSelf() => this;
        }
        public IEnumerable<ColorTableMethodVM> ColorTableMethods => EnumViewModel<eContourColorTableMethod, ColorTableMethodVM>.AllOptions;
        public ColorTableMethodVM SelectedColorTableMethod
        {
            // The selected option is not stored; it is looked up from the enum value in editCopy
            // on every read, so it always matches the working copy.
            get => EnumViewModel<eContourColorTableMethod, ColorTableMethodVM>.FromEnumValue(editCopy.ContourColorTableMethod);
            set
            {
                // SetProperty returns true only when the enum value actually changed, and only
                // then are the two derived flags re-announced, because they are computed from the
                // selection and raise no notification of their own.
                if(SetProperty(editCopy.ContourColorTableMethod, value.enumValue, editCopy, (m, value) => m.ContourColorTableMethod = value))
                {
                    OnPropertyChanged(nameof(IsInterpolate));
                    OnPropertyChanged(nameof(IsCustom));
                }
            }
        }
        /// <summary>
        /// For the two options defined above, exactly one of these two flags is true at any time.
        /// </summary>
        public bool IsInterpolate => SelectedColorTableMethod.enumValue == eContourColorTableMethod.Interpolate;
        public bool IsCustom => SelectedColorTableMethod.enumValue == eContourColorTableMethod.Custom;

        public class ColorInterpolationMethodVM : EnumViewModel<eColorInterpolationMethod, ColorInterpolationMethodVM>
        {
            public static readonly ColorInterpolationMethodVM HSLSaturated = new(eColorInterpolationMethod.HSLSaturated, "HSL saturated");
            public static readonly ColorInterpolationMethodVM HSLObtuse = new(eColorInterpolationMethod.HSLObtuse, "HSL obtuse");
            public static readonly ColorInterpolationMethodVM HSLAcute = new(eColorInterpolationMethod.HSLAcute, "HSL acute");
            public static readonly ColorInterpolationMethodVM RGBLinear = new(eColorInterpolationMethod.RGBLinear, "RGB linear");

            protected ColorInterpolationMethodVM(eColorInterpolationMethod enumValue, string displayName) : base(enumValue, displayName)
            { }
            protected override ColorInterpolationMethodVM convertToSelf() => this;
            
        }
        public IEnumerable<ColorInterpolationMethodVM> ColorInterpolationMethods => EnumViewModel<eColorInterpolationMethod,ColorInterpolationMethodVM>.AllOptions;
        public ColorInterpolationMethodVM SelectedColorInterpolationMethod
        {
            get => EnumViewModel<eColorInterpolationMethod, ColorInterpolationMethodVM>.FromEnumValue(editCopy.ColorInterpolationMethod);
            // Stores only the enum value of the chosen option; the getter maps it back to the
            // shared option instance.
            set => SetProperty(editCopy.ColorInterpolationMethod, value.enumValue, editCopy, (m, value) => m.ColorInterpolationMethod = value);
        }
        public class ContourModeVM : EnumViewModel<eContourMode, ContourModeVM>
        {
            public static readonly ContourModeVM Filled = new(eContourMode.Filled, "Filled");
            public static readonly ContourModeVM Lines = new(eContourMode.Lines, "Lines");
            public static readonly ContourModeVM FilledWithLines = new(eContourMode.FilledWithLines, "Filled with lines");

            protected ContourModeVM(eContourMode enumValue, string displayName) : base(enumValue, displayName)
            { }
            protected override ContourModeVM convertToSelf() => this;

        }
        public IEnumerable<ContourModeVM> ContourModes => EnumViewModel<eContourMode, ContourModeVM>.AllOptions;
        public ContourModeVM SelectedContourMode
        {
            get => EnumViewModel<eContourMode, ContourModeVM>.FromEnumValue(editCopy.ContourMode);
            set => SetProperty(editCopy.ContourMode, value.enumValue, editCopy, (m, value) => m.ContourMode = value);
        }

        /// <summary>
        /// The toolkit generates a bindable command for this method, named CustomColorsCommand.
        /// </summary>
        [RelayCommand]
        public void CustomColors()
        {
            // The dialog starts from the current custom colors; editCopy.CustomColors is only
            // replaced below if the dialog is accepted.
            CustomColorsDialogVM vm = new CustomColorsDialogVM(editCopy.CustomColors, CustomColorsValidator.Instance, "Interval", true);
            // The dialog launcher is obtained through a messenger request, and DialogResult is
            // read as soon as ShowDialog returns.
            WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowDialog(vm, true, false);
            if(vm.DialogResult)
            {
                // The accepted colors replace the list and drive the interpolation settings. With
                // five colors, IntervalCount becomes 5, MinimumColor the first color and
                // MaximumColor the last. First and Last need at least one color in the list, and
                // the three setters raise their own notifications.
                editCopy.CustomColors = vm.ColorList.Select(x => x.Color).ToList();
                IntervalCount = editCopy.CustomColors.Count;
                MinimumColor = editCopy.CustomColors.First();
                MaximumColor = editCopy.CustomColors.Last();
            }
        }
    }

    /// <summary>
    /// Dialog Wrapper for <see cref="ContourOptions"/> 
    /// </summary>
    public class ContourOptionsDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public readonly ContourOptionsVM ContourOptionsVM;
        /// <summary>
        /// The launcher is requested once from the messenger, when this dialog view model is
        /// created, and is reused for error messages.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        public ContourOptionsDialogVM(ContourOptions model)
        {
            ContourOptionsVM = new ContourOptionsVM(model);
            showHelpButton = true;
        }
        public override string DefaultTitle => "Contour Options";
        public override object ViewModel => ContourOptionsVM;

        public override void OkayAction()
        {
            // Validates the full model. On failure the dialog stays open and the validation errors
            // are shown as text in a message box that carries the dialog title.
            ValidationResult result = ContourOptionsVM.RunValidateModel();
            if (result.IsValid)
            {
                base.OkayAction();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox(DefaultTitle, result.ToString());
            }
        }
            
    }
    
}
