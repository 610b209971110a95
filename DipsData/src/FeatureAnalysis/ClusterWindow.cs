/*
 * Decides cluster membership by exact bearing lookup. The bearings of the member poles, with trend
 * reduced modulo 2π, go into a hash set. A queried pole counts only when its normalised bearing is
 * in that set, or, for a wrapped cluster, its reversed bearing is. The first constructor derives
 * the center from the principal eigenvector of the members, turned toward most of them, and marks
 * the cluster wrapped when members fall on both sides of that center. The second constructor takes
 * the center and the wrapped flag as given.
 */
using DipsData.BearingData;
using DipsData.PoleData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.FeatureAnalysis
{
    public class ClusterWindow : IPoleWindow
    {
        private readonly HashSet<TrendPlunge> _poleBearingsInCluster;
        private readonly Vector3D _clusterCenterVec;
        private readonly TrendBearing _clusterCenterTrend;
        /// <summary>
        /// Fixed at construction; it selects which branch IsPoleInside takes.
        /// </summary>
        private readonly bool _isWrappedCluster;

        public ClusterWindow(IEnumerable<Planar> polesInThisCluster)
        {
            var polesInThisClusterList = polesInThisCluster.ToList();
            // Membership is a HashSet lookup, so a queried bearing must equal a stored one under
            // TrendPlunge equality. Reducing trend modulo 2π both here and in IsPoleInside keeps
            // the stored and queried forms alike.
            _poleBearingsInCluster = polesInThisClusterList.Select(p => p.GetPoleBearing())
                .Select(b => new TrendPlunge(b.Trend % (2d * Math.PI), b.Plunge))
                .ToHashSet();
            _clusterCenterVec = ComputeClusterCenter(polesInThisClusterList);
            var centerTrendPlunge = TrendPlunge.GetTrendPlungeFromVector3D(_clusterCenterVec);
            _clusterCenterTrend = centerTrendPlunge.TrendBearing;
            _isWrappedCluster = DetermineIfWrapped(polesInThisClusterList, _clusterCenterVec);
        }

        public ClusterWindow(IEnumerable<TrendPlunge> clusterBearings, TrendPlunge clusterCenter, bool isWrapped)
        {
            _poleBearingsInCluster = clusterBearings.Select(b => new TrendPlunge(b.Trend % (2d * Math.PI), b.Plunge)).ToHashSet();
            _clusterCenterVec = clusterCenter.GetVector3D();
            _clusterCenterTrend = clusterCenter.TrendBearing;
            _isWrappedCluster = isWrapped;
        }

        public TrendPlunge GetClusterCenter()
        {
            // Plunge is rebuilt as asin(−Z) from the stored vector, while the trend comes from the
            // cached bearing. For the fallback center (0,0,−1) this gives asin(1) = π/2.
            return new TrendPlunge(_clusterCenterTrend, new PlungeBearing(Math.Asin(-_clusterCenterVec.Z)));
        }

        public bool IsWrapped()
        {
            return _isWrappedCluster;
        }

        private Vector3D ComputeClusterCenter(IList<Planar> poles)
        {
            // An empty cluster gets the same fallback vector as a failed eigen analysis.
            if (poles.Count == 0)
            {
                return new Vector3D(0, 0, -1);
            }

            // Only poles of type Pole feed the eigen analysis, but every pole takes part in the
            // sign vote below.
            EigenVectorAnalysis.ComputeEigen(poles.OfType<Pole>(), false, out var eigenVectors, out var eigenValues,
                out var S1, out var S2, out var S3, out var intensity);
            if (eigenVectors == null || eigenVectors.Length == 0)
            {
                return new Vector3D(0, 0, -1);
            }
            var vecMaxEigenVal = eigenVectors[0].GetVector3D();

            // Each pole votes for the side of the eigenvector it lies on, and a dot of exactly 0
            // counts as positive. For example, dots of +0.9, −0.8 and −0.7 give 2 negative against
            // 1 positive, so the vector is flipped. A tie keeps the original sign.
            int countOfPosDot = 0;
            int countOfNegDot = 0;

            foreach (var pole in poles)
            {
                var poleVec = pole.GetPoleVector3D();
                if (vecMaxEigenVal.Dot(poleVec) >= 0)
                {
                    countOfPosDot++;
                }
                else
                {
                    countOfNegDot++;
                }
            }

            // Point the principal eigenvector towards the side where most of the poles lie.
            if (countOfNegDot > countOfPosDot)
            {
                vecMaxEigenVal = new Vector3D(-vecMaxEigenVal.X, -vecMaxEigenVal.Y, -vecMaxEigenVal.Z);
            }

            return vecMaxEigenVal;
        }

        /// <summary>
        /// Returns true as soon as one pole has a non-negative dot with the center and another has
        /// a negative one. With fewer than two poles the result is false.
        /// </summary>
        private bool DetermineIfWrapped(IList<Planar> poles, Vector3D centerVec)
        {
            bool foundPosDot = false;
            bool foundNegDot = false;
            foreach (var pole in poles)
            {
                var poleVec = pole.GetPoleVector3D();
                if (centerVec.Dot(poleVec) >= 0)
                {
                    foundPosDot = true;
                }
                else
                {
                    foundNegDot = true;
                }
                if (foundPosDot && foundNegDot)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar
        {
            var originalTrendPlunge = pole.GetPoleBearing();
            // Applies the same modulo-2π normalisation as the stored bearings so that equal
            // bearings compare equal.
            var trendPlunge = new TrendPlunge(originalTrendPlunge.Trend % (2 * Math.PI), originalTrendPlunge.Plunge);

            if (!_isWrappedCluster)
            {
                if(_poleBearingsInCluster.Contains(trendPlunge))
                {
                    return true;
                }
            }
            else
            {
                // A wrapped cluster accepts a pole when either its own bearing or its reversed
                // bearing is stored.
                var reverseTrendPlunge = new TrendPlunge(
                    trendPlunge.ReverseDirection().Trend % (2 * Math.PI), trendPlunge.ReverseDirection().Plunge);
                bool foundRegularTrend = _poleBearingsInCluster.Contains(trendPlunge);
                bool foundReversedTrend = _poleBearingsInCluster.Contains(reverseTrendPlunge);

                if (!foundRegularTrend && !foundReversedTrend)
                {
                    return false;
                }

                // check if things are between +- 90 degrees of the cluster center; only need to check the
                // original non - reversed pole + center to determine if it falls into the range of values
                // of the cluster.
                var centerPlus90 = new TrendBearing(_clusterCenterTrend.Angle - Math.PI / 2);
                // The range runs from center − 90° to center + 90° in trend.
                var centerMinus90 = new TrendBearing(_clusterCenterTrend.Angle + Math.PI / 2);

                // Once either lookup has matched, the result depends only on the unreversed trend
                // passing this range test, whichever lookup succeeded.
                return TrendBearing.IsTrendBetween(trendPlunge.TrendBearing, centerPlus90, centerMinus90);
            }

            // Only a non-wrapped cluster whose set lookup failed reaches this line.
            return false;
        }
    }
}
