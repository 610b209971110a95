/*
 * Density contouring on a sphere: the constructor derives a cone size from the count circle size,
 * a cosine cutoff from the subclass and the total quantity. ComputeQueryPoint then sums, over
 * every bearing inside the cutoff, the subclass's local density divided by that total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;

namespace DipsStereonet.Contour;

public abstract class VectorDensityContour<T> : IContour
    where T : TrendPlunge, IWeightedQuantity
{
    protected double _betaMax;
    protected double _minCosAngle;
    protected double _totalQuantity;
    protected IEnumerable<T> _bearingList;
    protected bool _weighted;

    protected abstract double computeMinCosAngle(double betaMax);
    protected abstract double computeLocalDensity(double betaMax, double quantity, double cosAngle);

    protected VectorDensityContour(double countCircleSize, IEnumerable<T> bearingList, bool weighted)
    {
        // computeMinCosAngle is an override called during construction, so it must use only its
        // argument.
        _betaMax = computeBetaMax(countCircleSize);
        _minCosAngle = computeMinCosAngle(_betaMax);
        _totalQuantity = computeTotalQuantity(bearingList, weighted);
        _bearingList = bearingList;
        _weighted = weighted;
    }

    public double ComputeQueryPoint(TrendPlunge queryPoint)
    {
        var density = 0.0;
        foreach (var b in _bearingList)
        {
            var bearing = b.GetVector3D();
            // Abs treats opposite vectors as one axis, and Min keeps rounding above 1 away from
            // Acos.
            var cosAngle = Math.Min(1.0, Math.Abs(queryPoint.GetVector3D().Dot(bearing)));

            if (cosAngle > _minCosAngle)
            {
                var quantity = b.GetQuantity(_weighted);
                density += computeLocalDensity(_betaMax, quantity, cosAngle) / _totalQuantity;
            }
        }
        return density;
    }

    private static double computeTotalQuantity(IEnumerable<T> bearingList, bool weighted) => bearingList.Sum(b => b.GetQuantity(weighted));

    /// <summary>
    /// For example, size 1 gives sqrt(0.02), about 0.141.
    /// </summary>
    private double computeBetaMax(double countCircleSize) => Math.Sqrt(0.02 * countCircleSize);
}
