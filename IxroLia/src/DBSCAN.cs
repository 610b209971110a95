namespace IxroLia;

/// <summary>
/// Labels use -1 for noise and 0..n_k-1 for clusters once remapped.
/// </summary>
public readonly struct DBSCANResults
{
    // Stores cluster labels and evaluation metrics
    public readonly int[] Labels;
    public readonly double SilhouetteScore;
    public readonly double DunnIndex;

    public DBSCANResults(int[] labels, double silhouetteScore, double dunnIndex)
    {
        Labels = labels;
        SilhouetteScore = silhouetteScore;
        DunnIndex = dunnIndex;
    }
}

public static class DBSCAN
{
    /// <summary>
    /// Returns every index whose Gower distance to the query point is at most eps. The point itself
    /// is included, since its distance to itself is 0. The row count comes from the first non-null
    /// data set, so all supplied sets must be the same length.
    /// </summary>
    public static List<int> NearestNeighbours(double _eps, IList<double[]>? orientData = null, double[]? orientPoint = null, IList<double[]>? numericData = null, double[]? numericPoint = null,
        double[]? minNumericData = null, double[]? maxNumericData = null, IList<string[]>? catData = null, string[]? catPoint = null,
        IDictionary<string, double[]>? vectorEmbeddings = null)
    {
        // Get the distance one point to all others
        int fullData = orientData is not null ? orientData.Count : numericData is not null ? numericData.Count : catData is not null ? catData.Count : 0;
        List<int> neighbours = new List<int>(fullData);

        for (int i = 0; i < fullData; i++)
        {
            // Reports the columns supplied for the query point; a missing per-row set is passed as
            // null.
            double gower_distance = Distances.GowerDist(orientPoint, orientData?[i], numericPoint, numericData?[i], minNumericData, maxNumericData, catPoint, catData?[i], vectorEmbeddings);            
            // If a neighbour, store index for return
            if (gower_distance <= _eps)
            {
                int add_neighbour = i;
                neighbours.Add(add_neighbour);  
            }
        }

        // Return list of neighbours
        return neighbours;
    }

    /// <summary>
    /// Core rule: a point is a core point when its neighbourhood, self included, holds at least
    /// minPts + 1 indices. Embeddings are fetched once here and shared by every distance call.
    /// </summary>
    public static DBSCANResults Cluster(double _eps = 0.03, int _minPts = 10, double[][]? orientData = null, double[][]? numericData = null,
        double[]? minNumericData = null, double[]? maxNumericData = null, string[][]? catData = null)
    {
        // Clusters the entire dataset using the chosen eps and minPts

        // Embeddings handled separately
        IDictionary<string, double[]>? vectorEmbeddings = catData is not null
            ? VectorEmbeddings.GetEmbeddingDictionary(catData)
            : null;

        // Point data size
        int dataSize = orientData?.Length ?? numericData?.Length ?? catData?.Length ?? 0;

        DBSCANResults resultingClusters;

        // Function: return distances to neighbouring points using GowerDist
        Func<int, List<int>> GetNeighbours = p => NearestNeighbours(
            _eps, orientData, orientData?.ElementAtOrDefault(p), numericData, numericData?.ElementAtOrDefault(p),
            minNumericData, maxNumericData, catData, catData?.ElementAtOrDefault(p), vectorEmbeddings
        );

        // All labels start as noise (-1); only expansion from a core point assigns a cluster.
        int[] labels = new int[dataSize];
        int clusterLabel;

        for (int i = 0; i < dataSize; i++)
        {
            labels[i] = -1;
        }

        clusterLabel = 0;

        for (int i = 0; i < dataSize; i++)
        {
            try
            {
                // Handle errs
                if (_eps < 0)
                {
                    // Validated inside the loop, so an empty data set never throws here even with
                    // a negative eps.
                    throw new ArgumentOutOfRangeException("eps must be positive.");
                }

                // If the point is unclassified
                if (labels[i] == -1)
                {
                    // Count its nearest neighbours
                    List<int> neighbourCount = GetNeighbours(i);
                    int j;

                    // Label the neighbourhood as a cluster
                    // If there are enough nearby neighbours
                    // The +1 is to ignore itself, checking if same value
                    if (neighbourCount.Count >= _minPts + 1)
                    {
                        for (int k = 0; k < neighbourCount.Count; k++)
                        {
                            int index = neighbourCount[k];
                            labels[index] = clusterLabel;
                        }
                    }
                    // neighbourCount grows inside this loop and Count is re-read every pass, so
                    // newly added points are expanded too. This is how the cluster spreads through
                    // density-connected points.
                    for (j = 1; labels[i] == clusterLabel && j < neighbourCount.Count; j++)
                    {
                        int indPoint = neighbourCount[j]; // current neighbour

                        // Now count how many neighbours the current one has
                        List<int> neighbourNeighbourCount = GetNeighbours(indPoint);
                        if (neighbourNeighbourCount.Count >= _minPts + 1)
                        {
                            neighbourCount.AddRange(neighbourNeighbourCount);
                            // Distinct keeps first-occurrence order, so indices already visited
                            // stay ahead of j and are not expanded twice.
                            neighbourCount = neighbourCount.Distinct().ToList();
                            for (int k = 0; k < neighbourCount.Count; k++)
                            {
                                int index = neighbourCount[k];
                                labels[index] = clusterLabel;
                            }
                        }
                    }
                    // Incremented even when the point was not a core point and nothing got this
                    // label, which leaves gaps in the numbering. RemapLabels closes them.
                    clusterLabel += 1;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
        }
        // Remap to have numbers as 0, 1, 2 ... class size
        int[] remap_labels = RemapLabels(labels);

        #region Evaluation Metrics

        // n_k counts real clusters only; noise is excluded.
        int n_k = remap_labels.Where(x => x >= 0).Distinct().Count();
        double sil_score_dbscan = EvaluationMetrics.SilhouetteScore(n_k, remap_labels, orientData, numericData,
            minNumericData, maxNumericData, catData, vectorEmbeddings).DataSilhouetteScore;
        double dunn_score_dbscan = EvaluationMetrics.DunnIndex(n_k, remap_labels, orientData, numericData,
            minNumericData, maxNumericData, catData, vectorEmbeddings);

        #endregion

        resultingClusters = new DBSCANResults(remap_labels, sil_score_dbscan, dunn_score_dbscan);

        return resultingClusters;
    }

    /// <summary>
    /// Example: [-1, 3, 3, 7] becomes [-1, 0, 0, 1]. Order among clusters is kept, and noise stays
    /// -1.
    /// </summary>
    public static int[] RemapLabels(int[] labels)
    {
        // Extracts cluster labels into a 0 to n_k-1 range

        // Extract unique cluster labels (ignore noise label -1)
        int[] oldLabels = labels.Where(x => x >= 0).Distinct().OrderBy(x => x).ToArray();

        // Create mapping dictionary
        Dictionary<int, int> labelMap = new Dictionary<int, int>(oldLabels.Count());

        for (int newLabel = 0; newLabel < (oldLabels.Count()); newLabel++)
        {
            labelMap[oldLabels[newLabel]] = newLabel;
        }

        // Create new labels array
        int[] newLabels = new int[labels.Length];

        // -1 stays noise label
        for (int x = 0; x < newLabels.Length; x++)
        {
            newLabels[x] = -1;
        }

        // Assign new cluster labels
        for (int i = 0; i < labels.Length; i++)
        {
            if (labels[i] != -1)
            {
                newLabels[i] = labelMap[labels[i]];
            }
        }

        // Return
        return newLabels;
    }
}
