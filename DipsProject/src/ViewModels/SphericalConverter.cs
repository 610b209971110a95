/*
 * Converts stereonet bearings between a trend/plunge pole and the four orientation conventions,
 * and supplies matching axis labels and number formats. ConvertFromTrendPlunge and
 * ConvertToTrendPlunge agree on coordinate order for each convention. The coordinate pair is in
 * degrees, while TrendPlunge and the plane types hold radians. For the three plane conventions,
 * the trend/plunge value is used as the plane's pole. IsAzimuthFirstCoordinate and
 * GetFormattingForPair tell a caller which coordinate is the compass direction.
 */
using System;
using System.Collections.Generic;
using DipsAPI;
using DipsData.BearingData;
using static DipsData.DipsUtility;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using DipDipDirection = DipsData.BearingData.DipDipDirection;

namespace DipsProject.ViewModels;

public static class SphericalConverter
{
    /// <summary>
    /// Label pairs ending in a colon and degree sign, in the same coordinate order as GetLabels.
    /// </summary>
    private static readonly Dictionary<eOrientationConvention, (string, string)> Labels = new()
    {
        { eOrientationConvention.TrendPlungeOrientation, ("Trend (°):", "Plunge (°):") },
        { eOrientationConvention.DipDipDirectionOrientation, ("Dip (°):", "Dip direction (°):") },
        { eOrientationConvention.StrikeLeftDipOrientation, ("Strike (left) (°):", "Dip (°):") },
        { eOrientationConvention.StrikeRightDipOrientation, ("Strike (right) (°):", "Dip (°):") }
    };

    public static (string, string) GetLabels(eOrientationConvention convention) => convention switch
    {
        eOrientationConvention.TrendPlungeOrientation => ("Trend", "Plunge"),
        eOrientationConvention.DipDipDirectionOrientation => ("Dip", "Dip direction"),
        eOrientationConvention.StrikeLeftDipOrientation => ("Strike (left)", "Dip"),
        eOrientationConvention.StrikeRightDipOrientation => ("Strike (right)", "Dip"),
        _ => throw new NotImplementedException("Unknown eOrientationConvention."),
    };

    /// <summary>
    /// Only the plane conventions have abbreviations. Trend/plunge and any unknown value go through
    /// GetLabels, so unknown values still throw.
    /// </summary>
    public static (string, string) GetShortLabels(eOrientationConvention convention) => convention switch
    {
        eOrientationConvention.DipDipDirectionOrientation => ("Dip", "Dip dir"),
        eOrientationConvention.StrikeLeftDipOrientation => ("Strike (L)", "Dip"),
        eOrientationConvention.StrikeRightDipOrientation => ("Strike (R)", "Dip"),
        _ => GetLabels(convention),
    };

    /// <summary>
    /// Dip/dip direction is the only convention whose compass angle comes second.
    /// </summary>
    public static bool IsAzimuthFirstCoordinate(eOrientationConvention convention) => convention switch
    {
        eOrientationConvention.DipDipDirectionOrientation => false,
        eOrientationConvention.TrendPlungeOrientation or eOrientationConvention.StrikeLeftDipOrientation or eOrientationConvention.StrikeRightDipOrientation => true,
        _ => throw new NotImplementedException("Unknown eOrientationConvention."),
    };

    /// <summary>
    /// These are integer format strings that zero-pad the azimuth to three digits and the other
    /// angle to two: 45 and 5 become "045" and "05".
    /// </summary>
    public static (string, string) GetFormattingForPair(bool azimuthFirstCoordinate) =>
        azimuthFirstCoordinate ? ("D3", "D2") : ("D2", "D3");

    public static (double, double) ConvertFromTrendPlunge(TrendPlunge bearing, eOrientationConvention convention)
    {
        double coord1, coord2;
        switch (convention)
        {
            case eOrientationConvention.TrendPlungeOrientation:
                EnsureBearingValidRange(bearing.Trend, bearing.Plunge, out coord1, out coord2);
                break;
            case eOrientationConvention.DipDipDirectionOrientation:
                var dipDir = DipDipDirection.ConstructFromPoleBearing(bearing);
                // The outputs are swapped so coord1 holds the dip and coord2 the dip direction,
                // matching this convention's label order.
                EnsureBearingValidRange(dipDir.DipDirection, dipDir.Dip, out coord2, out coord1);
                break;
            case eOrientationConvention.StrikeLeftDipOrientation:
                var strikeL = StrikeLeftDip.ConstructFromPoleBearing(bearing);
                EnsureBearingValidRange(strikeL.StrikeL, strikeL.Dip, out coord1, out coord2);
                break;
            case eOrientationConvention.StrikeRightDipOrientation:
                var strikeR = StrikeRightDip.ConstructFromPoleBearing(bearing);
                EnsureBearingValidRange(strikeR.StrikeR, strikeR.Dip, out coord1, out coord2);
                break;
            default: throw new NotImplementedException($"Unknown {nameof(eOrientationConvention)}: {convention}.");
        }
        return (RadianToDegree(coord1), RadianToDegree(coord2));
    }

    public static TrendPlunge ConvertToTrendPlunge(double coord1, double coord2, eOrientationConvention convention)
    {
        // The inputs are degrees in the order ConvertFromTrendPlunge returns for the same
        // convention. The plane cases build the plane and return its pole.
        var coord1Rad = DegreeToRadian(coord1);
        var coord2Rad = DegreeToRadian(coord2);
        switch (convention)
        {
            case eOrientationConvention.TrendPlungeOrientation:
                return new TrendPlunge(coord1Rad, coord2Rad);
            case eOrientationConvention.DipDipDirectionOrientation:
                return new DipDipDirection(coord1Rad, coord2Rad).GetPoleBearing();
            case eOrientationConvention.StrikeLeftDipOrientation:
                return new StrikeLeftDip(coord1Rad, coord2Rad).GetPoleBearing();
            case eOrientationConvention.StrikeRightDipOrientation:
                return new StrikeRightDip(coord1Rad, coord2Rad).GetPoleBearing();
            default: throw new NotImplementedException($"Unknown {nameof(eOrientationConvention)}: {convention}.");
        }
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so adding 360 before a second modulo maps negatives into [0,
    /// 360). For example, -30 becomes -30 + 360 = 330, while 400 becomes 40 + 360 = 400 and then
    /// 40.
    /// </summary>
    public static double NormalizePositive360(double angle) => ((angle % 360) + 360) % 360;

    /// <summary>
    /// The result keeps the input's sign and lies in (-360, 360): 725 gives 5, and -390 gives -30.
    /// </summary>
    public static double Normalize360(double angle) => angle % 360 % 360;
}
