using DipsData.BearingData;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Runtime.CompilerServices;

namespace DipsData.TraverseData
{
    /// <summary>
    /// Alpha and beta angles are measured from the core face.
    /// - Beta is around the core, measured relative to one of the actual orientation lines (i.e. so that the line is zero, with positive being clockwise [RHR] in the core plane when looking towards the core from the collar) or bottom of arbitrary core borehole.
    /// - Alpha is relative to the end of the core, being positive in the downward direction of the core.
    /// All angles are in radians.
    /// </summary>
    public class AlphaBeta
    {
        public AlphaBeta(double alpha, double beta)
        {
            Alpha = alpha;
            Beta = beta;
        }

        public double Beta { get; }

        public double Alpha { get; }

        /// <summary>
        /// Converts this core alpha/beta pair into a world pole. The conversion uses the
        /// top-of-core reference angle and the hole's downhole trend and plunge at the feature. The
        /// result is folded by EnsureBearingValidRange, with no negative plunge.
        /// </summary>
        public TrendPlunge GetTrendPlunge(double angleFromTopOfCore, TrendPlunge downholeDirection)
        {
            double L = angleFromTopOfCore;
            // Shifts the hole plunge by 90 degrees so that the rotation below tilts the core axis
            // frame into the world frame.
            double D = downholeDirection.Plunge + (Math.PI / 2.0);
            double M = downholeDirection.Trend;

            //compute a,b,c spherical coords from user defined top of core normal (pole) and whether B is ccw from teh line or cw to the line (if cw = true)        
            double T = Beta + L + Math.PI;
            double R = Alpha;
            // The unit pole is in the core frame, with alpha as the elevation above the core
            // cross-section plane.
            double Dip = Math.Cos(T) * Math.Cos(R);
            double DipDirection = Math.Sin(T) * Math.Cos(R);
            double Plunge = Math.Sin(R);

            //rotate axes by the orientation defined in the borehole collars
            double Dip2 = Math.Cos(D - Math.PI) * Plunge + Math.Sin(D - Math.PI) * Dip;
            double Plunge2 = -Math.Sin(D - Math.PI) * Plunge + Math.Cos(D - Math.PI) * Dip;
            double DipDirection2 = Math.Cos(-M) * Plunge2 + Math.Sin(-M) * DipDirection;

            double TrendBearing2 = Math.Atan2(-Math.Sin(-M) * Plunge2 + Math.Cos(-M) * DipDirection, DipDirection2);
            double PlungeBearing2 = Math.Asin(Dip2);

            DipsUtility.EnsureBearingValidRange(TrendBearing2, PlungeBearing2, out double correctedTrendBearing, out double correctedPlungeBearing);
            return new TrendPlunge(correctedTrendBearing, correctedPlungeBearing);
        }
    }    
}
