using DipsData.BearingData;
using DipsData.TraverseData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.JointingAnalysis
{
    /// <summary>
    /// Apparent joint spacing: the distances between successive joints along the traverse, from
    /// joints given as (distance along the traverse, quantity) pairs. A quantity of q at one
    /// distance stands for q joints there, q − 1 spacings of zero.
    /// </summary>
    public static class ApparentJointSpacingAnalysis
    {
        /// <summary>
        /// Returns (spacing, quantity) pairs.
        /// </summary>
        public static IEnumerable<(double Spacing, double Quantity)> GetJointSpacings(IList<(double Distance, double Quantity)> distances)
        {
            var ordered = distances.OrderBy(x => x.Distance).ToList();
            var spacings = new List<(double, double)>();
            for (int i = 0; i < ordered.Count; i++)
            {
                if (ordered[i].Quantity > 1.0)
                {
                    spacings.Add((0.0, ordered[i].Quantity - 1.0));
                }
                if (i + 1 < ordered.Count)
                {
                    spacings.Add((ordered[i + 1].Distance - ordered[i].Distance, 1.0));
                }
            }
            return spacings;
        }
    }

    /// <summary>
    /// True joint spacing, the spacing normal to the joint set: each apparent spacing along the
    /// borehole times the cosine of the angle δ between the hole axis over that stretch and the
    /// set's mean pole (Terzaghi 1965). The cosine is held at no less than the sine of the minimum
    /// bias angle, the same bound that limits the Terzaghi weight.
    /// </summary>
    public static class TrueJointSpacingAnalysis
    {
        /// <summary>
        /// Returns (spacing, quantity) pairs. Angles are in radians.
        /// </summary>
        public static IEnumerable<(double Spacing, double Quantity)> GetJointSpacings(IList<(double Distance, double Quantity)> distances, TrendPlunge meanSetPlane, IBoreholeTraverse traverse, double minBiasAngle)
        {
            var ordered = distances.OrderBy(x => x.Distance).ToList();
            var pole = meanSetPlane.GetVector3D();
            double minCos = Math.Sin(minBiasAngle);
            var spacings = new List<(double, double)>();
            for (int i = 0; i < ordered.Count; i++)
            {
                if (ordered[i].Quantity > 1.0)
                {
                    spacings.Add((0.0, ordered[i].Quantity - 1.0));
                }
                if (i + 1 < ordered.Count)
                {
                    var apparent = ordered[i + 1].Distance - ordered[i].Distance;
                    if (apparent <= 0.0)
                    {
                        spacings.Add((0.0, 1.0));
                        continue;
                    }
                    var axis = (traverse.GetLocation(ordered[i + 1].Distance) - traverse.GetLocation(ordered[i].Distance)).Normalize();
                    var cosDelta = Math.Max(Math.Abs(axis.Dot(pole)), minCos);
                    spacings.Add((apparent * cosDelta, 1.0));
                }
            }
            return spacings;
        }
    }
}
