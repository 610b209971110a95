using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;
using DipsData.PoleData;
using MathNet.Numerics.LinearAlgebra;

namespace DipsData.FeatureAnalysis
{
    /// <summary>
    /// Eigen analysis of the orientation tensor of a group of poles: the tensor sums each pole's
    /// unit vector times its transpose, scaled by the pole's quantity, over the total quantity.
    /// </summary>
    public static class EigenVectorAnalysis
    {
        /// <summary>
        /// Gives the eigenvectors as lower-hemisphere directions and their normalised eigenvalues,
        /// largest first (S1 &gt;= S2 &gt;= S3, summing to 1), and the intensity ln(S1/S3). With no
        /// quantity, the arrays are empty and the values zero.
        /// </summary>
        public static void ComputeEigen(IEnumerable<Pole> poles, bool weighted, out TrendPlunge[] eigenVectors,
            out double[] eigenValues, out double S1, out double S2, out double S3, out double intensity)
        {
            var tensor = Matrix<double>.Build.Dense(3, 3);
            var total = 0.0;
            foreach (var pole in poles)
            {
                var quantity = pole.GetQuantity(weighted);
                var v = pole.GetPoleVector3D();
                var components = new[] { v.X, v.Y, v.Z };
                for (var i = 0; i < 3; i++)
                    for (var j = 0; j < 3; j++)
                        tensor[i, j] += quantity * components[i] * components[j];
                total += quantity;
            }

            if (total <= 0)
            {
                eigenVectors = Array.Empty<TrendPlunge>();
                eigenValues = Array.Empty<double>();
                S1 = S2 = S3 = intensity = 0;
                return;
            }

            var evd = (tensor / total).Evd(Symmetricity.Symmetric);
            var order = Enumerable.Range(0, 3).OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            eigenValues = order.Select(i => Math.Max(0.0, evd.EigenValues[i].Real)).ToArray();
            eigenVectors = order
                .Select(i => new TrendPlunge(new Vector3D(evd.EigenVectors[0, i], evd.EigenVectors[1, i], evd.EigenVectors[2, i]))
                    .EnsureBearingValidRange(false))
                .ToArray();
            S1 = eigenValues[0];
            S2 = eigenValues[1];
            S3 = eigenValues[2];
            intensity = S3 > 0 ? Math.Log(S1 / S3) : double.PositiveInfinity;
        }
    }
}
