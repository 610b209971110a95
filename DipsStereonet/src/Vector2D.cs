/*
 * Immutable 2D vector of doubles used for plot coordinates, with length, distance, dot product and
 * basic arithmetic.
 */
namespace DipsStereonet;

public readonly struct Vector2D : IEquatable<Vector2D>
{
    public readonly double X, Y;

    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    public Vector2D Normalize()
    {
        // A zero vector has length 0, so both of its components become 0/0, which is NaN.
        var length = Length();
        return new Vector2D(X / length, Y / length);
    }

    public double DistanceTo(Vector2D vector)
    {
        return Math.Sqrt((X - vector.X) * (X - vector.X) + (Y - vector.Y) * (Y - vector.Y));
    }

    public double Dot(Vector2D vector)
    {
        return X * vector.X + Y * vector.Y;
    }

    public Double Length()
    {
        return Math.Sqrt(X * X + Y * Y);
    }
    /// <summary>
    /// Multiplies the vector b by a with .X, .Y as the the product components
    /// </summary>
    /// <param name="a">A scalar</param>
    /// <param name="b">A 2d vector</param>
    public static Vector2D operator *(double a, Vector2D b)
    {
        // Only the scalar-on-the-left form is defined, so scaling must be written as 2 * v.
        return new Vector2D(a * b.X, a * b.Y);
    }

    public static Vector2D operator +(Vector2D a, Vector2D b)
    {
        return new Vector2D(a.X + b.X, a.Y + b.Y);
    }

    public static Vector2D operator -(Vector2D a, Vector2D b)
    {
        return new Vector2D(a.X - b.X, a.Y - b.Y);
    }

    public static Vector2D Origin => new Vector2D(0, 0);

    /// <summary>
    /// Equality compares exact double values, so results that differ only by rounding are unequal.
    /// </summary>
    public bool Equals(Vector2D other) => X == other.X && Y == other.Y;
    /// <summary>
    /// The two component hashes are combined with seed 17 and factor 23. unchecked lets the int
    /// arithmetic wrap instead of throwing.
    /// </summary>
    public override int GetHashCode() => unchecked(((17 * 23) + X.GetHashCode()) * 23 + Y.GetHashCode());
}
