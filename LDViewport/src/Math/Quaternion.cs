namespace LDViewport;

/// <summary>
/// Rotation quaternion (X, Y, Z vector part, W scalar part). a * b is the Hamilton product, so
/// rotating by a * b turns by b first and then by a.
/// </summary>
public struct Quaternion
{
    public float X;
    public float Y;
    public float Z;
    public float W;

    public Quaternion(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    public static Quaternion Identity => new(0, 0, 0, 1);

    /// <summary>
    /// The inverse rotation (the conjugate divided by the squared norm).
    /// </summary>
    public Quaternion Inverted
    {
        get
        {
            float n = X * X + Y * Y + Z * Z + W * W;
            if (n < float.Epsilon)
                return Identity;
            return new Quaternion(-X / n, -Y / n, -Z / n, W / n);
        }
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
        a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
        a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
        a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

    /// <summary>
    /// Rotation by angle radians about axis, counter-clockwise when looking down the axis toward
    /// the origin.
    /// </summary>
    public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
    {
        var a = axis.Normalized();
        float s = MathF.Sin(angle * 0.5f);
        return new Quaternion(a.X * s, a.Y * s, a.Z * s, MathF.Cos(angle * 0.5f));
    }

    /// <summary>
    /// Roll about Z first, then pitch about X, then yaw about Y (all in radians).
    /// </summary>
    public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
    {
        return CreateFromAxisAngle(new Vector3(0, 1, 0), yaw)
               * CreateFromAxisAngle(new Vector3(1, 0, 0), pitch)
               * CreateFromAxisAngle(new Vector3(0, 0, 1), roll);
    }

    /// <summary>
    /// Shortest-arc rotation that turns the direction from onto the direction to. Opposite
    /// directions turn half a circle about an axis perpendicular to from.
    /// </summary>
    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        var f = from.Normalized();
        var t = to.Normalized();
        float dot = Vector3.Dot(f, t);
        if (dot >= 1f - 1e-6f)
            return Identity;
        if (dot <= -1f + 1e-6f)
        {
            var axis = Vector3.Cross(f, Vector3.Right);
            if (axis.LengthSquared() < 1e-6f)
                axis = Vector3.Cross(f, Vector3.Forward);
            return CreateFromAxisAngle(axis, MathF.PI);
        }

        // q = (f × t, 1 + f·t) normalised is the half-angle rotation from f to t.
        var c = Vector3.Cross(f, t);
        var q = new Quaternion(c.X, c.Y, c.Z, 1f + dot);
        float n = MathF.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
        return new Quaternion(q.X / n, q.Y / n, q.Z / n, q.W / n);
    }

    public override string ToString() => $"({X}, {Y}, {Z}, {W})";
}
