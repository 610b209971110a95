/*
 * Edits kinematic sensitivity settings. For each of slope dip, slope dip direction, friction angle
 * and lateral limits, an AngleSensitivityRangeVM holds an apply checkbox plus current, from, to
 * and interval angles, and KinematicSensitivityVM groups the four. The dialog adds the failure
 * mode, intersection type, set-versus-set pair, chart type, critical type and weighting choices,
 * and its enable flags follow the selected failure mode and intersection type. GetModel
 * reassembles all of this into a new KinematicSensitivitySettings, which OkayAction validates
 * before calling the base OK handling. The nested and trailing option classes supply labelled
 * choices for chart and critical type.
 */
using AppAPI;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using LORRAVIA.CommonCode;
using System.Collections.ObjectModel;
using DipsProject.Validators;

namespace DipsProject.ViewModels
{
    public partial class KinematicSensitivityAnalysisDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        [ObservableProperty]
        bool weighted;

        /// <summary>
        /// Resolved once at construction by a request through the default WeakReferenceMessenger.
        /// Reading Response throws if no recipient answered, so a handler for
        /// DialogLauncherRequestMessage must already be registered.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

        public KinematicSensitivityAnalysisDialogVM(KinematicSensitivitySettings model, IList<ProtoReference<SetEntityInfo>> setList)
        {
            // This must run before the failure mode is set, because the SelectedFailureModeOption
            // setter can write KinematicSensitivityVM.LateralLimits.IsChecked.
            this.KinematicSensitivityVM = new KinematicSensitivityVM(model);
            // Running the setter here switches off lateral limits loaded from the model when the
            // mode has no lateral limits.
            SelectedFailureModeOption = EnumViewModel<eFailureModeOption, FailureModeOptionVM>.FromEnumValue(model.FailureModeOption);
            // A model without IntersectionOptions falls back to all pole intersections.
            SelectedIntersectionOption = EnumViewModel<eIntersectionType, IntersectionTypeVM>.FromEnumValue(model.IntersectionOptions?.IntersectionType ?? eIntersectionType.AllPoleIntersections);
            // The pair is restored only when both SetA and SetB are present. Otherwise no pair is
            // selected, and GetModel writes null for both sets.
            SelectedSetPair = model.IntersectionOptions?.SetVersusSet?.SetA == null || model.IntersectionOptions?.SetVersusSet?.SetB == null ? null : new SetVersusSetVM(model.IntersectionOptions.SetVersusSet.SetA, model.IntersectionOptions.SetVersusSet.SetB);
            SelectedChartType = EnumViewModel<eKinematicSensitivityChartType, KinematicSensitivityChartTypeVM>.FromEnumValue(model.ChartType);
            SelectedCriticalType = EnumViewModel<eCriticalType, CriticalTypeVM>.FromEnumValue(model.Critical);
            // SetPairs is filled from the set list by SetVersusSetVM.GetSetPairs. SelectedSetPair
            // above is built separately from the model, not picked from this collection.
            SetPairs = new ObservableCollection<SetVersusSetVM>(SetVersusSetVM.GetSetPairs(setList).ToList());
            this.Weighted = model.IsWeighted;
            showHelpButton = true;
        }

