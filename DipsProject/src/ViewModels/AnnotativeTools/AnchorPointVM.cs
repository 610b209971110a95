/*
 * Edits one anchor point of an arrow tool and holds two forms of it at once: a spherical form
 * (trend and plunge angle view models) and a logical XY form (a Vector2DVM). The constructor fills
 * both forms from the AnchorPoint. A missing spherical point becomes 0,0 and a missing logical
 * point becomes a default Vector2D. Changing SelectedCoordinateOption converts the form that was
 * shown into the other through the stereographic projection taken from the shared projection mode,
 * so the newly shown fields describe the same position. GetModel writes both forms back whatever
 * the option, and UpdateFromAnchorPoint reloads everything when the point is moved graphically.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsProject.Validators;
using DipsStereonet;
using DipsStereonet.Drawing;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.AnnotativeTools
{
    // Edit position input for an arrow tool anchor point, with Spherical and Logical coordinate options
    public class AnchorPointVM : ObservableObject
    {
        /// <summary>
        /// Read at each option switch rather than captured once, so each conversion uses the
        /// projection method and hemisphere current at that moment.
        /// </summary>
        private readonly DynamicValue<StereonetProjectionMode> projectionMode;
        /// <summary>
        /// Backing field for the chosen option; the getter re-resolves it through FromEnumValue by
        /// its enum value.
        /// </summary>
        private AnchorCoordinateOptionVM selectedCoordinateOption;

        public string HeaderLabel { get; set; } = "Position";

        public AnchorPointVM(AnchorPoint anchorPoint, DynamicValue<StereonetProjectionMode> projectionMode)
        {
            this.projectionMode = projectionMode;

            selectedCoordinateOption = EnumViewModel<eAnchorCoordinateOption, AnchorCoordinateOptionVM>.FromEnumValue(anchorPoint.CoordinateOption);
            // Incoming trend and plunge pass through EnsureBearingValidRange with negative plunge
            // disallowed before they seed the angle editors, the same as in UpdateFromAnchorPoint.
            var bearing = DipsData.BearingData.TrendPlunge.EnsureBearingValidRange(
                new DipsData.BearingData.TrendPlunge(
                    anchorPoint.SphericalPoint?.Trend.AngleRadians ?? 0,
                    anchorPoint.SphericalPoint?.Plunge.AngleRadians ?? 0),
                allowNegativePlunge: false);

            TrendAngleVM = new AngleVM(DipsAPI.CoreTypes.AngleData.FromRadians(bearing.Trend), CompassTrendAngleValidator.Instance);
            PlungeAngleVM = new AngleVM(DipsAPI.CoreTypes.AngleData.FromRadians(bearing.Plunge), LowerHemispherePlungeAngleValidator.Instance);
            LogicalVM = new Vector2DVM(anchorPoint.LogicalPoint ?? new DipsAPI.Vector2D(), Vector2DInDrawableExtentsValidator.Instance);
        }

        public AnchorPoint GetModel()
        {
            // Both the logical and the spherical point are emitted every time; CoordinateOption
            // tells the consumer which one applies.
            return new AnchorPoint()
            {
                CoordinateOption = SelectedCoordinateOption.enumValue,
                LogicalPoint = new DipsAPI.Vector2D() { X = LogicalVM.X, Y = LogicalVM.Y },
                SphericalPoint = new DipsAPI.TrendPlunge() { Trend = TrendAngleVM.GetModel(), Plunge = PlungeAngleVM.GetModel() }
            };
        }

        public IEnumerable<AnchorCoordinateOptionVM> CoordinateOptions => EnumViewModel<eAnchorCoordinateOption, AnchorCoordinateOptionVM>.AllOptions;

        public AnchorCoordinateOptionVM SelectedCoordinateOption
        {
            // IsXYVisible and IsTrendPlungeVisible compare against the instance this lookup
            // returns for the stored enum value.
            get => EnumViewModel<eAnchorCoordinateOption, AnchorCoordinateOptionVM>.FromEnumValue(selectedCoordinateOption.enumValue);
            set
            {
                // The conversion below runs only when the option actually changes; re-selecting
                // the current option leaves both forms untouched.
                if (SetProperty(ref selectedCoordinateOption, value))
                {
                    if (value == AnchorCoordinateOptionVM.Logical)
                    {
                        // Switching to Logical projects the current trend and plunge to XY.
                        // EqualAngle maps to EQUAL_ANGLE and any other draw option to EQUAL_AREA;
                        // Upper maps to UPPER_HEMISPHERE and anything else to LOWER_HEMISPHERE.
                        var logical = StereographicProjection2D.BearingToLogical(
                            new DipsData.BearingData.TrendPlunge(TrendAngleVM.GetModel().AngleRadians, PlungeAngleVM.GetModel().AngleRadians),
                            projectionMode.Value.ProjectionMethodDrawOption == eProjectionMethodDrawOption.EqualAngle ? StereographicProjection2D.eProjectionMethod.EQUAL_ANGLE : StereographicProjection2D.eProjectionMethod.EQUAL_AREA,
                            projectionMode.Value.HemisphereDrawOption == eHemisphereDrawOption.Upper ? StereographicProjection2D.eProjectionHemisphere.UPPER_HEMISPHERE : StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE);

                        LogicalVM.X = logical.X;
                        LogicalVM.Y = logical.Y;
                    }
                    else
                    {
                        var logical = new DipsStereonet.Vector2D(LogicalVM.X, LogicalVM.Y);

                        // A logical point outside the unit circle is normalized onto it before the
                        // inverse projection. For example, (3, 4) has length 5 and becomes (0.6,
                        // 0.8), while (0.3, 0.4) is used as it is.
                        var bearing = StereographicProjection2D.LogicalToBearing(
                            logical.Length() > 1.0 ? logical.Normalize() : logical,
                            projectionMode.Value.ProjectionMethodDrawOption == eProjectionMethodDrawOption.EqualAngle ? StereographicProjection2D.eProjectionMethod.EQUAL_ANGLE : StereographicProjection2D.eProjectionMethod.EQUAL_AREA,
                            projectionMode.Value.HemisphereDrawOption == eHemisphereDrawOption.Upper ? StereographicProjection2D.eProjectionHemisphere.UPPER_HEMISPHERE : StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE);

                        // The result is normalized with negative plunge disallowed, then converted
                        // from radians to degrees for the angle editors.
                        bearing = DipsData.BearingData.TrendPlunge.EnsureBearingValidRange(bearing, allowNegativePlunge: false);

                        TrendAngleVM.AngleDegrees = DipsData.DipsUtility.RadianToDegree(bearing.Trend);
                        PlungeAngleVM.AngleDegrees = DipsData.DipsUtility.RadianToDegree(bearing.Plunge);
                    }

                    // The visibility flags derive from the selection, so their bindings are told
                    // to refresh along with it.
                    OnPropertyChanged(nameof(SelectedCoordinateOption));
                    OnPropertyChanged(nameof(IsXYVisible));
                    OnPropertyChanged(nameof(IsTrendPlungeVisible));
                }
            }
        }

        public Vector2DVM LogicalVM { get; }

        public AngleVM TrendAngleVM { get; }
        public AngleVM PlungeAngleVM { get; }

        public bool IsXYVisible => SelectedCoordinateOption == AnchorCoordinateOptionVM.Logical;
        public bool IsTrendPlungeVisible => SelectedCoordinateOption == AnchorCoordinateOptionVM.Spherical;

        public void UpdateFromAnchorPoint(AnchorPoint anchorPoint)
        {
            // The option is set first, and its conversion side effect is then overwritten by the
            // logical and spherical values assigned below, so the incoming point wins in both
            // forms.
            SelectedCoordinateOption = EnumViewModel<eAnchorCoordinateOption, AnchorCoordinateOptionVM>.FromEnumValue(anchorPoint.CoordinateOption);
            LogicalVM.X = anchorPoint.LogicalPoint?.X ?? 0;
            LogicalVM.Y = anchorPoint.LogicalPoint?.Y ?? 0;

            var bearing = DipsData.BearingData.TrendPlunge.EnsureBearingValidRange(
                new DipsData.BearingData.TrendPlunge(
                    anchorPoint.SphericalPoint?.Trend.AngleRadians ?? 0,
                    anchorPoint.SphericalPoint?.Plunge.AngleRadians ?? 0),
                allowNegativePlunge: false);
            TrendAngleVM.AngleDegrees = DipsData.DipsUtility.RadianToDegree(bearing.Trend);
            PlungeAngleVM.AngleDegrees = DipsData.DipsUtility.RadianToDegree(bearing.Plunge);
        }

        /// <summary>
        /// Selectable coordinate option that wraps eAnchorCoordinateOption with a display name;
        /// Logical and Spherical are the two instances declared here.
        /// </summary>
        public class AnchorCoordinateOptionVM : EnumViewModel<eAnchorCoordinateOption, AnchorCoordinateOptionVM>
        {
            public static readonly AnchorCoordinateOptionVM Logical = new AnchorCoordinateOptionVM(eAnchorCoordinateOption.Logical, "Logical");
            public static readonly AnchorCoordinateOptionVM Spherical = new AnchorCoordinateOptionVM(eAnchorCoordinateOption.Spherical, "Spherical");

            protected AnchorCoordinateOptionVM(eAnchorCoordinateOption enumValue, string displayName) : base(enumValue, displayName) { }
            protected override AnchorCoordinateOptionVM convertToSelf() => this;
        }
    }
}
