namespace DipsData;

/// <summary>
/// Angle constants in radians.
/// </summary>
public static class Constants
{
    public const double Pi = Math.PI;

    public const double TWO_PI = 2.0 * Math.PI;

    public const double PI_OVER_TWO = Math.PI / 2.0;
}
