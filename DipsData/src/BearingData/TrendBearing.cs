/*
 * Wraps an FPAngle as a trend value with the same arithmetic, comparison and trig forwarding as
 * PlungeBearing, plus wrap-aware helpers. SignedAngleDiff turns the raw difference of two trends
 * into a signed turn, and MeasureShortestAngle and IsTrendBetween build on it together with Abs
 * and Sign. Arithmetic operators do not wrap their results into a range.
 */
using System.Runtime.CompilerServices;

namespace DipsData.BearingData;

using System;

public readonly struct TrendBearing : IEquatable<TrendBearing> {
        public readonly FPAngle FPAngle;

        public TrendBearing(double angle) {
            FPAngle = FPAngle.CreateFromRadians(angle);
        }

        public TrendBearing(FPAngle angle) {
            FPAngle = angle;
        }

        public TrendBearing(TrendBearing trendBearing) : this(trendBearing.FPAngle) {
        }

        public double Angle => FPAngle.GetValueAsRadians(true);

        public double EquivalentAngle => FPAngle.GetValueAsRadians(false);

        public static TrendBearing ANGLE_0 = new(FPAngle.ANGLE_0);
        public static TrendBearing ANGLE_90 = new(FPAngle.ANGLE_90);
        public static TrendBearing ANGLE_180 = new(FPAngle.ANGLE_180);
        public static TrendBearing ANGLE_270 = new(FPAngle.ANGLE_270);
        public static TrendBearing ANGLE_360 = new(FPAngle.ANGLE_360);

        public static TrendBearing operator +(TrendBearing a, TrendBearing b) {
            return new TrendBearing(a.FPAngle + b.FPAngle);
        }

        public static TrendBearing operator -(TrendBearing a, TrendBearing b) {
            return new TrendBearing(a.FPAngle - b.FPAngle);
        }

        public static TrendBearing operator *(double a, TrendBearing b) {
            return new TrendBearing(a * b.FPAngle);
        }

        public static TrendBearing operator %(TrendBearing a, TrendBearing b) {
            return new TrendBearing(a.FPAngle % b.FPAngle);
        }

        public static bool operator ==(TrendBearing a, TrendBearing b) => a.FPAngle == b.FPAngle;

        public static bool operator !=(TrendBearing a, TrendBearing b) => a.FPAngle != b.FPAngle;

        public static bool operator >(TrendBearing a, TrendBearing b) => a.FPAngle > b.FPAngle;

        public static bool operator <(TrendBearing a, TrendBearing b) => a.FPAngle < b.FPAngle;

        public static bool operator >=(TrendBearing a, TrendBearing b) => a.FPAngle >= b.FPAngle;

        public static bool operator <=(TrendBearing a, TrendBearing b) => a.FPAngle <= b.FPAngle;

        /// <summary>
        /// This is the raw difference to minus from, with no normalization; e.g. from 350°, to 10°
        /// gives -340°.
        /// </summary>
        public static TrendBearing MeasureAngle(TrendBearing from, TrendBearing to) {
            return to - from;
        }

        public static TrendBearing MeasureShortestAngle(TrendBearing from, TrendBearing to) {
            return SignedAngleDiff(from, to);
        }

        /// <summary>
        /// Rebuilds the bearing from EquivalentAngle, the reading of FPAngle taken with the false
        /// flag.
        /// </summary>
        private static TrendBearing Norm(TrendBearing angle) {
            return new TrendBearing(angle.EquivalentAngle);
        }

        /// <summary>
        /// Normalizes the raw difference with Norm, then shifts anything above 180° down by 360° so
        /// the result is a signed turn; a normalized delta of 270° becomes -90°.
        /// </summary>
        public static TrendBearing SignedAngleDiff(TrendBearing from, TrendBearing to) {
            var delta = MeasureAngle(from, to);
            var normalizedDelta = Norm(delta);
            if (normalizedDelta > ANGLE_180)
                return normalizedDelta - ANGLE_360;
            return normalizedDelta;
        }

        /// <summary>
        /// x lies between from and to when its signed offset from from turns the same way as to (or
        /// either offset is zero) and is no larger in size; e.g. from 10°, to 50°, x 30° gives
        /// offsets 40° and 20°, same sign, 20° ≤ 40°, so the result is true.
        /// </summary>
        public static bool IsTrendBetween(TrendBearing x, TrendBearing from, TrendBearing to) {
            var angleFrom = SignedAngleDiff(from, to);
            var angleBetween = SignedAngleDiff(from, x);
            return (Sign(angleFrom) == Sign(angleBetween) || Sign(angleFrom) == 0 || Sign(angleBetween) == 0) && Abs(angleBetween) <= Abs(angleFrom);
        }

        /// <summary>
        /// The magnitude is taken from Angle in radians and wrapped back into a bearing.
        /// </summary>
        public static TrendBearing Abs(TrendBearing angle) {
            return new TrendBearing(Math.Abs(angle.Angle));
        }

        public static int Sign(TrendBearing angle) {
            return angle < ANGLE_0 ? -1 : (angle > ANGLE_0 ? 1 : 0);
        }

        public double Sin() {
            return FPFastTrigonometry.FastSin(FPAngle);
        }

        public double Cos() {
            return FPFastTrigonometry.FastCos(FPAngle);
        }

        /// <summary>
        /// Inverts the x = sin(trend)·cos(plunge), y = cos(trend)·cos(plunge) mapping in
        /// TrendPlunge, so trend is measured from +Y toward +X; Z does not affect it.
        /// </summary>
        public static TrendBearing GetTrendFromVector(Vector3D vector) {
            var val = FPFastInverseTrigonometry.FastAtan2(vector.X, vector.Y);
            return new TrendBearing(val);
        }

        public override bool Equals(object obj) {
            if (obj == null || !(obj is TrendBearing))
                return false;
            return FPAngle == ((TrendBearing) obj).FPAngle;
        }

        public bool Equals(TrendBearing other) {
            return this == other;
        }

        public override int GetHashCode() {
            return FPAngle.GetHashCode();
        }
    }
