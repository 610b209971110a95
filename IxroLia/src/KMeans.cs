/*
 * Defines read-only result containers for clustering runs. Each constructor stores the references
 * it is given, so the arrays stay shared with whoever built them and can still be changed through
 * them.
 */
namespace IxroLia;

public readonly struct EigenanalysisResults
{
    public readonly double[][] Centroids;
    public readonly double[][] Eigenvalues;

    public EigenanalysisResults(double[][] centroids, double[][] eigenvalues)
    {
        Centroids = centroids;
        Eigenvalues = eigenvalues;
    }
}

public readonly struct ClusteringResults
{
    public readonly int[] Labels;
    public readonly IList<double[]> OrientCentroids;
    public readonly IList<double[]> NumericCentroids;
    /// <summary>
    /// Holds one list per cluster, each with one embedding vector per categorical column, which is
    /// the shape GowerDistCentroids takes for its embedding arguments.
    /// </summary>
    public readonly List<List<double[]>> EmbeddingCentroids;
    public readonly double[][] MembershipMatrix;
    public readonly double[][] DistanceMatrix;
    public readonly double[][] Eigenvalues;

    public ClusteringResults(int[] labels, IList<double[]> orientCentroids, IList<double[]> numericCentroids, List<List<double[]>> embeddingCentroids,
        double[][] membershipMatrix, double[][] distanceMatrix, double[][] eigenvalues)
    {
        Labels = labels;
        OrientCentroids = orientCentroids;
        NumericCentroids = numericCentroids;
        EmbeddingCentroids = embeddingCentroids;
        MembershipMatrix = membershipMatrix;
        DistanceMatrix = distanceMatrix;
        Eigenvalues = eigenvalues;
    }
}