        /// <summary>
        /// Builds a new settings object on every call from the current editor state, with nothing
        /// cached. Each AngleSensitivityRange takes Apply from its range's checkbox and its four
        /// angles from the matching AngleVMs. A SetVersusSet is always created, with null sets when
        /// no pair is selected.
        /// </summary>
        public KinematicSensitivitySettings GetModel()
        {
            return new KinematicSensitivitySettings()
            {
                FailureModeOption = SelectedFailureModeOption.enumValue,
                SlopeDip = new AngleSensitivityRange()
                {
                    Apply = this.KinematicSensitivityVM.SlopeDip.IsChecked,
                    Current = this.KinematicSensitivityVM.SlopeDip.CurrentAngleVM.GetModel(),
                    RangeFrom = this.KinematicSensitivityVM.SlopeDip.FromAngleVM.GetModel(),
                    RangeTo = this.KinematicSensitivityVM.SlopeDip.ToAngleVM.GetModel(),
                    Interval = this.KinematicSensitivityVM.SlopeDip.IntervalAngleVM.GetModel()
                },
                SlopeDipDirection = new AngleSensitivityRange()
                {
                    Apply = this.KinematicSensitivityVM.SlopeDipDirection.IsChecked,
                    Current = this.KinematicSensitivityVM.SlopeDipDirection.CurrentAngleVM.GetModel(),
                    RangeFrom = this.KinematicSensitivityVM.SlopeDipDirection.FromAngleVM.GetModel(),
                    RangeTo = this.KinematicSensitivityVM.SlopeDipDirection.ToAngleVM.GetModel(),
                    Interval = this.KinematicSensitivityVM.SlopeDipDirection.IntervalAngleVM.GetModel()
                },
                FrictionAngle = new AngleSensitivityRange()
                {
                    Apply = this.KinematicSensitivityVM.FrictionAngle.IsChecked,
                    Current = this.KinematicSensitivityVM.FrictionAngle.CurrentAngleVM.GetModel(),
                    RangeFrom = this.KinematicSensitivityVM.FrictionAngle.FromAngleVM.GetModel(),
                    RangeTo = this.KinematicSensitivityVM.FrictionAngle.ToAngleVM.GetModel(),
                    Interval = this.KinematicSensitivityVM.FrictionAngle.IntervalAngleVM.GetModel()
                },
                LateralLimits = new AngleSensitivityRange()
                {
                    Apply = this.KinematicSensitivityVM.LateralLimits.IsChecked,
                    Current = this.KinematicSensitivityVM.LateralLimits.CurrentAngleVM.GetModel(),
                    RangeFrom = this.KinematicSensitivityVM.LateralLimits.FromAngleVM.GetModel(),
                    RangeTo = this.KinematicSensitivityVM.LateralLimits.ToAngleVM.GetModel(),
                    Interval = this.KinematicSensitivityVM.LateralLimits.IntervalAngleVM.GetModel()
                },
                ChartType = SelectedChartType.enumValue,
                Critical = SelectedCriticalType.enumValue,
                IsWeighted = Weighted,
                IntersectionOptions = new IntersectionOptions()
                {
                    IntersectionType = SelectedIntersectionOption.enumValue,
                    SetVersusSet = new SetVersusSet()
                    {
                        SetA = this.SelectedSetPair?.SetPair.Item1,
                        SetB = this.SelectedSetPair?.SetPair.Item2
                    }
                }
            };
        }

        /// <summary>
        /// Created once in the constructor. The four range editors it holds are the ones GetModel
        /// reads.
        /// </summary>
        public KinematicSensitivityVM KinematicSensitivityVM { get; }

        public override string DefaultTitle => "Kinematic Sensitivity Analysis";

        /// <summary>
        /// Each choice list comes from EnumViewModel's AllOptions for its enum type.
        /// </summary>
        public IEnumerable<FailureModeOptionVM> FailureModeOptions => EnumViewModel<eFailureModeOption, FailureModeOptionVM>.AllOptions;

        public IEnumerable<IntersectionTypeVM> IntersectionOptions => EnumViewModel<eIntersectionType, IntersectionTypeVM>.AllOptions;

        public IEnumerable<KinematicSensitivityChartTypeVM> ChartTypes => EnumViewModel<eKinematicSensitivityChartType, KinematicSensitivityChartTypeVM>.AllOptions;

        public IEnumerable<CriticalTypeVM> CriticalTypes => EnumViewModel<eCriticalType, CriticalTypeVM>.AllOptions;

        public ObservableCollection<SetVersusSetVM> SetPairs { get; }

        /// <summary>
        /// Starts at all pole intersections; the constructor then overwrites it from the model.
        /// </summary>
        private IntersectionTypeVM _selectedIntersectionOption = IntersectionTypeVM.AllPoleIntersections;
        public IntersectionTypeVM SelectedIntersectionOption

