using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.FeatureAnalysis
{
    /// <summary>
    /// A fold defined by a window around the poles of its folded surfaces. The poles of a
    /// cylindrical fold spread along a great circle (the π-girdle); the pole of that girdle is the
    /// fold axis.
    /// </summary>
    public class Fold
    {
        private readonly IPoleWindow _foldWindow;

        public Fold(IPoleWindow foldWindow)
        {
            _foldWindow = foldWindow;
        }

        /// <summary>
        /// Compute the pole list of all poles that are inside of the fold window region, a pole
        /// whose reversed direction lies in the window being taken reversed.
        /// </summary>
        /// <param name="poleList">The original pole list.</param>
        /// <param name="polesInsideFold">The poles within the fold window.</param>
        /// <returns>True if poles are within the fold window.</returns>
        public bool ComputePolesInside(IEnumerable<Pole> poleList, out IList<Pole> polesInsideFold)
        {
            // A fold window gathers its poles as a set window does.
            return new Set(_foldWindow).ComputePolesInside(poleList, out polesInsideFold);
        }

        /// <summary>
        /// Eigenvector analysis of the poles. The eigenvectors come from the largest eigenvalue to
        /// the smallest: the first is the mean of the fabric, the last is the pole of the best-fit
        /// girdle, i.e. the fold axis. With the normalized eigenvalues S1 ≥ S2 ≥ S3, Woodcock's (1977)
        /// shape is K = ln(S1/S2) / ln(S2/S3) (above 1 a cluster, below 1 a girdle) and his
        /// strength is C = ln(S1/S3).
        /// </summary>
        /// <param name="poles">The poles.</param>
        /// <param name="weighted">If true, the poles count with their weighted quantity.</param>
        /// <param name="numPoles">The sum of the pole quantities, rounded.</param>
        /// <param name="numEntries">The number of poles.</param>
        /// <param name="eigenVectors">Three eigenvectors, largest eigenvalue first; None without poles.</param>
        /// <param name="eigenValues">The three normalized eigenvalues S1, S2, S3; None without poles.</param>
        /// <param name="woodcockS1S3">The ratio S1/S3; None when S3 is zero.</param>
        /// <param name="woodcockK">Woodcock's K; None when a ratio is undefined or S2 equals S3.</param>
        /// <param name="woodcockC">Woodcock's C; None when S3 is zero.</param>
        public static void ComputeFoldAnalysis(IEnumerable<Pole> poles, bool weighted, ref int numPoles,
            ref int numEntries, ref Maybe<TrendPlunge>[] eigenVectors, ref Maybe<double>[] eigenValues,
            ref Maybe<double> woodcockS1S3, ref Maybe<double> woodcockK, ref Maybe<double> woodcockC)
        {
            var poleList = poles.ToList();
            numEntries = poleList.Count;
            numPoles = (int)Math.Round(poleList.Sum(p => p.GetQuantity(weighted)));
            eigenVectors = new Maybe<TrendPlunge>[3];
            eigenValues = new Maybe<double>[3];
            woodcockS1S3 = Maybe<double>.None;
            woodcockK = Maybe<double>.None;
            woodcockC = Maybe<double>.None;

            EigenVectorAnalysis.ComputeEigen(poleList, weighted, out var vectors, out var values,
                out var s1, out var s2, out var s3, out _);
            if (vectors.Length == 0)
            {
                return;
            }

            for (int i = 0; i < 3; i++)
            {
                eigenVectors[i] = vectors[i];
                eigenValues[i] = values[i];
            }

            if (s3 > 0.0)
            {
                woodcockS1S3 = s1 / s3;
                woodcockC = Math.Log(s1 / s3);
                double lnS2S3 = Math.Log(s2 / s3);
                if (lnS2S3 > 0.0)
                {
                    woodcockK = Math.Log(s1 / s2) / lnS2S3;
                }
            }
        }
    }
}
