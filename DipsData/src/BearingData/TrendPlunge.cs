/*
 * Holds an orientation as a trend/plunge pair with a cached unit vector and converts between the
 * two forms. Constructors that take bearings compute the vector with fast trig, while the vector
 * constructor keeps the normalized input and derives the bearings from it. Static helpers rotate
 * orientations, measure angles between their vectors, and fold any trend/plunge into the standard
 * range, reflecting a negative or over-steep plunge by turning the trend 180°. ReverseDirection
 * and ApplyDeclination add angles without folding, so callers that need a normalized bearing must
 * pass the result through EnsureBearingValidRange.
 */
using System.Diagnostics;

namespace DipsData.BearingData;

using System;

    [DebuggerDisplay("Trend = {Trend * 180 / 3.14159265359}° Plunge = {Plunge * 180 / 3.14159265359}°")]
    public class TrendPlunge : IEquatable<TrendPlunge> {
        /// <summary>
        /// Set once in a constructor and returned by GetVector3D; MeasureAngle and
        /// GetRotatedTrendPlunge work on it rather than on the bearings.
        /// </summary>
        private readonly Vector3D _vector;

        public TrendPlunge(TrendBearing trendBearing, PlungeBearing plungeBearing) {
            TrendBearing = trendBearing;
            PlungeBearing = plungeBearing;
            _vector = GetVector3DFromTrendPlunge(trendBearing, plungeBearing);
        }

        /// <summary>
        /// Needs a non-zero vector, because GetTrendPlungeFromVector3D returns null for the zero
        /// vector.
        /// </summary>
        public TrendPlunge(Vector3D vector) {
            _vector = vector.Normalize();
            var trendPlunge = GetTrendPlungeFromVector3D(vector);
            TrendBearing = trendPlunge.TrendBearing;
            PlungeBearing = trendPlunge.PlungeBearing;
        }

        /// <summary>
        /// Copies the bearings and recomputes the vector from them rather than copying the source's
        /// vector.
        /// </summary>
        public TrendPlunge(TrendPlunge bearing) : this(bearing.TrendBearing, bearing.PlungeBearing) {
        }

        /// <summary>
        /// Uses raw trend and plunge values
        /// </summary>
        /// <param name="trend">The trend in radians</param>
        /// <param name="plunge">The plunge in radians</param>
        public TrendPlunge(double trend, double plunge) : this(new TrendBearing(trend), new PlungeBearing(plunge)) {
        }

        public TrendPlunge(FPAngle trend, FPAngle plunge) : this(new TrendBearing(trend), new PlungeBearing(plunge)) {
        }

        public double Trend => TrendBearing.Angle;

        public FPAngle FPTrend => TrendBearing.FPAngle;

        public double Plunge => PlungeBearing.Angle;

        public FPAngle FPPlunge => PlungeBearing.FPAngle;

        public TrendBearing TrendBearing { get; protected set; }

        public PlungeBearing PlungeBearing { get; protected set; }

        #region Equality

        /// <summary>
        /// Equality and hashing use only the two bearings, not the cached vector.
        /// </summary>
        public bool Equals(TrendPlunge other) {
            if (TrendBearing.Equals(other.TrendBearing))
                return PlungeBearing.Equals(other.PlungeBearing);

            return false;
        }

        public override int GetHashCode() {
            unchecked {
                int hash = 17;
                hash = hash * 23 + TrendBearing.GetHashCode();
                hash = hash * 23 + PlungeBearing.GetHashCode();
                return hash;
            }
        }

        #endregion

        /// <summary>
        /// Points the opposite way by adding 180° to trend and negating plunge, e.g. 30°/40°
        /// becomes 210°/-40°; the result is not folded into range.
        /// </summary>
        public TrendPlunge ReverseDirection() {
            return new TrendPlunge(TrendBearing + TrendBearing.ANGLE_180, -1.0 * PlungeBearing);
        }

        /// <summary>
        /// Adds the correction to trend only, without wrapping past 360°.
        /// </summary>
        public TrendPlunge ApplyDeclination(TrendBearing declinationCorrection) {
            return new TrendPlunge(TrendBearing + declinationCorrection, PlungeBearing);
        }

        /// <summary>
        /// Returns null for the zero vector; otherwise it normalizes first so the arcsine in
        /// GetPlungeFromVector gets a unit Z.
        /// </summary>
        public static TrendPlunge? GetTrendPlungeFromVector3D(Vector3D vector) {
            if (vector.X != 0.0 || vector.Y != 0.0 || vector.Z != 0.0) {
                var normalized = vector.Normalize();
                var trend = TrendBearing.GetTrendFromVector(normalized);
                var plunge = PlungeBearing.GetPlungeFromVector(normalized);
                return new TrendPlunge(trend, plunge);
            }
            return null;
        }

        /// <summary>
        /// Gives the same result as EnsureBearingValidRange(TrendPlunge, bool).
        /// </summary>
        public static TrendPlunge GetCorrectedTrendPlunge(TrendPlunge bearing, bool allowNegativePlunge = false) {
            TrendBearing correctedTrend;
            PlungeBearing correctedPlunge;
            EnsureBearingValidRange(bearing.TrendBearing, bearing.PlungeBearing, out correctedTrend, out correctedPlunge,
                allowNegativePlunge);
            return new TrendPlunge(correctedTrend, correctedPlunge);
        }

        public Vector3D GetVector3D() {
            return _vector;
        }

        public static Vector3D GetVector3DFromTrendPlunge(TrendPlunge bearing) {
            return GetVector3DFromTrendPlunge(bearing.TrendBearing, bearing.PlungeBearing);
        }

        /// <summary>
        /// A positive plunge gives negative z, so plunge points below the horizontal; the result is
        /// unit length because sin²+cos² = 1 in both factors.
        /// </summary>
        public static Vector3D GetVector3DFromTrendPlunge(TrendBearing trend, PlungeBearing plunge) {
            var x = trend.Sin() * plunge.Cos();
            var y = trend.Cos() * plunge.Cos();
            var z = -plunge.Sin();
            return new Vector3D(x, y, z);
        }

        /// <summary>
        /// Uses the same formula on raw radians with Math trig instead of the FP fast trig.
        /// </summary>
        public static Vector3D GetVector3DFromTrendPlunge(double trend, double plunge) {
            var x = Math.Sin(trend) * Math.Cos(plunge);
            var y = Math.Cos(trend) * Math.Cos(plunge);
            var z = -Math.Sin(plunge);
            return new Vector3D(x, y, z);
        }

        /// <summary>
        /// A zero angle returns the same instance unrotated; otherwise the bearing's cached vector
        /// is rotated about the axis's cached vector.
        /// </summary>
        public static TrendPlunge? GetRotatedTrendPlunge(TrendPlunge rotationAxis, double rotationAngle,
            TrendPlunge bearing) {
            if (rotationAngle == 0.0)
                return bearing;
            var v1 = rotationAxis.GetVector3D();
            var v2 = bearing.GetVector3D();
            return GetTrendPlungeFromVector3D(Vector3D.Rotate(v1, rotationAngle, v2));
        }

        public static void EnsureBearingValidRange(TrendBearing trend, PlungeBearing plunge, out TrendBearing correctedTrend, out PlungeBearing correctedPlunge,
            bool allowNegativePlunge = false) {
            // The add-360-then-mod form keeps a negative remainder inside [0°, 360°), e.g. -30°
            // becomes 330°.
            correctedTrend = ((trend % TrendBearing.ANGLE_360) + TrendBearing.ANGLE_360) % TrendBearing.ANGLE_360;
            correctedPlunge = plunge;
            // reduce the plunge to a value between [-180, 180]
            correctedPlunge = ((correctedPlunge + PlungeBearing.ANGLE_180) % PlungeBearing.ANGLE_360 + PlungeBearing.ANGLE_360) % PlungeBearing.ANGLE_360 - PlungeBearing.ANGLE_180;
            // if the plunge is negative, we want to reflect it's direction by 180 deg along the z-axis
            if (!allowNegativePlunge && correctedPlunge < PlungeBearing.ANGLE_0) {
                // For example, trend 10° with plunge -30° becomes trend 190° with plunge 30°.
                correctedPlunge = -1.0 * correctedPlunge;
                correctedTrend = correctedTrend + TrendBearing.ANGLE_180;
            }
            // if the plunge is above 90, we want to flip it across z-axis
            if (correctedPlunge > PlungeBearing.ANGLE_90) {
                // Folds a plunge past vertical back over it, e.g. trend 10° with plunge 120°
                // becomes trend 190° with plunge 60°.
                correctedPlunge = PlungeBearing.ANGLE_180 - correctedPlunge;
                correctedTrend = correctedTrend + TrendBearing.ANGLE_180;
            }
            else if (correctedPlunge < -1.0 * PlungeBearing.ANGLE_90) {
                // This is only reachable with allowNegativePlunge; e.g. plunge -120° becomes -60°
                // and the trend turns 180°.
                correctedPlunge = -1.0 * PlungeBearing.ANGLE_180 - correctedPlunge;
                correctedTrend = correctedTrend + TrendBearing.ANGLE_180;
            }
            // Wraps again because the 180° turns above can push trend past 360°, e.g. 300° + 180°
            // = 480° becomes 120°.
            correctedTrend = ((correctedTrend % TrendBearing.ANGLE_360) + TrendBearing.ANGLE_360) % TrendBearing.ANGLE_360;
        }

        public static TrendPlunge EnsureBearingValidRange(TrendPlunge bearing, bool allowNegativePlunge = false) {
            TrendBearing correctedTrend;
            PlungeBearing correctedPlunge;
            EnsureBearingValidRange(bearing.TrendBearing, bearing.PlungeBearing, out correctedTrend, out correctedPlunge,
                allowNegativePlunge);
            return new TrendPlunge(correctedTrend, correctedPlunge);
        }

        /// <summary>
        /// Measures the angle between the two cached vectors; limit_range is passed straight to
        /// Vector3D.MeasureAngle.
        /// </summary>
        public static double MeasureAngle(TrendPlunge bearing1, TrendPlunge bearing2, bool limit_range) {
            var v1 = bearing1.GetVector3D();
            var v2 = bearing2.GetVector3D();
            return Vector3D.MeasureAngle(v1, v2, limit_range);
        }
    }

    public static class TrendPlungeExtensions {
        /// <summary>
        /// Instance-style form of the static TrendPlunge.EnsureBearingValidRange.
        /// </summary>
        public static TrendPlunge EnsureBearingValidRange(this TrendPlunge bearing, bool allowNegativePlunge = false) {
            return TrendPlunge.EnsureBearingValidRange(bearing, allowNegativePlunge);
        }
    }
