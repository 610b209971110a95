/*
 * Carries one clustering run's results as public fields: two label arrays, fuzzy hypervolume,
 * silhouette and Dunn scores in two variants each, quantization error and an optional GBest
 * matrix.
 */
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;

namespace IxroLia
{
    public struct ModelResults
    {
        public int[] AllLabels;
        public int[] LabelsOutliers;
        public double FuzzyHypervolume;
        public double SilhouetteScore;
        public double DunnIndex;
        public double SilhouetteScoreOutliers;
        public double DunnIndexOutliers;
        public double QuantizationError;
        public double[][]? GBest;
        
        

    }
}
