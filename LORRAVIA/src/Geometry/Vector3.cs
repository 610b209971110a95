using System;

namespace LORRAVIA
{
    /// <summary>
    /// A double precision 3D point or direction, copied by value. Invalid (all NaN) marks "no
    /// point", as the intersection routines return on a miss.
    /// </summary>
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static readonly Vector3 Invalid = new Vector3(double.NaN, double.NaN, double.NaN);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.x * s, a.y * s, a.z * s);
        public static Vector3 operator *(double s, Vector3 a) => a * s;

        public double dot(Vector3 o) => x * o.x + y * o.y + z * o.z;

        public Vector3 cross(Vector3 o) => new Vector3(y * o.z - z * o.y, z * o.x - x * o.z, x * o.y - y * o.x);

        public double length_squared() => dot(this);

        public double length() => Math.Sqrt(length_squared());

        public double distance(Vector3 o) => (this - o).length();
    }
}
