namespace LDViewport;

/// <summary>
/// Axis-aligned bounding box given by its minimum and maximum corners. Nothing keeps Min below
/// Max; callers that build a box from two arbitrary corners order them first.
/// </summary>
public struct AABB
{
    public Vector3 Min;
    public Vector3 Max;

    public AABB(Vector3 min, Vector3 max)
    {
        Min = min;
        Max = max;
    }

    /// <summary>
    /// Edge lengths along X, Y and Z (Max - Min).
    /// </summary>
    public Vector3 Size => Max - Min;

    /// <summary>
    /// Product of the three edge lengths, in double precision; a box with swapped corners on an
    /// axis still has a positive volume.
    /// </summary>
    public double Volume()
    {
        var size = Size;
        return Math.Abs((double)size.X * size.Y * size.Z);
    }
}
