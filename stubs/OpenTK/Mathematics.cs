// Stands in for OpenTK.Mathematics (OpenTK 4): real single-precision vector and matrix math with
// OpenTK's conventions. Matrices are row-major and act on row vectors (v * M), so the translation
// sits in Row3 and A * B applies A first, then B.
using System;
using System.Runtime.InteropServices;

namespace OpenTK.Mathematics;

public static class MathHelper
{
    public static float DegreesToRadians(float degrees) => degrees * (MathF.PI / 180f);
}

[StructLayout(LayoutKind.Sequential)]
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

    public static readonly Vector3 Zero = new(0, 0, 0);
    public static readonly Vector3 UnitY = new(0, 1, 0);
    public static readonly Vector3 UnitZ = new(0, 0, 1);

    public readonly float Length => MathF.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>
    /// The unit vector in this direction (a zero vector gives NaN components, as a division by
    /// zero length does).
    /// </summary>
    public readonly Vector3 Normalized()
    {
        float scale = 1f / Length;
        return new Vector3(X * scale, Y * scale, Z * scale);
    }

    public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    /// <summary>
    /// pos * mat for the point (pos, 1): rotation, scale and translation all apply.
    /// </summary>
    public static Vector3 TransformPosition(Vector3 pos, Matrix4 mat) => new(
        pos.X * mat.Row0.X + pos.Y * mat.Row1.X + pos.Z * mat.Row2.X + mat.Row3.X,
        pos.X * mat.Row0.Y + pos.Y * mat.Row1.Y + pos.Z * mat.Row2.Y + mat.Row3.Y,
        pos.X * mat.Row0.Z + pos.Y * mat.Row1.Z + pos.Z * mat.Row2.Z + mat.Row3.Z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 a) => new(-a.X, -a.Y, -a.Z);
    public static Vector3 operator *(Vector3 a, float s) => new(a.X * s, a.Y * s, a.Z * s);
    public static Vector3 operator *(float s, Vector3 a) => new(a.X * s, a.Y * s, a.Z * s);
    public static Vector3 operator /(Vector3 a, float s) => new(a.X / s, a.Y / s, a.Z / s);
}

[StructLayout(LayoutKind.Sequential)]
public struct Vector4
{
    public float X;
    public float Y;
    public float Z;
    public float W;

    public Vector4(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }
}

/// <summary>
/// 4x4 row-major matrix for row vectors: a point p maps to p * M.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Matrix4
{
    public Vector4 Row0;
    public Vector4 Row1;
    public Vector4 Row2;
    public Vector4 Row3;

    public static readonly Matrix4 Identity = new(
        1, 0, 0, 0,
        0, 1, 0, 0,
        0, 0, 1, 0,
        0, 0, 0, 1);

    /// <summary>
    /// Elements given row by row (m00 m01 m02 m03 is the first row).
    /// </summary>
    public Matrix4(
        float m00, float m01, float m02, float m03,
        float m10, float m11, float m12, float m13,
        float m20, float m21, float m22, float m23,
        float m30, float m31, float m32, float m33)
    {
        Row0 = new Vector4(m00, m01, m02, m03);
        Row1 = new Vector4(m10, m11, m12, m13);
        Row2 = new Vector4(m20, m21, m22, m23);
        Row3 = new Vector4(m30, m31, m32, m33);
    }

    public static Matrix4 CreateTranslation(Vector3 v)
    {
        var m = Identity;
        m.Row3 = new Vector4(v.X, v.Y, v.Z, 1);
        return m;
    }

    /// <summary>
    /// Counter-clockwise rotation about +X by angle radians (seen from +X toward the origin).
    /// </summary>
    public static Matrix4 CreateRotationX(float angle)
    {
        float c = MathF.Cos(angle);
        float s = MathF.Sin(angle);
        var m = Identity;
        m.Row1 = new Vector4(0, c, s, 0);
        m.Row2 = new Vector4(0, -s, c, 0);
        return m;
    }

    /// <summary>
    /// OpenGL perspective projection: fovy is the vertical field of view in radians, and
    /// view-space points in front of the eye (negative Z) between depthNear and depthFar map into
    /// the -1..1 clip cube after the divide by W.
    /// </summary>
    public static Matrix4 CreatePerspectiveFieldOfView(float fovy, float aspect, float depthNear, float depthFar)
    {
        if (fovy <= 0 || fovy > MathF.PI)
            throw new ArgumentOutOfRangeException(nameof(fovy));
        if (aspect <= 0)
            throw new ArgumentOutOfRangeException(nameof(aspect));
        if (depthNear <= 0)
            throw new ArgumentOutOfRangeException(nameof(depthNear));
        if (depthFar <= 0)
            throw new ArgumentOutOfRangeException(nameof(depthFar));
        if (depthNear >= depthFar)
            throw new ArgumentOutOfRangeException(nameof(depthNear));

        float f = 1f / MathF.Tan(fovy * 0.5f);
        float range = depthFar - depthNear;
        return new Matrix4(
            f / aspect, 0, 0, 0,
            0, f, 0, 0,
            0, 0, -(depthFar + depthNear) / range, -1,
            0, 0, -2f * depthFar * depthNear / range, 0);
    }

    /// <summary>
    /// View matrix of an eye at eye looking at target with the given up direction: afterwards the
    /// eye is at the origin looking down -Z with up along +Y.
    /// </summary>
    public static Matrix4 LookAt(Vector3 eye, Vector3 target, Vector3 up)
    {
        var z = (eye - target).Normalized();
        var x = Vector3.Cross(up, z).Normalized();
        var y = Vector3.Cross(z, x).Normalized();
        return new Matrix4(
            x.X, y.X, z.X, 0,
            x.Y, y.Y, z.Y, 0,
            x.Z, y.Z, z.Z, 0,
            -Vector3.Dot(x, eye), -Vector3.Dot(y, eye), -Vector3.Dot(z, eye), 1);
    }

    public static Matrix4 Transpose(Matrix4 m) => new(
        m.Row0.X, m.Row1.X, m.Row2.X, m.Row3.X,
        m.Row0.Y, m.Row1.Y, m.Row2.Y, m.Row3.Y,
        m.Row0.Z, m.Row1.Z, m.Row2.Z, m.Row3.Z,
        m.Row0.W, m.Row1.W, m.Row2.W, m.Row3.W);

    /// <summary>
    /// The matrix product a * b; for row vectors it applies a first and then b.
    /// </summary>
    public static Matrix4 operator *(Matrix4 a, Matrix4 b) => new()
    {
        Row0 = Row(a.Row0, b),
        Row1 = Row(a.Row1, b),
        Row2 = Row(a.Row2, b),
        Row3 = Row(a.Row3, b)
    };

    private static Vector4 Row(Vector4 r, Matrix4 b) => new(
        r.X * b.Row0.X + r.Y * b.Row1.X + r.Z * b.Row2.X + r.W * b.Row3.X,
        r.X * b.Row0.Y + r.Y * b.Row1.Y + r.Z * b.Row2.Y + r.W * b.Row3.Y,
        r.X * b.Row0.Z + r.Y * b.Row1.Z + r.Z * b.Row2.Z + r.W * b.Row3.Z,
        r.X * b.Row0.W + r.Y * b.Row1.W + r.Z * b.Row2.W + r.W * b.Row3.W);
}
