/*
 * Flat count-circle density: each bearing within betaMax of the query point adds its full
 * quantity, however close it is.
 */
using System;
using System.Collections.Generic;
using DipsData.BearingData;

namespace DipsStereonet.Contour;

public class SchmidtVectorDensityContour<T>(double countCircleSize, IEnumerable<T> bearingList, bool weighted) : VectorDensityContour<T>(countCircleSize, bearingList, weighted)
   where T : TrendPlunge, IWeightedQuantity
{
    protected override double computeMinCosAngle(double betaMax) => Math.Cos(betaMax);

    /// <summary>
    /// The angle is ignored because the cutoff alone decides inclusion.
    /// </summary>
    protected override double computeLocalDensity(double betaMax, double quantity, double cosAngle) => quantity;
}
