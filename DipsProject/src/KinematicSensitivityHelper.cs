/*
 * Builds default kinematic sensitivity settings from existing kinematic analysis settings. Each of
 * the four angles gets a sweep range around its current value, widened by relativeRangeDeg on each
 * side and clamped to fixed bounds. Every range starts switched off and steps in 1 degree
 * intervals.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using System;

namespace DipsProject
{
    /// <summary>
    /// Helper methods for creating and managing KinematicSensitivitySettings
    /// </summary>
    public static class KinematicSensitivityHelper
    {
        /// <summary>
        /// Gets the kinematic sensitivity settings from the kinematic analysis settings.
        /// </summary>
        public static KinematicSensitivitySettings GetKinematicSensitivitySettingsFromKinematicAnalysisSettings(KinematicAnalysisSettings kaSettings, eIntersectionType intersectionType, SetVersusSet setVersusSet, double relativeRangeDeg = 5)
        {
            // Bounds are 0 to 90 for slope dip and friction angle, 0 to 360 for dip direction with
            // no wrap-around, and 0 to 45 for lateral limits. With the default 5 degrees, a slope
            // dip of 60 gives 55 to 65, a slope dip of 3 gives 0 to 8, and a dip direction of 358
            // gives 353 to 360 instead of wrapping to 3. Weighting is off, the chart is Cartesian
            // showing percent critical, and the intersection options come from the caller.
            return new KinematicSensitivitySettings
            {
                FailureModeOption = kaSettings.FailureModeOption,
                SlopeDip = new AngleSensitivityRange
                {
                    Apply = false,
                    Current = kaSettings.SlopeDip,
                    RangeFrom = AngleData.FromDegrees(Math.Max(kaSettings.SlopeDip.Degrees - relativeRangeDeg, 0)),
                    RangeTo = AngleData.FromDegrees(Math.Min(kaSettings.SlopeDip.Degrees + relativeRangeDeg, 90)),
                    Interval = AngleData.FromDegrees(1)
                },
                SlopeDipDirection = new AngleSensitivityRange
                {
                    Apply = false,
                    Current = kaSettings.SlopeDipDirection,
                    RangeFrom = AngleData.FromDegrees(Math.Max(kaSettings.SlopeDipDirection.Degrees - relativeRangeDeg, 0)),
                    RangeTo = AngleData.FromDegrees(Math.Min(kaSettings.SlopeDipDirection.Degrees + relativeRangeDeg, 360)),
                    Interval = AngleData.FromDegrees(1)
                },
                FrictionAngle = new AngleSensitivityRange
                {
                    Apply = false,
                    Current = kaSettings.FrictionAngle,
                    RangeFrom = AngleData.FromDegrees(Math.Max(kaSettings.FrictionAngle.Degrees - relativeRangeDeg, 0)),
                    RangeTo = AngleData.FromDegrees(Math.Min(kaSettings.FrictionAngle.Degrees + relativeRangeDeg, 90)),
                    Interval = AngleData.FromDegrees(1)
                },
                LateralLimits = new AngleSensitivityRange
                {
                    Apply = false,
                    Current = kaSettings.LateralLimits,
                    RangeFrom = AngleData.FromDegrees(Math.Max(kaSettings.LateralLimits.Degrees - relativeRangeDeg, 0)),
                    RangeTo = AngleData.FromDegrees(Math.Min(kaSettings.LateralLimits.Degrees + relativeRangeDeg, 45)),
                    Interval = AngleData.FromDegrees(1)
                },
                IsWeighted = false,
                ChartType = eKinematicSensitivityChartType.CartesianChart,
                Critical = eCriticalType.PercentCritical,
                IntersectionOptions = new IntersectionOptions
                {
                    IntersectionType = intersectionType,
                    SetVersusSet = setVersusSet
                }
            };
        }
    }
}
