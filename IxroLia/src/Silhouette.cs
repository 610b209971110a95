/*
 * Carries silhouette results: per-point and per-cluster score arrays plus one overall score.
 */
namespace IxroLia
{
    public struct Silhouette
    {
        public double[] SilhouetteScores;
        public double[] ClusterSilhouetteScores;
        public double DataSilhouetteScore;
    }
}
