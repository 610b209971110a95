/*
 * Samples the outline of a cone on the sphere: a cone becomes a function of t, where t from 0 to 1
 * sweeps one full turn about the cone's centre, and GetCone evaluates that function at evenly
 * spaced t.
 */
using System;
using System.Collections.Generic;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsStereonet.Drawing;

public static class ConeDrawing
{
    public static Func<double, TrendPlunge> GetConeSphericalPoint(ICone cone)
    {
        if (cone.Center.Plunge == Math.PI / 2)
        {
            //If the cone is at 90 deg plunge, the cone is trivial, and should just return it as a circle of constant plunge
            return (t) => new TrendPlunge(t * 2 * Math.PI, Math.PI / 2 - cone.ConeAngle);
        }
        // The start point keeps the centre's trend with its plunge reduced by ConeAngle, and each
        // t rotates it t·2π about the centre.
        TrendPlunge startingPoint = new TrendPlunge(cone.Center.Trend, cone.Center.Plunge - cone.ConeAngle);
        TrendPlunge rotationAxis = cone.Center;

        return (t) => TrendPlunge.GetRotatedTrendPlunge(rotationAxis, t * 2 * Math.PI, startingPoint);
    }

    /// <summary>
    /// The curve holds resolution points at t = i/resolution, so the start point is not repeated;
    /// resolution 4 gives t = 0, 0.25, 0.5 and 0.75.
    /// </summary>
    public static void GetCone(ICone cone, int resolution, out IList<TrendPlunge> coneCurve,
        out TrendPlunge center)
    {
        coneCurve = new List<TrendPlunge>(resolution);
        double deltaT = 1.0 / resolution;
        var startTrendPlunge = GetConeSphericalPoint(cone);
        for (int i = 0; i < resolution; ++i)
        {
            coneCurve.Add(startTrendPlunge(i * deltaT));
        }

        center = cone.Center;
    }
}
