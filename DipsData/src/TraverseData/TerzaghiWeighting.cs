/*
 * Computes Terzaghi weights from the angle α between a traverse and a pole, with a minimum bias
 * angle capping the weight. The linear form is 1/|cos α| and the planar form is 1/sin α, each
 * bounded by the cap.
 */
using DipsData.BearingData;

namespace DipsData.TraverseData;

public static class TerzaghiWeighting
{
    /// <summary>
    ///     Richards et al. 2023 Eq 3
    /// </summary>
    public static double ComputeWeightLinear(
        double minBiasAngle,
        Linear traverseOrientation,
        TrendPlunge poleOrientation)
    {
        var traverseUnit = traverseOrientation.GetVector3D();
        var poleUnit = poleOrientation.GetVector3D();
        if (poleOrientation.Plunge < 0)
        {
            poleUnit = -1 * poleUnit;
        }

        // For example, a bias angle of 0.2618 rad has a sine of about 0.259, so a cosine of 0.1
        // gives a weight of about 3.86 instead of 10.
        var cosAlpha = Math.Abs(traverseUnit.Dot(poleUnit));
        var sinAlpha = Math.Sin(minBiasAngle);

        if (cosAlpha < sinAlpha)
        {
            return 1 / sinAlpha;
        }

        return 1 / cosAlpha;
    }

    /// <summary>
    ///     Richards et al. 2023 Eq 4
    /// </summary>
    public static double ComputeWeightPlanar(
        double minBiasAngle,
        Planar traverseOrientation,
        TrendPlunge poleOrientation)
    {
        var traverseUnit = traverseOrientation.GetVector3D();
        var poleUnit = poleOrientation.GetVector3D();
        if (poleOrientation.Plunge < 0)
        {
            poleUnit = -1 * poleUnit;
        }

        var cosAlpha = Math.Abs(traverseUnit.Dot(poleUnit));
        var cosTheta_c = Math.Cos(minBiasAngle);

        // When α is below the bias angle, the weight is held at 1/sin θc. At α = 0 the uncapped
        // form would be infinite.
        if (cosAlpha > cosTheta_c)
        {
            return 1 / Math.Sqrt(1 - (cosTheta_c * cosTheta_c));
        }

        return 1 / Math.Sqrt(1 - (cosAlpha * cosAlpha));
    }
}