        {
            get => _selectedIntersectionOption;
            set
            {
                // Only a real change raises notifications. IsSetVersusSetEnabled is raised too,
                // because it is derived from this selection.
                if (_selectedIntersectionOption != value)
                {
                    _selectedIntersectionOption = value;
                    OnPropertyChanged(nameof(SelectedIntersectionOption));
                    OnPropertyChanged(nameof(IsSetVersusSetEnabled));
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. A null value means no pair, which
        /// GetModel turns into null SetA and SetB.
        /// </summary>
        public SetVersusSetVM? SelectedSetPair { get; set; }

        /// <summary>
        /// [ObservableProperty] generates SelectedChartType with change notification, and GetModel
        /// reads its enumValue.
        /// </summary>
        [ObservableProperty]
        KinematicSensitivityChartTypeVM selectedChartType;

        [ObservableProperty]
        CriticalTypeVM selectedCriticalType;

        private FailureModeOptionVM selectedFailureModeOption;
        public FailureModeOptionVM SelectedFailureModeOption
        {
            get => selectedFailureModeOption;
            set
            {
                // Lateral limit sensitivity is unchecked whenever a mode is chosen where
                // IsLateralLimitEnabled is false.
                if (SetProperty(ref selectedFailureModeOption, value))
                {
                    // Runs after the new value is stored, so IsLateralLimitEnabled already
                    // reflects the new mode. For example, switching to wedge sliding clears the
                    // lateral limits checkbox, and GetModel then writes Apply false for
                    // LateralLimits.
                    if (!IsLateralLimitEnabled)
                    {
                        this.KinematicSensitivityVM.LateralLimits.IsChecked = false;
                    }

                    OnPropertyChanged(nameof(SelectedFailureModeOption));
                    OnPropertyChanged(nameof(IsLateralLimitEnabled));
                    OnPropertyChanged(nameof(IsIntersectionOptionEnabled));
                }
            }
        }

        /// <summary>
        /// Dereferences SelectedFailureModeOption, so it relies on a selection having been set, as
        /// the constructor does.
        /// </summary>
        public bool IsLateralLimitEnabled => SelectedFailureModeOption.enumValue == eFailureModeOption.FlexuralToppling || SelectedFailureModeOption.enumValue == eFailureModeOption.PlanarSliding
                || SelectedFailureModeOption.enumValue == eFailureModeOption.DirectToppling;
        /// <summary>
        /// Intersection options apply only to wedge sliding and direct toppling.
        /// </summary>
        public bool IsIntersectionOptionEnabled => SelectedFailureModeOption.enumValue == eFailureModeOption.WedgeSliding
                || SelectedFailureModeOption.enumValue == eFailureModeOption.DirectToppling;
        /// <summary>
        /// Enables the set pair choice only for set-versus-set pole intersections. Its change
        /// notification comes from the SelectedIntersectionOption setter.
        /// </summary>
        public bool IsSetVersusSetEnabled => SelectedIntersectionOption.enumValue == eIntersectionType.SetVersusSetPoleIntersections;

        /// <summary>
        /// Validates a freshly built model with KinematicSensitivitySettingsValidator. On failure
        /// the error text is shown under the dialog title and base.OkayAction is not called.
        /// </summary>
        public override void OkayAction()
        {
            var result = KinematicSensitivitySettingsValidator.Instance.Validate(GetModel());
            if (result.IsValid)
            {
                base.OkayAction();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox(DefaultTitle, result.ToString());
            }
        }

        /// <summary>
        /// Pairs each chart type enum value with its display label. The protected constructor
        /// limits instances to the static fields declared here or in derived types, and
        /// convertToSelf hands the EnumViewModel base this same instance.
        /// </summary>
        public class KinematicSensitivityChartTypeVM : EnumViewModel<eKinematicSensitivityChartType, KinematicSensitivityChartTypeVM>
        {
            public static readonly KinematicSensitivityChartTypeVM Cartesian = new KinematicSensitivityChartTypeVM(eKinematicSensitivityChartType.CartesianChart, "Cartesian (X,Y)");
            public static readonly KinematicSensitivityChartTypeVM Polar = new KinematicSensitivityChartTypeVM(eKinematicSensitivityChartType.PolarChart, "Polar");

            protected KinematicSensitivityChartTypeVM(eKinematicSensitivityChartType enumValue, string displayName)
                : base(enumValue, displayName)
            {
            }

            protected override KinematicSensitivityChartTypeVM convertToSelf()
            {
                return this;
            }
        }

        /// <summary>
        /// Follows the same pattern for the critical type: percent or number, each a single static
        /// instance carrying its label.
        /// </summary>
        public class CriticalTypeVM : EnumViewModel<eCriticalType, CriticalTypeVM>
        {
            public static readonly CriticalTypeVM PercentCritical = new CriticalTypeVM(eCriticalType.PercentCritical, "Percent");
            public static readonly CriticalTypeVM NumberCritical = new CriticalTypeVM(eCriticalType.NumberCritical, "Number");

            protected CriticalTypeVM(eCriticalType enumValue, string displayName)
                : base(enumValue, displayName)
            {
            }

            protected override CriticalTypeVM convertToSelf()
            {
                return this;
            }
        }
    }

    public partial class AngleSensitivityRangeVM : ObservableObject
    {
        [ObservableProperty]
        bool isChecked;

        /// <summary>
        /// Each of the four angles gets its own AngleVM and validator, so current, from, to and
        /// interval are validated independently. IsChecked starts from apply and raises change
        /// notification through the generated property.
        /// </summary>
        public AngleSensitivityRangeVM(bool apply, DipsAPI.CoreTypes.AngleData current, FluentValidation.AbstractValidator<DipsAPI.CoreTypes.AngleData> currentValidator, 
                                                             DipsAPI.CoreTypes.AngleData from, FluentValidation.AbstractValidator<DipsAPI.CoreTypes.AngleData> fromValidator,
                                                             DipsAPI.CoreTypes.AngleData to, FluentValidation.AbstractValidator<DipsAPI.CoreTypes.AngleData> toValidator,
                                                             DipsAPI.CoreTypes.AngleData interval, FluentValidation.AbstractValidator<DipsAPI.CoreTypes.AngleData> intervalValidator)
        {
            this.IsChecked = apply;
            this.CurrentAngleVM = new AngleVM(current, currentValidator);
            this.FromAngleVM = new AngleVM(from, fromValidator);
            this.ToAngleVM = new AngleVM(to, toValidator);
            this.IntervalAngleVM = new AngleVM(interval, intervalValidator);
        }

        /// <summary>
        /// Builds a new AngleSensitivityRange from the checkbox and the four angle editors, in the
        /// same shape the dialog's GetModel assembles inline.
        /// </summary>
        public DipsAPI.AngleSensitivityRange GetModel() => new DipsAPI.AngleSensitivityRange ()
        {
            Apply = IsChecked,
            Current = this.CurrentAngleVM.GetModel(),
            RangeFrom = this.FromAngleVM.GetModel(),
            RangeTo = this.ToAngleVM.GetModel(),
            Interval = this.IntervalAngleVM.GetModel()
        };

        public AngleVM CurrentAngleVM { get; }
        public AngleVM FromAngleVM { get; }
        public AngleVM ToAngleVM { get; }
        public AngleVM IntervalAngleVM { get; }
    }

    public class KinematicSensitivityVM
    {
        /// <summary>
        /// Leaves all four ranges null, and as a private constructor it can only be called from
        /// inside this class.
        /// </summary>
        private KinematicSensitivityVM() { }

        /// <summary>
        /// Within each range, all four angles, interval included, share one validator. Slope dip
        /// uses LowerHemispherePlungeAngleValidator, slope dip direction uses
        /// CompassTrendAngleValidator, friction angle uses ConeAngleValidator, and lateral limits
        /// use LateralLimitsAngleValidator. Each of the model's four ranges is dereferenced, so
        /// none may be null.
        /// </summary>
        public KinematicSensitivityVM(DipsAPI.KinematicSensitivitySettings model)
        {
            SlopeDip = new AngleSensitivityRangeVM(model.SlopeDip.Apply, model.SlopeDip.Current, LowerHemispherePlungeAngleValidator.Instance,
                model.SlopeDip.RangeFrom, LowerHemispherePlungeAngleValidator.Instance, model.SlopeDip.RangeTo, LowerHemispherePlungeAngleValidator.Instance,
                model.SlopeDip.Interval, LowerHemispherePlungeAngleValidator.Instance);

            SlopeDipDirection = new AngleSensitivityRangeVM(model.SlopeDipDirection.Apply, model.SlopeDipDirection.Current, CompassTrendAngleValidator.Instance,
                model.SlopeDipDirection.RangeFrom, CompassTrendAngleValidator.Instance, model.SlopeDipDirection.RangeTo, CompassTrendAngleValidator.Instance,
                model.SlopeDipDirection.Interval, CompassTrendAngleValidator.Instance);

            FrictionAngle = new AngleSensitivityRangeVM(model.FrictionAngle.Apply, model.FrictionAngle.Current, ConeAngleValidator.Instance,
                model.FrictionAngle.RangeFrom, ConeAngleValidator.Instance, model.FrictionAngle.RangeTo, ConeAngleValidator.Instance,
                model.FrictionAngle.Interval, ConeAngleValidator.Instance);

            LateralLimits = new AngleSensitivityRangeVM(model.LateralLimits.Apply, model.LateralLimits.Current, LateralLimitsAngleValidator.Instance,
                model.LateralLimits.RangeFrom, LateralLimitsAngleValidator.Instance, model.LateralLimits.RangeTo, LateralLimitsAngleValidator.Instance,
                model.LateralLimits.Interval, LateralLimitsAngleValidator.Instance);
        }

        public AngleSensitivityRangeVM SlopeDip { get; set; }
        public AngleSensitivityRangeVM SlopeDipDirection { get; set; }
        public AngleSensitivityRangeVM FrictionAngle { get; set; }
        public AngleSensitivityRangeVM LateralLimits { get; set; }

        /// <summary>
        /// Yields the ranges in a fixed order: slope dip, slope dip direction, friction angle,
        /// lateral limits. Each property is read only when enumeration reaches it, so replacements
        /// made through the public setters are seen.
        /// </summary>
        public IEnumerable<AngleSensitivityRangeVM> List()
        {
            yield return SlopeDip;
            yield return SlopeDipDirection;
            yield return FrictionAngle;
            yield return LateralLimits;
        }
    }

    /// <summary>
    /// A label-only chart type option with two fixed static instances; unlike
    /// KinematicSensitivityChartTypeVM it carries no enum value.
    /// </summary>
    public class KinematicSensitivityChartType
    {
        public KinematicSensitivityChartType(string name)
        {
            Name = name;
        }
        public string Name { get; }

        /// <summary>
        /// Yields Cartesian then Polar, the same instances on every call.
        /// </summary>
        public static IEnumerable<KinematicSensitivityChartType> List()
        {
            yield return Cartesian;
            yield return Polar;
        }

        public static KinematicSensitivityChartType Cartesian { get; } = new KinematicSensitivityChartType("Cartesian (X, Y)");
        public static KinematicSensitivityChartType Polar { get; } = new KinematicSensitivityChartType("Polar (Radial)");
    }

    /// <summary>
    /// Follows the same pattern as KinematicSensitivityChartType for the critical type: a
    /// label-only option with two static instances, listed percent first and then number.
    /// </summary>
    public class CriticalType
    {
        public CriticalType(string name)
        {
            Name = name;
        }
        public string Name { get; }

        public static IEnumerable<CriticalType> List()
        {
            yield return PercentCritical;
            yield return NumberCritical;
        }

        public static CriticalType PercentCritical { get; } = new CriticalType("Percent Critical");
        public static CriticalType NumberCritical { get; } = new CriticalType("Number Critical");
    }
}
