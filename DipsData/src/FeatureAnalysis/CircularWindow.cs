/*
 * Tests whether a plane's pole lies within ConeAngle of a center bearing; the single-argument
 * constructor uses trend 0 and plunge π/2 as the center.
 */
using DipsData.BearingData;
using System;

namespace DipsData.FeatureAnalysis
{
    public class CircularWindow : ICone, IPoleWindow
    {
        public CircularWindow(double coneAngle) : this(new TrendPlunge(0, Math.PI /2), coneAngle)
        {
        }

        public CircularWindow(TrendPlunge center, double coneAngle)
        {
            Center = center;
            ConeAngle = coneAngle;
        }

        public TrendPlunge Center { get; }
        public double ConeAngle { get; }

        public bool IsPoleInside<T>(T pole, double eps = 1e-6d) where T : Planar
        {
            // The default eps of 1e-6 widens the limit slightly, so poles lying on the rim still
            // count as inside.
            return TrendPlunge.MeasureAngle(Center, pole.GetPoleBearing(), false) <= ConeAngle + eps;
        }
    }
}
