/*
 * Fisher-weighted density: each bearing within twice betaMax of the query point adds its quantity
 * scaled by a falloff table, interpolated by angle, so nearer bearings count more.
 */
using System;
using System.Collections.Generic;
using DipsData.BearingData;

namespace DipsStereonet.Contour;

public class FisherVectorDensityContour<T>(double countCircleSize, IEnumerable<T> bearingList, bool weighted) : VectorDensityContour<T>(countCircleSize, bearingList, weighted)
   where T : TrendPlunge, IWeightedQuantity
{
    /// <summary>
    /// Falloff weights at 51 evenly spaced steps, from 1 at zero angle to 0 at index 50, which is
    /// angle 2*betaMax.
    /// </summary>
    private static readonly double[] fisher = [1,
    0.998558,
    0.996782,
    0.994643,
    0.992046,
    0.988776,
    0.984999,
    0.980181,
    0.974552,
    0.967914,
    0.960116,
    0.950806,
    0.939531,
    0.926692,
    0.911706,
    0.894700,
    0.874909,
    0.851524,
    0.825652,
    0.794955,
    0.760472,
    0.720823,
    0.674519,
    0.619399,
    0.551351,
    0.450444,
    0.350789,
    0.286797,
    0.236782,
    0.195536,
    0.161518,
    0.132768,
    0.109996,
    0.089715,
    0.073179,
    0.058839,
    0.047387,
    0.037408,
    0.029705,
    0.022825,
    0.017555,
    0.013416,
    0.009922,
    0.007175,
    0.005114,
    0.003392,
    0.002154,
    0.001244,
    0.000617,
    0.000196,
    0.000000,];


    protected override double computeMinCosAngle(double betaMax) => Math.Cos(betaMax * 2);

    protected override double computeLocalDensity(double betaMax, double quantity, double cosAngle)
    {
        // Angle betaMax gives i = 25, so j = 25, k = 26, and the result lies between those two
        // entries.
        var i = Math.Acos(cosAngle) / betaMax * 25.0;
        var j = (int)i;
        var k = j + 1;
        return k > 50 ? 0.0 : quantity * (fisher[j] + ((fisher[k] - fisher[j]) * (i - j)));
    }
}
