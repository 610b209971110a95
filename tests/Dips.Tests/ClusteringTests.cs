using IxroLia;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Three tight clusters of nine poles each (6 degrees round 120/40, 20/70 and 220/10), given as
/// unit vectors, with a numeric column that also sets them apart (about 1, 5 and 9 on 0..10).
/// </summary>
public class ClusteringTests
{
    private const int Size = 9;

    private static readonly double[][] Orient = new[] { (120.0, 40.0), (20.0, 70.0), (220.0, 10.0) }
        .SelectMany(c => TestPoles.Cluster(c.Item1, c.Item2, 6, Size - 1))
        .Select(p => { var v = p.GetVector3D(); return new[] { v.X, v.Y, v.Z }; })
        .ToArray();

    private static readonly double[][] Numeric = Enumerable.Range(0, 3 * Size)
        .Select(i => new[] { 1 + 4 * (i / Size) + 0.05 * (i % Size) }).ToArray();

    private static readonly double[] Min = [0], Max = [10];

    /// <summary>Each made cluster carries one label of its own.</summary>
    private static void AssertFindsTheClusters(int[] labels)
    {
        var perCluster = labels.Take(3 * Size).Chunk(Size).Select(c => c.Distinct().ToArray()).ToArray();
        Assert.All(perCluster, c => Assert.True(c.Length == 1 && c[0] >= 0, string.Join(",", labels)));
        Assert.Equal(3, perCluster.Select(c => c[0]).Distinct().Count());
    }

    [Fact]
    public void KMeans_IteratesToTheMadeClusters()
    {
        var centroids = KMeansUtility.InitOrientCentroids(3, 1);
        int[] labels = [];
        for (int i = 0; i < 10; i++)
        {
            labels = KMeansUtility.ClusterLabel(KMeansUtility.DistanceMatrix(3, Orient, centroids));
            centroids = KMeansUtility.NewOrientCentroids(Orient, labels, 3);
        }

        AssertFindsTheClusters(labels);
        // Each centroid is the axis through its cluster's centre pole (either sense).
        for (int k = 0; k < 3; k++)
            Assert.Equal(1, Math.Abs(Distances.DotProduct(centroids[labels[k * Size]], Orient[k * Size])), 4);
    }

    [Fact]
    public void DBSCAN_FindsTheClustersAndLeavesAStrayPoleAsNoise()
    {
        // Within a cluster 1 - cos^2 stays under 0.044 (12 degrees); between clusters it is far larger.
        var stray = TestPoles.Pole(70, 5).GetVector3D();
        var data = Orient.Append([stray.X, stray.Y, stray.Z]).ToArray();

        var result = DBSCAN.Cluster(0.05, 3, data);

        AssertFindsTheClusters(result.Labels);
        Assert.Equal(-1, result.Labels[^1]);
        Assert.InRange(result.SilhouetteScore, 0.9, 1);
        Assert.True(result.DunnIndex > 1);
    }

    [Fact]
    public void DBSCAN_ClustersNumericData()
    {
        // Gower distance |a - b| / 10: the three runs of values lie 0.4 apart within, 3.6 between.
        var result = DBSCAN.Cluster(0.05, 3, numericData: Numeric, minNumericData: Min, maxNumericData: Max);

        AssertFindsTheClusters(result.Labels);
    }

    [Fact]
    public void DBSCAN_LeavesAPointReachedOnlyByABorderPointAsNoise()
    {
        // Neighbours lie within 1 on 0..10. The core run at 1.8 to 2.2 reaches the border point
        // at 0.9; the point at 0 is a neighbour of that border point only.
        double[][] values = [[0], [0.9], [1.8], [2.0], [2.1], [2.2]];

        var result = DBSCAN.Cluster(0.1, 3, numericData: values, minNumericData: Min, maxNumericData: Max);

        Assert.Equal([-1, 0, 0, 0, 0, 0], result.Labels);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FuzzyClustering_FindsTheClusters(bool withNumeric)
    {
        var quantity = Enumerable.Repeat(1.0, Orient.Length).ToList();

        var result = FuzzyClustering.Run(3, 2, 3, 1e-5, 100, 7, quantity, 0.5, null, Orient,
            withNumeric ? Numeric : null, withNumeric ? Min : null, withNumeric ? Max : null);

        AssertFindsTheClusters(result.AllLabels);
        Assert.Equal(result.AllLabels, result.LabelsOutliers);
        Assert.InRange(result.SilhouetteScore, 0.8, 1);
    }

    [Fact]
    public void FuzzyClustering_GivesAFiniteHypervolumeForAFractionalFuzziness()
    {
        var quantity = Enumerable.Repeat(1.0, Orient.Length).ToList();

        var result = FuzzyClustering.Run(3, 1.5, 3, 1e-5, 100, 7, quantity, 0.5, null, Orient, Numeric, Min, Max);

        Assert.True(double.IsFinite(result.FuzzyHypervolume), result.FuzzyHypervolume.ToString());
    }

    [Fact]
    public void Silhouette_ScoresAGoodSplitAboveABadOne()
    {
        int[] good = Enumerable.Range(0, 3 * Size).Select(i => i / Size).ToArray();
        int[] bad = Enumerable.Range(0, 3 * Size).Select(i => i % 3).ToArray();

        var g = EvaluationMetrics.SilhouetteScore(3, good, Orient);
        var b = EvaluationMetrics.SilhouetteScore(3, bad, Orient);

        Assert.InRange(g.DataSilhouetteScore, 0.9, 1);
        Assert.All(g.ClusterSilhouetteScores, s => Assert.InRange(s, 0.9, 1));
        Assert.True(b.DataSilhouetteScore < 0);
        // A lone point in its own cluster scores 0.
        int[] single = good.Select((l, i) => i == 0 ? 3 : l).ToArray();
        Assert.Equal(0, EvaluationMetrics.SilhouetteScore(4, single, Orient).SilhouetteScores[0]);
    }
}
