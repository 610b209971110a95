/*
 * Edits a trend/plunge bearing as two angles in the spherical convention held by a shared value.
 * The constructor and OnOrientationTypeChange convert the bearing into two AngleVMs. They choose
 * trend or plunge validators and labels by whether azimuth comes first, and set visibility from
 * ShowAzimuth and ShowTilt. An edit to either angle converts back through UpdateBearing into
 * Bearing, whose setter pushes the converted angles to both AngleVMs. Dispose removes the handler
 * on the convention, which otherwise keeps referencing this object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsData.BearingData;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using System;
using System.ComponentModel;
using BearingData = DipsData.BearingData;

namespace DipsProject.ViewModels
{
    public partial class SphericalCoordinatesVM : ObservableObject, IDisposable
    {
        //Fields
        static readonly AbstractValidator<AngleData> trendValidator = CompassTrendAngleValidator.Instance;
        /// <summary>
        /// Static, so one validator instance serves every SphericalCoordinatesVM.
        /// </summary>
        static readonly AbstractValidator<AngleData> plungeValidator = LowerHemispherePlungeAngleValidator.Instance;
        DynamicValue<eOrientationConvention> _convention;

        //Constructor
        public SphericalCoordinatesVM(BearingData.TrendPlunge bearing, DynamicValue<eOrientationConvention> convention, bool showAzimuth = true, bool showTilt = true)
        {
            _convention = convention;
            // Undone in Dispose.
            _convention.ValueChanged += OnOrientationTypeChange;
            ShowAzimuth = showAzimuth;
            ShowTilt = showTilt;
            this.bearing = bearing;

            (double, double) coordinates = SphericalConverter.ConvertFromTrendPlunge(bearing, _convention.Value);

            // Decides which coordinate gets the trend validator and which one follows ShowAzimuth.
            bool azFirst = SphericalConverter.IsAzimuthFirstCoordinate(_convention.Value);

            // Backing fields are set directly, so no change notifications are raised during
            // construction.
            coord1VM = new AngleVM(AngleData.FromDegrees(coordinates.Item1), azFirst ? trendValidator : plungeValidator);
            coord2VM = new AngleVM(AngleData.FromDegrees(coordinates.Item2), azFirst ? plungeValidator : trendValidator);
            Coord1VM.PropertyChanged += OnCoord1Changed;
            Coord2VM.PropertyChanged += OnCoord2Changed;

            (string, string) labels = SphericalConverter.GetLabels(_convention.Value);
            coord1Label = LabelHelper.CreateLabelWithUnit(labels.Item1, UnitDefinition.AngleDegree.Unit, true);
            coord2Label = LabelHelper.CreateLabelWithUnit(labels.Item2, UnitDefinition.AngleDegree.Unit, true);

            // For example, with azimuth first, coordinate 1 is visible only when ShowAzimuth is
            // true and coordinate 2 only when ShowTilt is true.
            isCoord1Visible = azFirst ? ShowAzimuth : ShowTilt;
            isCoord2Visible = azFirst ? ShowTilt : ShowAzimuth;
        }

        public void Dispose()
        {
            // The AngleVMs unhooked here are the current ones, because OnOrientationTypeChange
            // moves the handlers to each replacement.
            _convention.ValueChanged -= OnOrientationTypeChange;
            Coord1VM.PropertyChanged -= OnCoord1Changed;
            Coord2VM.PropertyChanged -= OnCoord2Changed;
        }

        //Properties
        [ObservableProperty]
        private AngleVM coord1VM;
        [ObservableProperty]
        private AngleVM coord2VM;

        [ObservableProperty]
        private string coord1Label;
        [ObservableProperty]
        private string coord2Label;

        [ObservableProperty]
        private bool showAzimuth;
        [ObservableProperty]
        private bool showTilt;

        //Fields
        BearingData.TrendPlunge bearing;
        public BearingData.TrendPlunge Bearing
        {
            // The raw value is stored, and EnsureBearingValidRange(false) is applied on each read,
            // including the conversion below.
            get => bearing.EnsureBearingValidRange(false);
            set
            {
                // SetProperty returns false for an unchanged bearing, which ends the round trip
                // when setting the angles below calls back into this setter.
                if (SetProperty(ref bearing, value))
                {
                    (double, double) coordinates = SphericalConverter.ConvertFromTrendPlunge(Bearing, _convention.Value);
                    Coord1VM.AngleDegrees = coordinates.Item1;
                    Coord2VM.AngleDegrees = coordinates.Item2;
                }
            }
        }

        [ObservableProperty]
        private bool isCoord1Visible;

        [ObservableProperty]
        private bool isCoord2Visible;

        private void OnOrientationTypeChange(eOrientationConvention orientationType)
        {
            (double, double) coordinates = SphericalConverter.ConvertFromTrendPlunge(Bearing, _convention.Value);
            bool azFirst = SphericalConverter.IsAzimuthFirstCoordinate(_convention.Value);

            // The handlers are unhooked first, so the discarded AngleVMs can no longer drive
            // UpdateBearing.
            Coord1VM.PropertyChanged -= OnCoord1Changed;
            Coord2VM.PropertyChanged -= OnCoord2Changed;

            Coord1VM = new AngleVM(AngleData.FromDegrees(coordinates.Item1), azFirst ? trendValidator : plungeValidator);
            Coord2VM = new AngleVM(AngleData.FromDegrees(coordinates.Item2), azFirst ? plungeValidator : trendValidator);

            // The new AngleVMs are hooked only after construction, so creating them triggers no
            // bearing update.
            Coord1VM.PropertyChanged += OnCoord1Changed;
            Coord2VM.PropertyChanged += OnCoord2Changed;

            (string, string) labels = SphericalConverter.GetLabels(_convention.Value);
            Coord1Label = LabelHelper.CreateLabelWithUnit(labels.Item1, UnitDefinition.AngleDegree.Unit, true);
            Coord2Label = LabelHelper.CreateLabelWithUnit(labels.Item2, UnitDefinition.AngleDegree.Unit, true);

            // Recomputed because a convention change can swap which coordinate holds the azimuth.
            IsCoord1Visible = azFirst ? ShowAzimuth : ShowTilt;
            IsCoord2Visible = azFirst ? ShowTilt : ShowAzimuth;
        }

        private void UpdateBearing()
        {
            Bearing = SphericalConverter.ConvertToTrendPlunge(Coord1VM.AngleDegrees, Coord2VM.AngleDegrees, _convention.Value);
        }

        private void OnCoord1Changed(object sender, PropertyChangedEventArgs e)
        {
            // Only AngleDegrees changes update the bearing; other notifications from the AngleVM
            // are ignored.
            if (e.PropertyName == nameof(AngleVM.AngleDegrees))
            {
                UpdateBearing();
            }
        }

        private void OnCoord2Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AngleVM.AngleDegrees))
            {
                UpdateBearing();
            }
        }
    }
}
