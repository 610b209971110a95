using CSharpFunctionalExtensions;

namespace DipsStereonet.Contour;

/// <summary>
/// Estimates a value at a query direction as an inverse-angle-weighted average of measurements
/// inside a cone around it; each weight is also scaled by the measurement's angular area.
/// </summary>
public class QuantitativeContour : IContour
{
    private double _minCosAngle;
    protected IEnumerable<(DipsData.BearingData.TrendPlunge, Maybe<double>, double)> _bearingList;

    public QuantitativeContour(IEnumerable<(DipsData.BearingData.TrendPlunge, Maybe<double>, double)> bearingList,
        double localConeAngle = Math.PI / 2)
    {
        // The cosine is precomputed once so each comparison skips an Acos call; the default
        // half-angle of PI/2 gives cos = 0, so only exactly perpendicular lines are dropped.
        _minCosAngle = computeMinCosAngle(localConeAngle);
        _bearingList = bearingList;
    }

    public double ComputeQueryPoint(DipsData.BearingData.TrendPlunge queryPoint)
    {
        double numerator = 0;
        double denominator = 0;

        foreach (var item in _bearingList)
        {
            var (line, dataValue, angularArea) = item;
            // Entries without a data value add nothing to either sum.
            if (dataValue.HasNoValue) continue;

            var norm = line.GetVector3D();
            var cosTheta =
                Math.Min(1.0, Math.Abs(queryPoint.GetVector3D().Dot(norm)));

            // If the angle is outside the local cone, then the
            // observation is too far "away" and is ignored.
            if (cosTheta <= _minCosAngle) continue;

            // A measurement exactly on the query direction gives theta = 0 and an infinite weight;
            // its measured value is then returned directly.
            var theta = Math.Acos(cosTheta);
            if (theta == 0) return dataValue.Value;

            // Complete weight function
            var w = (1 / theta) * angularArea;

            numerator += w * dataValue.Value;
            denominator += w;
        }

        // NaN means no measurement fell inside the cone.
        double ret = double.NaN;
        if (denominator > 0)
            ret = numerator / denominator;

        return ret;
    }

    private double computeMinCosAngle(double localConeAngle)
    {
        return Math.Cos(localConeAngle);
    }
}
