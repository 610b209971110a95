using DipsData.BearingData;
using DipsData.PoleData;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.FeatureAnalysis
{
    /// <summary>
    /// Eigenvector analysis of the orientation tensor of a group of poles (Scheidegger 1965,
    /// Woodcock 1977): the axes and strengths of the principal directions of the fabric.
    /// </summary>
    public static class EigenVectorAnalysis
    {
        /// <summary>
        /// Builds the orientation tensor T = sum of q·v·vᵀ over the pole unit vectors v, each scaled
        /// by its quantity q (weighted or not), and decomposes it.
        /// </summary>
        /// <param name="poles">The poles.</param>
        /// <param name="weighted">If true, each pole counts with its weighted quantity.</param>
        /// <param name="eigenVectors">The principal axes as lower hemisphere bearings, from the largest
        /// eigenvalue to the smallest; empty when there is no pole quantity.</param>
        /// <param name="eigenValues">The eigenvalues of T, largest first; they sum to the total quantity.</param>
        /// <param name="S1">The largest eigenvalue divided by the total quantity.</param>
        /// <param name="S2">The middle eigenvalue divided by the total quantity.</param>
        /// <param name="S3">The smallest eigenvalue divided by the total quantity.</param>
        /// <param name="intensity">Lisle's (1985) fabric intensity 7.5·Σ(Si − 1/3)², 0 for a uniform
        /// spread and 5 for poles all along one axis.</param>
        /// <returns>True if the decomposition could be made.</returns>
        public static bool ComputeEigen(IEnumerable<Pole> poles, bool weighted, out TrendPlunge[] eigenVectors,
            out double[] eigenValues, out double S1, out double S2, out double S3, out double intensity)
        {
            eigenVectors = Array.Empty<TrendPlunge>();
            eigenValues = Array.Empty<double>();
            S1 = S2 = S3 = intensity = 0.0;

            var tensor = Matrix<double>.Build.Dense(3, 3);
            double total = 0.0;
            foreach (var pole in poles)
            {
                double q = pole.GetQuantity(weighted);
                var v = pole.GetPoleVector3D();
                double[] c = { v.X, v.Y, v.Z };
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        tensor[i, j] += q * c[i] * c[j];
                    }
                }
                total += q;
            }

            if (total <= 0.0)
            {
                return false;
            }

            // The tensor is symmetric, so the decomposition is real; MathNet lists it in ascending
            // order of eigenvalue, and it is reversed here to put the largest first.
            var evd = tensor.Evd(Symmetricity.Symmetric);
            var order = Enumerable.Range(0, 3).OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            eigenValues = order.Select(i => Math.Max(0.0, evd.EigenValues[i].Real)).ToArray();
            eigenVectors = order.Select(i =>
            {
                var col = evd.EigenVectors.Column(i);
                return TrendPlunge.GetTrendPlungeFromVector3D(new Vector3D(col[0], col[1], col[2])).EnsureBearingValidRange(false);
            }).ToArray();

            S1 = eigenValues[0] / total;
            S2 = eigenValues[1] / total;
            S3 = eigenValues[2] / total;
            intensity = 7.5 * (Math.Pow(S1 - 1.0 / 3.0, 2) + Math.Pow(S2 - 1.0 / 3.0, 2) + Math.Pow(S3 - 1.0 / 3.0, 2));
            return true;
        }
    }
}
