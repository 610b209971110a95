namespace LDViewport;

/// <summary>
/// 2D vector in screen units: X grows to the right and Y grows downward from the top-left corner.
/// </summary>
public struct Vector2
{
    public float X;
    public float Y;

    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }

    public static Vector2 Zero => new(0, 0);
    public static Vector2 Right => new(1, 0);
    public static Vector2 Down => new(0, 1);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator *(Vector2 a, float s) => new(a.X * s, a.Y * s);

    /// <summary>
    /// The control reports mouse positions as System.Numerics vectors.
    /// </summary>
    public static implicit operator Vector2(System.Numerics.Vector2 v) => new(v.X, v.Y);

    /// <summary>
    /// A zero vector stays zero.
    /// </summary>
    public Vector2 Normalized()
    {
        float length = MathF.Sqrt(X * X + Y * Y);
        return length > 0f ? new Vector2(X / length, Y / length) : Zero;
    }

    public override string ToString() => $"({X}, {Y})";
}
