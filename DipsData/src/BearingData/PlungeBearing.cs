/*
 * Wraps an FPAngle as a plunge value and passes arithmetic, comparison, equality, hashing and fast
 * sine/cosine on to the wrapped angle. Every operator builds a new bearing from the FPAngle
 * result, so no range reduction happens here. TrendPlunge.EnsureBearingValidRange is where plunges
 * are folded into range.
 */
using System.Runtime.CompilerServices;

namespace DipsData.BearingData;

using System;

public struct PlungeBearing : IEquatable<PlungeBearing> {
        public readonly FPAngle FPAngle;

        /// <summary>
        /// The angle is in radians and goes through FPAngle.CreateFromRadians.
        /// </summary>
        public PlungeBearing(double angle) {
            FPAngle = FPAngle.CreateFromRadians(angle);
        }

        public PlungeBearing(FPAngle angle) {
            FPAngle = angle;
        }

        public PlungeBearing(PlungeBearing plungeBearing) : this(plungeBearing.FPAngle) {
        }

        /// <summary>
        /// Angle and EquivalentAngle both read radians from FPAngle and differ only in the flag
        /// passed to GetValueAsRadians.
        /// </summary>
        public double Angle => FPAngle.GetValueAsRadians(true);

        public double EquivalentAngle => FPAngle.GetValueAsRadians(false);

        public static PlungeBearing ANGLE_0 = new(FPAngle.ANGLE_0);
        public static PlungeBearing ANGLE_90 = new(FPAngle.ANGLE_90);
        public static PlungeBearing ANGLE_180 = new(FPAngle.ANGLE_180);
        public static PlungeBearing ANGLE_270 = new(FPAngle.ANGLE_270);
        public static PlungeBearing ANGLE_360 = new(FPAngle.ANGLE_360);

        public static PlungeBearing operator +(PlungeBearing a, PlungeBearing b) {
            return new PlungeBearing(a.FPAngle + b.FPAngle);
        }

        public static PlungeBearing operator -(PlungeBearing a, PlungeBearing b) {
            return new PlungeBearing(a.FPAngle - b.FPAngle);
        }

        public static PlungeBearing operator *(double a, PlungeBearing b) {
            return new PlungeBearing(a * b.FPAngle);
        }

        public static PlungeBearing operator %(PlungeBearing a, PlungeBearing b) {
            return new PlungeBearing(a.FPAngle % b.FPAngle);
        }

        public static bool operator ==(PlungeBearing a, PlungeBearing b) => a.FPAngle == b.FPAngle;

        public static bool operator !=(PlungeBearing a, PlungeBearing b) => a.FPAngle != b.FPAngle;

        public static bool operator >(PlungeBearing a, PlungeBearing b) => a.FPAngle > b.FPAngle;

        public static bool operator <(PlungeBearing a, PlungeBearing b) => a.FPAngle < b.FPAngle;

        public static bool operator >=(PlungeBearing a, PlungeBearing b) => a.FPAngle >= b.FPAngle;

        public static bool operator <=(PlungeBearing a, PlungeBearing b) => a.FPAngle <= b.FPAngle;

        /// <summary>
        /// This is an inclusive range test with no wrap-around, and from and to may come in either
        /// order; e.g. x = 30°, from = 60°, to = 20° checks 20° ≤ 30° ≤ 60° and returns true.
        /// </summary>
        public static bool IsPlungeBetween(PlungeBearing plungeBearing, PlungeBearing from, PlungeBearing to) {
            if (from < to)
                return plungeBearing >= from && plungeBearing <= to;
            return plungeBearing >= to && plungeBearing <= from;
        }

        public double Sin() {
            return FPFastTrigonometry.FastSin(FPAngle);
        }

        public double Cos() {
            return FPFastTrigonometry.FastCos(FPAngle);
        }

        /// <summary>
        /// Plunge is the arcsine of -Z, so a downward vector (negative Z) gives a positive plunge,
        /// matching z = -sin(plunge) in TrendPlunge; the vector should be unit length for the
        /// arcsine to be defined.
        /// </summary>
        public static PlungeBearing GetPlungeFromVector(Vector3D vector) {
            return new PlungeBearing(FPFastInverseTrigonometry.FastAsin(-vector.Z));
        }

        /// <summary>
        /// Equality compares only the wrapped FPAngle, the same as ==.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || !(obj is PlungeBearing))
                return false;
            return FPAngle == ((PlungeBearing) obj).FPAngle;
        }

        public bool Equals(PlungeBearing other) {
            return this == other;
        }

        public override int GetHashCode() {
            return FPAngle.GetHashCode();
        }
    }
