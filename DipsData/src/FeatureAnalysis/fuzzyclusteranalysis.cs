/*
 * Groups pole axes into fuzzy clusters whose prototypes are axes through the origin, so a pole and
 * its reverse count the same. Starting from guessed axes, each round builds a membership-weighted
 * scatter matrix per cluster, takes an eigenvector as the new axis, recomputes distances 1−(x·v)²
 * and memberships, and stops once no membership moves by more than eps. Each pole then gets the
 * cluster of its largest membership, or NOT_IN_SET when all are zero. Helpers build circular
 * windows and split a cluster's poles by hemisphere; private routines derive validity indices from
 * the same arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;
using DipsData.PoleData;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DipsData.FeatureAnalysis
{
    public static class FuzzyClusterAnalysis
    {
        /// <summary>
        /// Vector components per pole and per axis; every matrix below is sized with it.
        /// </summary>
        private const int dim = 3;
        /// <summary>
        /// A distance at or below this counts as zero, switching degreeOfMembership to crisp 0/1
        /// memberships instead of dividing by it.
        /// </summary>
        private const double TINY = 1.0e-20;
        /// <summary>
        /// Marks a pole whose largest membership is zero, for example one lying beyond maxConeAngle
        /// from every cluster axis.
        /// </summary>
        public const int NOT_IN_SET = -1;

        /// <summary>
        /// Computes the fuzzy clusters of the poles by iteratively refining the given initial cluster axes.
        /// </summary>
        /// <param name="poleList">The poles</param>
        /// <param name="initialClusterCenterGuesses">The initial cluster trend/plunges that serve as the starting position of the iterative clustering algorithm.</param>
        /// <param name="maxConeAngle">The maximal cone angle of the fuzzy cluster. The maximal cone angle defines the 
        /// outlier threshold: a pole that lies farther from a cluster axis than this angle does not contribute
        /// to that cluster unless outliers are included.</param>
        /// <param name="clusterCenters">The result of the clustering: The computed cluster centers.</param>
        /// <param name="poleClusterAssociationIndices">The result of the clustering: The cluster index that each pole was associated with.</param>
        /// <param name="degreeOfFuzzyfication">The degree of fuzzification controlling the overlap between fuzzy sets</param>
        /// <param name="eps">The termination criterion threshold</param>
        /// <param name="includeOutliers">If false, then poles outside the maximal cone angle are excluded from cluster computations</param>
        /// <param name="maxNumIterations">The maximal number of iterations.</param>
        /// <returns>True if the algorithm converged.</returns>
        public static bool ComputeFuzzyClustersFromInitialGuesses(IList<Pole> poleList, TrendPlunge[] initialClusterCenterGuesses, double maxConeAngle, out TrendPlunge[] clusterCenters, out int[] poleClusterAssociationIndices, double degreeOfFuzzyfication = 2.0, double eps = 1.0e-3, bool includeOutliers = false, int maxNumIterations = 100)
        {
            // Both outputs start null, which is what a caller sees after the early return below.
            clusterCenters = null;
            poleClusterAssociationIndices = null;

            if (!initialClusterCenterGuesses.Any())
            {
                return false;
            }

            int numClusters = initialClusterCenterGuesses.Count();
            // K repeats numClusters; both index the same cluster dimension of the arrays.
            int K = initialClusterCenterGuesses.Count();
            int N = poleList.Count;

            double[,] X;
            double[] quantity;
            loadPoleData(poleList, out X, out quantity);

            var V_norm = new double[numClusters, dim];
            var D = new double[N, K];
            var U = new double[N, K];
            var U_new = new double[N, K];
            var maxm = new int // maxm[k,0], maxm[k,1], maxm[k,2] indices of the ascending eigenvalues w.r.t the k-th cluster 
            [K, dim + 1 - 1];
            // Per-cluster 3×3 scatter matrix; ComputeEigenDecomposition overwrites each slice with
            // eigenvectors stored as columns, so the scatter values do not survive a round.
            var T = new double[K, dim + 1 - 1, dim + 1 - 1];
            var interm = new double[dim + 1 - 1];
            var evals = new double[K, dim + 1 - 1];
            // Row n receives the cluster indices ordered by ascending membership of pole n.
            var idx = new int[N, K];

            for (int k = 0; k < K; k++)
            {
                Vector3D vector3D = initialClusterCenterGuesses[k].GetVector3D();
                V_norm[k, 0] = vector3D.X;
                V_norm[k, 1] = vector3D.Y;
                V_norm[k, 2] = vector3D.Z;
            }

            // clusterCenters refers to the caller's guess array itself, so the final loop
            // overwrites the guesses with the computed axes.
            clusterCenters = initialClusterCenterGuesses;

            // Initial memberships come from the guessed axes, so U holds the previous round's
            // values when the loop starts.
            distance(D, V_norm, X, N, K);

            degreeOfMembership(D, U, degreeOfFuzzyfication, N, K, maxConeAngle, includeOutliers);

            bool converged = false;
            for (int iter = 0; iter < maxNumIterations; iter++)
            {
                // Order matters: prototypes use the old memberships U, then distances and U_new
                // follow from the updated axes.
                newPrototypes(V_norm, X, U, evals, interm, degreeOfFuzzyfication, maxm, N, K, T, quantity);
                distance(D, V_norm, X, N, K);
                degreeOfMembership(D, U_new, degreeOfFuzzyfication, N, K, maxConeAngle, includeOutliers);

                // check termination criterion
                if (terminationCriterion(U, U_new, eps, N, K))
                {
                    converged = true;
                    break;
                }

                // A copy rather than an alias: U_new is overwritten in place next round, and
                // sharing one array would make the comparison see no change.
                U = U_new.Clone() as double[,];
            }

            // Uses U_new, the latest memberships, whether or not the loop converged; with
            // maxNumIterations 0 U_new is still all zeros, so every pole gets NOT_IN_SET and the
            // centers are rebuilt from the guessed axes.
            poleClusterAssociationIndices = assignClusters(U_new, idx, K, N);

            for (int k = 0; k < K; k++)
            {
                clusterCenters[k] = TrendPlunge.GetTrendPlungeFromVector3D(new Vector3D(V_norm[k, 0], V_norm[k, 1], V_norm[k, 2]));
            }

            return converged;
        }


        /// <summary>
        /// Computes the circular window for the given processed poles and fuzzy cluster center trend/plunge.
        /// </summary>
        /// <param name="processedPolesInsideSet">Processed poles that are inside a fuzzy cluster set.</param>
        /// <param name="meanPlanePole">Trend/plunge representing the fuzzy cluster center.</param>
        /// <returns>The resulting circular window.</returns>
        public static CircularWindow ComputeCircularWindow(IEnumerable<Pole> processedPolesInsideSet, TrendPlunge meanPlanePole)
        {
            // With no poles the radius stays 0, giving a window of zero size around the mean pole.
            double maximalAngle = 0.0;
            foreach (var processedPole in processedPolesInsideSet)
            {
                // The radius is the largest angle between the mean pole and any given pole, so
                // every one of them lies within the window.
                maximalAngle = Math.Max(TrendPlunge.MeasureAngle(meanPlanePole, processedPole.GetPoleBearing(), true), maximalAngle);
            }
            return new CircularWindow(meanPlanePole, maximalAngle);
        }


        /// <summary>
        /// Computes the poles that belong to the k-th fuzzy cluster.
        /// </summary>
        /// <param name="poleList">The poles.</param>
        /// <param name="k">The cluster index.</param>
        /// <param name="clusterCenter">The cluster center vector/trend and plunge.</param>
        /// <param name="poleClusterAssociationIndices">The cluster index each pole is associated with.</param>
        /// <param name="polesInsideSet">The poles that are within the fuzzy set.</param>
        /// <param name="polesInsideWrappedSet">The poles that are within the wrapped fuzzy set.</param>
        public static void ComputePolesInsideFuzzyCluster(IList<Pole> poleList, int k, TrendPlunge clusterCenter, int[] poleClusterAssociationIndices, out IList<Pole> polesInsideSet, out IList<Pole> polesInsideWrappedSet)
        {
            Vector3D vClusterCenter = clusterCenter.GetVector3D();
            polesInsideSet = new List<Pole>();
            polesInsideWrappedSet = new List<Pole>();
            for (int i = 0; i < poleList.Count; i++)
            {
                // Poles marked NOT_IN_SET never match because cluster indices start at 0; the
                // index array must be at least as long as poleList.
                if (poleClusterAssociationIndices[i] == k)
                {
                    Vector3D vPole = poleList[i].GetPoleVector3D();
                    // A negative dot product puts the pole on the far side of the axis; a dot of
                    // exactly 0 goes to the regular set.
                    if (0.0 > vClusterCenter.Dot(vPole))
                    { // inside wrapped
                        polesInsideWrappedSet.Add(poleList[i]);
                    }
                    else
                    {
                        polesInsideSet.Add(poleList[i]);
                    }
                }
            }
        }


        /// <summary>
        /// Holds the six cluster-validity measures that ComputeClusterValidity produces together.
        /// </summary>
        public struct ClusterValidityResult
        {
            public double FuzzyHypervolume { get; set; }
            public double PartitionDensity { get; set; }
            public double AveragePartitionDensity { get; set; }
            public double XieBeni { get; set; }
            public double ExtendedXieBeni { get; set; }
            public double FukuyamaSugeno { get; set; }
        }


        private static void loadPoleData(IList<Pole> poleList, out double[,] poleVectors, out double[] poleQuantities)
        {
            int n = poleList.Count;
            poleVectors = new double[n, dim];
            poleQuantities = new double[n];

            for (int i = 0; i < n; i++)
            {
                Vector3D v = poleList[i].GetPoleVector3D();
                poleVectors[i, 0] = v.X;
                poleVectors[i, 1] = v.Y;
                poleVectors[i, 2] = v.Z;
                // The unweighted quantity acts as the pole's multiplier in the scatter matrices
                // and in the validity sums.
                poleQuantities[i] = poleList[i].GetQuantity(false);
            }
        }


        /// <summary>
        /// Calculation of the distance between all data points and K cluster prototypes (straight lines/planes)
        /// </summary>
        /// <param name="d">The distance matrix</param>
        /// <param name="V_norm">The normal vectors describing the K cluster centers.</param>
        /// <param name="X">The data vectors; each row = 1 data vector.</param>
        /// <param name="N">The number of data points.</param>
        /// <param name="K">The number of clusters.</param>
        private static void distance(double[,] d, double[,] V_norm, double[,] X, int N, int K)
        {
            for (int k = 0; k < K; k++)
            {
                for (int n = 0; n < N; n++)
                {
                    double sum = 0;
                    for (int i = 0; i < dim; i++)
                    {
                        sum += X[n, i] * V_norm[k, i];
                    }
                    // For unit vectors this is sin² of the angle between pole and axis: 0 when
                    // parallel or reversed, 1 when perpendicular; a pole 60° from an axis gives
                    // dot 0.5 and d=0.75.
                    d[n, k] = 1 - Math.Pow(sum, 2);
                }
            }
        }

        /// <summary>
        /// Calculation of the membership values with 'delta = maxConeAngle' for all clusters and all data points.
        /// Note: if outliers are excluded, a data point contributes no membership to a cluster whose axis is farther
        /// away than the specified delta.
        /// </summary>
        /// <param name="D">The distance matrix</param>
        /// <param name="U_new">The new membership values.</param>
        /// <param name="q">The degree of fuzzification controlling how much clusters can overlap</param>
        /// <param name="numPoles">The number of poles.</param>
        /// <param name="dimensions">The number of clusters.</param>
        /// <param name="maxConeAngle">The maximal cone angle defines a threshold between outliers and inliers.</param>
        /// <param name="includeOutliers">If true, then the existence of outliers will not lead to an exclusion of poles from the cluster appartenance voting process  </param>
        private static void degreeOfMembership(double[,] D, double[,] U_new, double q, int numPoles, int dimensions, double maxConeAngle, bool includeOutliers)
        {
            // Equals sin²(maxConeAngle), with the angle in radians, so it compares directly with
            // the distances; maxConeAngle=π/6 gives cos²=0.75 and a threshold of 0.25.
            var maxDistThreshold = 1.0 - Math.Cos(maxConeAngle) * Math.Cos(maxConeAngle);
            // Exponent 1/(q−1); q=2 gives 1, making memberships proportional to 1/d, and q must
            // differ from 1.
            var exp = 1.0 / (q - 1.0);

            for (var q_index = 0; q_index < numPoles; q_index++)
            {
                // A pole lying on any axis would cause division by zero, so that case takes the
                // crisp branch further down.
                bool noDistanceBelowEps = true;
                for (var k_index = 0; k_index < dimensions; k_index++)
                {
                    if (D[q_index, k_index] <= TINY)
                    {
                        noDistanceBelowEps = false;
                        break;
                    }
                }

                if (noDistanceBelowEps)
                {
                    double sum = 0;
                    var interm = new double[dimensions + 1];
                    for (var k_index = 0; k_index < dimensions; k_index++)
                    {
                        var distanceReciprocal = 1.0 / D[q_index, k_index];
                        // Worked case with q=2 and distances 0.25 and 0.75: reciprocals 4 and
                        // 1.333 sum to 5.333 and normalize to memberships 0.75 and 0.25.
                        interm[k_index] = Math.Pow(distanceReciprocal, exp);
                        sum += interm[k_index];
                    }
                    for (var k_index = 0; k_index < dimensions; k_index++)
                    {
                        U_new[q_index, k_index] = interm[k_index] / sum;
                    }

                    // handle all outliers that do not fit within the maximal cone angle
                    if (!includeOutliers)
                    {
                        bool hasOutlier = false;
                        for (int k_index = 0; k_index < dimensions; k_index++)
                        {
                            // Continuing the example with threshold 0.25: the 0.75 distance is
                            // zeroed, 0.25 is not above the threshold and stays, so renormalizing
                            // yields 1 and 0.
                            if (D[q_index, k_index] > maxDistThreshold)
                            {
                                interm[k_index] = 0;
                                hasOutlier = true;
                            }
                        }

                        if (hasOutlier)
                        {
                            var newSum = 0.0;
                            for (var k_index = 0; k_index < dimensions; k_index++)
                            {
                                newSum += interm[k_index];
                            }
                            for (var k_index = 0; k_index < dimensions; k_index++)
                            {
                                if (newSum > 0.0)
                                {
                                    U_new[q_index, k_index] = interm[k_index] / newSum;
                                }
                                else
                                {
                                    // A pole outside the cone of every cluster ends with an
                                    // all-zero row, which assignClusters turns into NOT_IN_SET.
                                    U_new[q_index, k_index] = 0;
                                }
                            }
                        }
                    }
                }

                else
                {
                    // Every cluster within TINY gets membership 1, so if several axes coincide
                    // with the pole its row can sum above 1; the outlier cut is not applied on
                    // this branch.
                    for (var k_index = 0; k_index < dimensions; k_index++)
                    {
                        if (D[q_index, k_index] <= TINY)
                        {
                            U_new[q_index, k_index] = 1.0;
                        }

                        else
                        {
                            U_new[q_index, k_index] = 0;
                        }
                    }
                }
            }
        }


        private static void newPrototypes(double[,] V_norm, double[,] X, double[,] U, double[,] evals, double[] interm,
                                double degreeOfFuzzyfication, int[,] maxm, int N, int K, double[,,] T, double[] quantity)
        {
            for (int k = 0; k < K; k++)
            {
                for (int i = 0; i < dim; i++)
                {
                    for (int j = 0; j < dim; j++)
                    {
                        T[k, i, j] = 0;
                        for (int n = 0; n < N; n++)
                        {
                            // Weight is u^q times quantity; since X enters as the product
                            // X[n,i]·X[n,j], a reversed pole contributes exactly as the original
                            // does.
                            double c = Math.Pow(U[n, k], degreeOfFuzzyfication) * quantity[n];
                            T[k, i, j] += c * X[n, i] * X[n, j];
                        }
                    }
                }

                // Replaces slice k of T with eigenvectors and fills row k of evals and maxm.
                ComputeEigenDecomposition(k, T, dim, evals, maxm);

                // store the eigenvector associated with the maximal eigenvalue of the k-th cluster in V_norm
                for (int j = 0; j < dim; j++)
                {
                    // Copies column maxm[k,2] of the reordered slice as the new axis; its sign is
                    // not fixed, but distances square the dot product, so memberships are
                    // unaffected.
                    V_norm[k, j] = T[k, j, maxm[k, 2]];
                }
            }
        }

        private static void ComputeEigenDecomposition(int index, double[,,] T, int dim, double[,] evals, int[,] maxm)
        {
            int k = index;
            Matrix<double> matrix = Matrix<double>.Build.Dense(dim, dim);
            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    matrix[i, j] = T[k, i, j];
                }
            }

            // The symmetric decomposition yields real eigenvalues, so only their Real parts are
            // kept.
            Evd<double> evd = matrix.Evd(Symmetricity.Symmetric);
            Vector<System.Numerics.Complex> eigenValues = evd.EigenValues;
            Matrix<double> eigenVectors = evd.EigenVectors;

            var eigenValueVectorPairs = new (int Index, double Value)[dim];
            for (int i = 0; i < dim; i++)
            {
                eigenValueVectorPairs[i] = (i, eigenValues[i].Real);
                // evals keeps the decomposition's original order; maxm below lists those original
                // indices by ascending eigenvalue, so evals[k, maxm[k,0]] is the smallest.
                evals[k, i] = eigenValues[i].Real;
            }

            // sort the eigenvalues and permute the eigenvectors accordingly
            Array.Sort(eigenValueVectorPairs, (a, b) => a.Value.CompareTo(b.Value));

            for (int i = 0; i < dim; i++)
            {
                maxm[k, i] = eigenValueVectorPairs[i].Index; // permute the eigenvectors; maxm denote the indices of the ascending eigenvalues
            }

            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    // Column j of the slice now holds the eigenvector of the j-th smallest
                    // eigenvalue.
                    T[k, i, j] = eigenVectors[i, eigenValueVectorPairs[j].Index];
                }
            }
        }



        /// <summary>
        /// Writes into row index of indx the column numbers of row index of arrin, over the first m
        /// columns, sorted by ascending value; Array.Sort is not stable, so tied values may come
        /// out in either order.
        /// </summary>
        public static void indexx(int index, double[,] arrin, int[,] indx, int m)
        {
            var pairs = new (double Value, int Index)[m];
            for (int i = 0; i < m; i++)
            {
                pairs[i] = (arrin[index, i], i);
            }

            Array.Sort(pairs, (a, b) => a.Value.CompareTo(b.Value));

            for (int i = 0; i < m; i++)
            {
                indx[index, i] = pairs[i].Index;
            }
        }


        /// <summary>
        /// Implements the termination creterion
        /// </summary>
        /// <param name="u">Matrix containing membership values of old iteration.</param>
        /// <param name="u_new">Matrix containing membership values of new iteration.</param>
        /// <param name="eps">The threshold.</param>
        /// <param name="N">The number of data entries/poles.</param>
        /// <param name="K">The number of clusters.</param>
        /// <returns>True if no membership value changed by more than the threshold.</returns>
        public static bool terminationCriterion(double[,] u, double[,] u_new, double eps, int N, int K)
        {
            // Tracks the largest absolute change of any membership; with no poles it stays 0 and
            // the check passes.
            double maxdif = 0;
            for (var q_index = 0; q_index < K; q_index++)
            {
                for (var j = 0; j < N; j++)
                {
                    var dif = Math.Abs(u[j, q_index] - u_new[j, q_index]);
                    if (dif > maxdif)
                    {
                        maxdif = dif;
                    }
                }
            }

            // With eps=1e-3, a largest change of 0.0008 stops the loop while 0.002 does not.
            return maxdif <= eps;
        }



        public static int[] assignClusters(double[,] u_new, int[,] idx, int K, int N)
        {
            for (var j = 0; j < N; j++)
            {
                // Afterwards idx[j,K−1] is the cluster with the largest membership of pole j;
                // memberships (0.2, 0.7, 0.1) give row (2, 0, 1) and cluster 1.
                indexx(j, u_new, idx, K);
            }

            var associatedClusters = new int[N];
            for (var j = 0; j < N; j++)
            {
                // Memberships are never negative, so a zero maximum means the whole row is zero; K
                // must be at least 1 for this index.
                if (u_new[j, idx[j, K - 1]] == 0)
                {
                    associatedClusters[j] = NOT_IN_SET;
                }
                else
                {
                    associatedClusters[j] = idx[j, K - 1];
                }
            }

            return associatedClusters;
        }




        #region Cluster Validity



        private static double ComputeFuzzyHypervolume(int numDataPoints, double[] quantity, double[,] u, double[,] V, double q, int K, double[,] evals, int[,] maxm, out double[] F, out double[,] s)
        {
            F = new double[K];
            s = new double[K, 2];
            var fuzzyHypervolume = 0.0;
            for (var k = 0; k < K; k++)
            {
                // g is the membership mass, the sum of quantity·u^q over all poles for cluster k;
                // it must be positive for the square roots below.
                var g = 0.0;
                for (int d_index = 0; d_index < numDataPoints; d_index++)
                {
                    var ell = quantity[d_index] * Math.Pow(u[d_index, k], q);
                    g = g + ell;
                }
                // Spreads come from the smallest and second-smallest eigenvalues of cluster k,
                // each divided by the mass.
                s[k, 0] = Math.Sqrt((evals[k, maxm[k, 0]]) / g);
                s[k, 1] = Math.Sqrt((evals[k, maxm[k, 1]]) / g);
                var integrationObj = new GaussLegendraIntegration { m_s1 = s[k, 0], m_s2 = s[k, 1] };
                // The two calls integrate 1/sqrt(1−x²−y²) over the rectangle [0,s0]×[0,s1], which
                // needs s0²+s1²<1; for small spreads the integrand is near 1, so s0=0.1 and
                // s1=0.05 give F of about 0.005.
                F[k] = integrationObj.quad2d(0, s[k, 0]) + integrationObj.quad2da(0, s[k, 0]);
                fuzzyHypervolume = fuzzyHypervolume + F[k];
            }

            return fuzzyHypervolume;
        }

        private static (double partitionDensity, double averagePartitionDensity) ComputePartitionDensity(int numDataPoints, double[] quantity, double[,] u, double[,] X, double[,,] T, int K, int[,] maxm, double[,] s, double[] F, double fuzzyHypervolume)
        {
            var fgk = new double[K];
            for (var k = 0; k < K; k++)
            {
                fgk[k] = 0.0;
                for (int d_index = 0; d_index < numDataPoints; d_index++)
                {
                    var interm_1 = 0.0;
                    var interm_2 = 0.0;
                    for (int dim_index = 0; dim_index < dim; dim_index++)
                    {
                        // Components of the pole along columns maxm[k,0] and maxm[k,1] of cluster
                        // k's slice of T.
                        interm_1 = interm_1 + X[d_index, dim_index] * T[k, dim_index, maxm[k, 0]];
                        interm_2 = interm_2 + X[d_index, dim_index] * T[k, dim_index, maxm[k, 1]];
                    }

                    // Counts the pole only when it falls strictly inside the ellipse with
                    // semi-axes s[k,0] and s[k,1], and it adds quantity·u rather than u^q.
                    if (((interm_1 * interm_1) / (s[k, 0] * s[k, 0]) + (interm_2 * interm_2) / (s[k, 1] * s[k, 1])) < 1)
                    {
                        fgk[k] = fgk[k] + quantity[d_index] * u[d_index, k];
                    }
                }
            }

            var sum_fgk = 0.0;
            for (var k = 0; k < K; k++)
            {
                sum_fgk = sum_fgk + fgk[k];
            }

            // The overall density divides all counted mass by the total hypervolume; the average
            // instead averages each cluster's own mass over its own F[k].
            var partitionDensity = sum_fgk / fuzzyHypervolume;
            sum_fgk = 0;
            for (var k = 0; k < K; k++)
            {
                sum_fgk = sum_fgk + fgk[k] / F[k];
            }

            double averagePartitionDensity = sum_fgk / K;
            return (partitionDensity, averagePartitionDensity);
        }

        private static double ComputeXieBeni(int numDataPoints, double[] quantity, double[,] u, double[,] X, double[,] V, double q, int K, double[,] d, double sum_q)
        {
            // Starts large so any pair lowers it; with K=1 there are no pairs and it stays at
            // 100000.
            var min_dv = 100000.0;
            for (var k = 0; k < K; k++)
            {
                for (int c_index = 0; c_index < K; ++c_index)
                {
                    if (k != c_index)
                    {
                        
                        var interm_1 = 0.0;
                        for (int q_index = 0; q_index < dim; q_index++)
                        {
                            interm_1 = interm_1 + V[c_index, q_index] * V[k, q_index];
                        }

                        // Separation 1−(v_c·v_k)² of two axes: perpendicular axes give 1, equal or
                        // opposite axes give 0 and make the final ratio infinite.
                        var interm_2 = 1 - interm_1 * interm_1;
                        if (interm_2 < min_dv)
                        {
                            min_dv = interm_2;
                        }
                    }
                }
            }

            var interm_3 = 0.0;
            for (var k = 0; k < K; k++)
            {
                for (int d_index = 0; d_index < numDataPoints; d_index++)
                {
                    var interm_1 = 0.0;
                    var interm_2 = quantity[d_index] * Math.Pow(u[d_index, k], q);
                    for (int q_index = 0; q_index < dim; q_index++)
                    {
                        interm_1 = interm_1 + X[d_index, q_index] * V[k, q_index];
                    }
                    // Compactness: distance of each pole to each axis, weighted by quantity·u^q.
                    interm_3 = interm_3 + interm_2 * (1 - interm_1 * interm_1);
                }
            }
            // Divides compactness by total quantity times the smallest axis separation.
            var ed = interm_3 / (sum_q * min_dv);
            return ed;
        }

        /// <summary>
        /// Forms the smallest separation and the weighted compactness with the same sums as
        /// ComputeXieBeni.
        /// </summary>
        private static double ComputeExtendedXieBeni(int numDataPoints, double[] quantity, double[,] u, double[,] X, double[,] V, double q, int K, double sum_q)
        {
            var min_dv = 100000.0;
            for (var k = 0; k < K; k++)
            {
                for (int c_index = 0; c_index < K; ++c_index)
                {
                    if (k != c_index)
                    {
                        var interm_1 = 0.0;
                        for (int q_index = 0; q_index < dim; q_index++)
                        {
                            interm_1 = interm_1 + V[c_index, q_index] * V[k, q_index];
                        }

                        var interm_2 = 1 - interm_1 * interm_1;
                        if (interm_2 < min_dv)
                        {
                            min_dv = interm_2;
                        }
                    }
                }
            }

            var interm_3 = 0.0;
            for (var k = 0; k < K; k++)
            {
                for (int d_index = 0; d_index < numDataPoints; d_index++)
                {
                    var interm_1 = 0.0;
                    var interm_2 = quantity[d_index] * Math.Pow(u[d_index, k], q);
                    for (int q_index = 0; q_index < dim; q_index++)
                    {
                        interm_1 = interm_1 + X[d_index, q_index] * V[k, q_index];
                    }
                    interm_3 = interm_3 + interm_2 * (1 - interm_1 * interm_1);
                }
            }

            var eed = interm_3 / (sum_q * min_dv);
            return eed;
        }

        private static double ComputeFukuyamaSugeno(int numDataPoints, double[] quantity, double[,] u, double[,] V, double q, int K, double[,,] T, double[,] evals, int[,] maxm, double[,] d)
        {
            // H0 is the sum of v_k·v_kᵀ, the scatter of the cluster axes themselves.
            var intermH0 = new double[dim, dim];
            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    intermH0[i, j] = 0;
                    for (int k = 0; k < K; k++)
                    {
                        intermH0[i, j] = intermH0[i, j] + V[k, i] * V[k, j];
                    }
                }
            }

            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    // Overwrites slice 0 of T, and through the decomposition row 0 of evals and
                    // maxm, so it must run after every read of cluster 0's eigen data.
                    T[0, i, j] = intermH0[i, j];
                }
            }

            ComputeEigenDecomposition(0, T, dim,  evals, maxm);
            var vQ_0 = new double[dim];
            for (int j = 0; j < dim; j++)
            {
                // Column maxm[0,2] of the reordered slice becomes the reference axis against which
                // every cluster axis is measured.
                vQ_0[j] = T[0, j, maxm[0, 2]];
            }

            var interm1 = 0.0;
            for (var k = 0; k < K; k++)
            {
                for (int d_index = 0; d_index < numDataPoints; d_index++)
                {
                    // First term: the within-cluster distance summed with weight quantity·u^q.
                    interm1 = interm1 + quantity[d_index] * (Math.Pow(u[d_index, k], q) * d[d_index, k]);
                }
            }

            var interm2 = 0.0;
            for (var k = 0; k < K; k++)
            {
                var interm2_1 = 0.0;
                for (int d_index = 0; d_index < numDataPoints; d_index++)
                {
                    interm2_1 = interm2_1 + quantity[d_index] * Math.Pow(u[d_index, k], q);
                }
                var interm2_2 = 0.0;
                for (int q_index = 0; q_index < dim; q_index++)
                {
                    interm2_2 = interm2_2 + V[k, q_index] * vQ_0[q_index];
                }

                // Distance of axis k from the reference axis, scaled by cluster k's membership
                // mass.
                var interm2_3 = 1 - (interm2_2 * interm2_2);
                interm2 = interm2 + (interm2_1 * interm2_3);
            }

            // Within-cluster term minus between-cluster term.
            var fs = interm1 - interm2;
            return fs;
        }

        private static ClusterValidityResult ComputeClusterValidity(int numDataPoints, double[] quantity, double[,] u, double[,] X, double[,] V, double q, int K, double[,,] T, double[,] evals, int[,] maxm, double[,] d)
        {
            // Compute total data point quantity
            var totalQuantity = 0.0;
            // The total quantity normalizes both Xie–Beni variants.
            for (int i = 0; i < numDataPoints; i++)
            {
                totalQuantity += quantity[i];
            }

            // Order matters: the hypervolume supplies F and s to the partition density, and
            // Fukuyama–Sugeno runs last because it overwrites cluster 0's slices of T, evals and
            // maxm that the earlier steps read.
            var fuzzyHypervolume = ComputeFuzzyHypervolume(numDataPoints, quantity, u, V, q, K, evals, maxm, out double[] f, out double[,] s);

            var (partitionDensity, averagePartitionDensity) = ComputePartitionDensity(numDataPoints, quantity, u, X, T, K, maxm, s, f, fuzzyHypervolume);

            var xieBeni = ComputeXieBeni(numDataPoints, quantity, u, X, V, q, K, d, totalQuantity);
            var extendedXieBeni = ComputeExtendedXieBeni(numDataPoints, quantity, u, X, V, q, K, totalQuantity);
            var fukuyamaSugeno = ComputeFukuyamaSugeno(numDataPoints, quantity, u, V, q, K, T, evals, maxm, d);

            return new ClusterValidityResult { FuzzyHypervolume = fuzzyHypervolume,
                                               PartitionDensity = partitionDensity, 
                                               AveragePartitionDensity = averagePartitionDensity,
                                               XieBeni = xieBeni, 
                                               ExtendedXieBeni = extendedXieBeni, 
                                               FukuyamaSugeno = fukuyamaSugeno };
        }
        #endregion
    }
}
