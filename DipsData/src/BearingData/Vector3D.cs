namespace DipsData.BearingData;

using System;

    /// <summary>
    /// A vector in the bearing frame: X east, Y north, Z up. Directions built from a trend and
    /// plunge are unit vectors; locations (collars, desurveyed points) are not.
    /// </summary>
    public readonly struct Vector3D : IEquatable<Vector3D> {
        public static readonly Vector3D Origin = new Vector3D(0.0, 0.0, 0.0);

        public Vector3D(double x, double y, double z) {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double DistanceTo(Vector3D other) => (this - other).Length();

        public double Dot(Vector3D other) => X * other.X + Y * other.Y + Z * other.Z;

        public Vector3D Cross(Vector3D other) =>
            new Vector3D(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        /// <summary>
        /// The unit vector in the same direction; the zero vector stays zero.
        /// </summary>
        public Vector3D Normalize() {
            var length = Length();
            return length == 0.0 ? this : this / length;
        }

        /// <summary>
        /// The angle in radians between two vectors, in [0, pi]. With limitRange the angle between
        /// the two lines is given instead, folded into [0, pi/2].
        /// </summary>
        public static double MeasureAngle(Vector3D v1, Vector3D v2, bool limitRange = false) {
            var cos = v1.Normalize().Dot(v2.Normalize());
            var angle = Math.Acos(Math.Clamp(cos, -1.0, 1.0));
            if (limitRange && angle > Math.PI / 2)
                angle = Math.PI - angle;
            return angle;
        }

        /// <summary>
        /// Rotates a vector about an axis by an angle in radians, counter-clockwise when looking
        /// down the axis (Rodrigues' formula).
        /// </summary>
        public static Vector3D Rotate(Vector3D axis, double angle, Vector3D vector) {
            var k = axis.Normalize();
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);
            return vector * cos + k.Cross(vector) * sin + k * (k.Dot(vector) * (1.0 - cos));
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3D operator -(Vector3D a) => new Vector3D(-a.X, -a.Y, -a.Z);

        public static Vector3D operator *(Vector3D a, double s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);

        public static Vector3D operator *(double s, Vector3D a) => a * s;

        public static Vector3D operator /(Vector3D a, double s) => new Vector3D(a.X / s, a.Y / s, a.Z / s);

        public static bool operator ==(Vector3D a, Vector3D b) => a.Equals(b);

        public static bool operator !=(Vector3D a, Vector3D b) => !a.Equals(b);

        public bool Equals(Vector3D other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object? obj) => obj is Vector3D other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
