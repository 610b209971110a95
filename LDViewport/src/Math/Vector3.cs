namespace LDViewport;

/// <summary>
/// Single-precision 3D vector of the viewport. The world is Z-up: Up is +Z, Right is +X and
/// Forward is +Y.
/// </summary>
public struct Vector3
{
    public float X;
    public float Y;
    public float Z;

    public Vector3(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static Vector3 Zero => new(0, 0, 0);
    public static Vector3 One => new(1, 1, 1);
    public static Vector3 Up => new(0, 0, 1);
    public static Vector3 Right => new(1, 0, 0);
    public static Vector3 Left => new(-1, 0, 0);
    public static Vector3 Forward => new(0, 1, 0);
    public static Vector3 Back => new(0, -1, 0);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 a) => new(-a.X, -a.Y, -a.Z);
    public static Vector3 operator *(Vector3 a, float s) => new(a.X * s, a.Y * s, a.Z * s);
    public static Vector3 operator *(float s, Vector3 a) => new(a.X * s, a.Y * s, a.Z * s);
    public static Vector3 operator /(Vector3 a, float s) => new(a.X / s, a.Y / s, a.Z / s);

    public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    public static Vector3 Min(Vector3 a, Vector3 b) =>
        new(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));

    public static Vector3 Max(Vector3 a, Vector3 b) =>
        new(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

    /// <summary>
    /// The part of vector along onNormal. A zero onNormal gives zero.
    /// </summary>
    public static Vector3 Project(Vector3 vector, Vector3 onNormal)
    {
        float lengthSquared = Dot(onNormal, onNormal);
        if (lengthSquared < float.Epsilon)
            return Zero;
        return onNormal * (Dot(vector, onNormal) / lengthSquared);
    }

    /// <summary>
    /// Turns vector by the rotation (q v q⁻¹ for a unit quaternion).
    /// </summary>
    public static Vector3 Rotate(Vector3 vector, Quaternion rotation)
    {
        // v' = v + 2w(u × v) + 2(u × (u × v)), with u the vector part of the quaternion.
        var u = new Vector3(rotation.X, rotation.Y, rotation.Z);
        var t = 2f * Cross(u, vector);
        return vector + rotation.W * t + Cross(u, t);
    }

    public float LengthSquared() => X * X + Y * Y + Z * Z;

    public float Length() => MathF.Sqrt(LengthSquared());

    /// <summary>
    /// Unit vector in the same direction; a zero vector stays zero, so callers can test the result's
    /// length to find a degenerate input.
    /// </summary>
    public Vector3 Normalized()
    {
        float length = Length();
        return length > 0f ? this / length : Zero;
    }

    public Vector3d AsD() => new(X, Y, Z);

    public override string ToString() => $"({X}, {Y}, {Z})";
}
