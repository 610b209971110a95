/*
 * Produces a text readout of the stereonet position under the mouse, formatted in the current
 * reporting orientation convention. Two trackers watch the mouse position and the convention.
 * Either callback rebuilds the string from its own new value plus the other tracker's current
 * value, then raises a change for MousePosition. When the active project changes to a Project, the
 * convention tracker is disposed and replaced by one bound to that project's convention.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CSharpFunctionalExtensions;

using DipsAPI;

using DipsData;
using BearingData = DipsData.BearingData;

using DipsProject.ViewModels;

using LORRAVIA.CommonCode;

using System;

namespace DipsProject
{
    public partial class StereonetMousePositionVM : ObservableObject
    {
        private readonly DynamicValueTracker<Maybe<BearingData.TrendPlunge>> mousePosition;
        private DynamicValueTracker<eOrientationConvention> reportingConvention;
        private string _mousePosition;

        public StereonetMousePositionVM(
            DynamicValue<eOrientationConvention> reportingConvention,
            DynamicValue<Maybe<BearingData.TrendPlunge>> mousePosition,
            IRaiseProjectChanged raiseProject )
        {
            this.mousePosition = new DynamicValueTracker<Maybe<BearingData.TrendPlunge>>(
                mousePosition,
                HandleOrientationChanged,
                true );
            this.reportingConvention = new DynamicValueTracker<eOrientationConvention>(
                reportingConvention,
                HandleReportingConventionChanged,
                false );

            raiseProject.ActiveProjectChanged += OnActiveProjectChanged;
            // The initial text is written to the field, so no change notification is raised during
            // construction.
            _mousePosition = BuildMousePositionString( this.reportingConvention.ValueToTrack, this.mousePosition.ValueToTrack );
        }

        private void HandleOrientationChanged( Maybe<BearingData.TrendPlunge> newTrendPlunge )
        {
            MousePosition = BuildMousePositionString( reportingConvention.ValueToTrack, newTrendPlunge );
        }

        private void HandleReportingConventionChanged( eOrientationConvention newConvention )
        {
            MousePosition = BuildMousePositionString( newConvention, mousePosition.ValueToTrack );
        }

        private static string BuildMousePositionString( eOrientationConvention reportingConvention, Maybe<BearingData.TrendPlunge> mousePosition )
        {
            // No position, or a negative plunge, shows an empty string. Because the check
            // short-circuits, Value is read only when a position exists.
            if ( mousePosition.HasNoValue || mousePosition.Value.Plunge < 0 ) { return HandleHasNoOrientation(); }
            return mousePosition.Match( tp => HandleHasOrientation( tp, reportingConvention ), HandleHasNoOrientation );
        }

        private static string HandleHasOrientation( BearingData.TrendPlunge newTrendPlunge, eOrientationConvention convention )
        {
            var (trend, plunge) = SphericalConverter.ConvertFromTrendPlunge( newTrendPlunge, convention );
            var (trendFormat, plungeFormat) = SphericalConverter.GetFormattingForPair( SphericalConverter.IsAzimuthFirstCoordinate( convention ) );
            // Trend and plunge are converted into the convention's coordinate pair, rounded to
            // whole degrees, formatted with the strings the convention calls for, and joined with
            // a slash. For example, 123.6 and 45.2 become 124 and 45 before formatting. Math.Round
            // uses banker's rounding, so 44.5 becomes 44.
            return $"{((int)Math.Round( trend )).ToString( trendFormat )}/{((int)Math.Round( plunge )).ToString( plungeFormat )}";
        }

        private static string HandleHasNoOrientation()
        {
            return string.Empty;
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the text is unchanged.
        /// </summary>
        public string MousePosition { get => _mousePosition; private set { _mousePosition = value; OnPropertyChanged(); } }

        public void OnActiveProjectChanged( object? sender, IProject newProject )
        {
            // Any other IProject implementation leaves the current convention tracker in place.
            if ( newProject is Project tableProject )
            {
                reportingConvention.Dispose();
                reportingConvention = new DynamicValueTracker<eOrientationConvention>(
                    tableProject.ReportingOrientationConvention,
                    HandleReportingConventionChanged,
                    false );
            }
        }
    }
}
