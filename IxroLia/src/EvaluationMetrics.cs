namespace IxroLia;

/// <summary>
/// Quality scores computed after noise points are dropped. Labels must be 0..n_k-1.
/// </summary>
public class EvaluationMetrics
{
    // Quantify the quality of the clustering

    public static double[] SilhouetteA(IList<int> labels, IList<double[]>? orientData = null,
        IList<double[]>? numericData = null, IList<double>? minNumericData = null, IList<double>? maxNumericData = null,
        IList<string[]>? catData = null, IDictionary<string, double[]>? vectorEmbeddings = null)
    {
        // Average distance within a cluster

        // Dimensions
        int orientDimension = 3;
        // Column counts are read from row 0, so every row must have the same width and the data
        // set must be non-empty.
        int numericDimension = numericData is not null ? numericData[0].Length : 0;
        int catDimension = catData is not null ? catData[0].Length : 0;
        // Data size
        int dataSize = orientData?.Count ?? numericData?.Count ?? catData?.Count ?? 0;

        // Silhouette A parameters
        double[] silhouette_a = new double[dataSize];
        int labelsCount = labels.Count;

        // Iterate through the labels, for each point
        // Parallel for loop - significantly improves efficiency
        Parallel.For(0, dataSize, (i) =>
        {
            int cluster = labels[i];
            double[]? orientIPoint = orientData?[i];
            double[]? numericIPoint = numericData?[i];
            string[]? catIPoint = catData?[i];

            // Retrieve indexes where label matches i - the intra-cluster data
            int[] iClusterIndices = Enumerable.Range(0, labelsCount).Where(i => labels[i] == cluster).ToArray();

            // If the size is only 1, then its own cluster, so distance measure is 0
            if (iClusterIndices.Length == 0)
            {
                // Not reached in practice, since point i always carries its own label.
                silhouette_a[i] = -99; // Obvious outlier
            }
            else if (iClusterIndices.Length == 1)
            {
                // A singleton has no other members, so its mean intra-cluster distance is taken as
                // 0.
                silhouette_a[i] = 0;
            }

            // Otherwise need to calc total intra-cluster distance
            else if (iClusterIndices.Length > 1)
            {
                // Retrieve relevant intra-cluster point data
                double[][]? orientIClusterPoints = orientData is not null ? new double[iClusterIndices.Length][] : null;
                double[][]? numericIClusterPoints = numericData is not null ? new double[iClusterIndices.Length][] : null;
                string[][]? catIClusterPoints = catData is not null ? new string[iClusterIndices.Length][] : null;
                // Filled but never read below; GowerDist looks the embeddings up again by text.
                List<double[]>? vectorEmbeddingIClusterPoints = vectorEmbeddings is not null ? new List<double[]>() : null;

                for (int x = 0; x < iClusterIndices.Length; x++)
                {
                    if (orientIClusterPoints is not null)
                    {
                        orientIClusterPoints[x] = new double[orientDimension];

                        for (int y = 0; y < orientDimension; y++)
                        {
                            orientIClusterPoints[x][y] = orientData[iClusterIndices[x]][y];
                        }
                    }

                    if (numericIClusterPoints is not null)
                    {
                        numericIClusterPoints[x] = new double[numericDimension];

                        for (int y = 0; y < numericDimension; y++)
                        {
                            numericIClusterPoints[x][y] = numericData[iClusterIndices[x]][y];
                        }
                    }

                    if (catIClusterPoints is not null & vectorEmbeddings is not null)
                    {
                        catIClusterPoints[x] = new string[catDimension];

                        for (int y = 0; y < catDimension; y++)
                        {
                            catIClusterPoints[x][y] = catData[iClusterIndices[x]][y];
                            vectorEmbeddingIClusterPoints.Add(vectorEmbeddings[catData[iClusterIndices[x]][y]]);
                        }
                    }
                }

                double a_total_dist = 0;

                // Calculate distance values within current cluster i
                for (int k = 0; k < iClusterIndices.Length; k++)
                {
                    // The distance value is 1 - expected distance value (i.e. within bounds 0, 1)
                    // Formula a(i) = ( sum (b = 1 until cluster_size) [ d(i,b) ]) / (size(i) - 1)
                    // where b != i
                    double diff_dist = Distances.GowerDist(orientIPoint, orientIClusterPoints?[k], numericIPoint,
                        numericIClusterPoints?[k], minNumericData, maxNumericData, catIPoint, catIClusterPoints?[k], vectorEmbeddings);

                    a_total_dist += diff_dist;
                }
                // Denominator - 1 to account for checking distance to itself
                double a_dist = a_total_dist / (iClusterIndices.Length - 1);

                // Assign to array
                silhouette_a[i] = a_dist;
            }

            return;
        });


        return silhouette_a;
    }


    public static double[] SilhouetteB(int n_k, IList<int> labels, IList<double[]>? orientData = null,
        IList<double[]>? numericData = null, IList<double>? minNumericData = null, IList<double>? maxNumericData = null,
        IList<string[]>? catData = null, IDictionary<string, double[]>? vectorEmbeddings = null)
    {
        // Average for other intra-clusters distance

        // Dimensions
        int orientDimension = 3;
        int numericDimension = numericData is not null ? numericData[0].Length : 0;
        int catDimension = catData is not null ? catData[0].Length : 0;
        // Data size
        int dataSize = orientData?.Count ?? numericData?.Count ?? catData?.Count ?? 0;

        // Silhouette B parameters
        double[]? silhouette_b = new double[dataSize];
        int labelsCount = labels.Count;

        // Handle different cluster sizes
        if (n_k == 1) // Only one cluster exists - b is 0 for each point i
        {
            for (int i = 0; i < dataSize; i++)
            {
                silhouette_b[i] = 0;
            }
        }

        else if (n_k > 1) // More than one cluster exist
        {
            // Parallel for loop - significantly improves efficiency
            Parallel.For(0, dataSize, (i) =>
            {
                int cluster = labels[i];
                double[]? orientIPoint = orientData?[i];
                double[]? numericIPoint = numericData?[i];
                string[]? catIPoint = catData?[i];

                // Retrieve indexes where label doesn't match cluster i - the inter-cluster data
                List<double> b_dist_list = new List<double>(n_k);

                // Assumes labels are exactly 0..n_k-1; a label outside that range would fall into
                // no cluster.
                for (int k = 0; k < n_k; k++)
                {
                    if (k != cluster)
                    {
                        // Retrieve indexes where label k matches - the k inter-cluster data
                        int[] kClusterIndices = Enumerable.Range(0, labelsCount).Where(i => labels[i] == k).ToArray();

                        // Retrieve relevant k inter-cluster point data
                        double[][]? orientKClusterPoints = orientData is not null ? new double[kClusterIndices.Length][] : null;
                        double[][]? numericKClusterPoints = numericData is not null ? new double[kClusterIndices.Length][] : null;
                        string[][]? catKClusterPoints = catData is not null ? new string[kClusterIndices.Length][] : null;
                        List<double[]>? vectorEmbeddingKClusterPoints = vectorEmbeddings is not null ? new List<double[]>() : null;

                        for (int x = 0; x < kClusterIndices.Length; x++)
                        {
                            if (orientKClusterPoints is not null)
                            {
                                orientKClusterPoints[x] = new double[orientDimension];

                                for (int y = 0; y < orientDimension; y++)
                                {
                                    orientKClusterPoints[x][y] = orientData[kClusterIndices[x]][y];
                                }
                            }

                            if (numericKClusterPoints is not null)
                            {
                                numericKClusterPoints[x] = new double[numericDimension];

                                for (int y = 0; y < numericDimension; y++)
                                {
                                    numericKClusterPoints[x][y] = numericData[kClusterIndices[x]][y];
                                }
                            }

                            if (catKClusterPoints is not null & vectorEmbeddings is not null)
                            {
                                catKClusterPoints[x] = new string[catDimension];

                                for (int y = 0; y < catDimension; y++)
                                {
                                    catKClusterPoints[x][y] = catData[kClusterIndices[x]][y];
                                    vectorEmbeddingKClusterPoints.Add(vectorEmbeddings[catData[kClusterIndices[x]][y]]);
                                }
                            }
                        }

                        double b_diff_dist_k_total = 0;

                        // Calculate distance values between current cluster i and k
                        for (int l = 0; l < kClusterIndices.Length; l++)
                        {
                            // The distance value is 1 - expected distance value (i.e. within bounds 0, 1)
                            // Formula b_1(i) = (sum (b = 1 until cluster_size(k)) (d(i, b)) ) / (cluster_size(k))
                            double diff_dist = Distances.GowerDist(orientIPoint, orientKClusterPoints?[l], numericIPoint,
                                numericKClusterPoints?[l], minNumericData, maxNumericData, catIPoint, catKClusterPoints?[l], vectorEmbeddings);

                            b_diff_dist_k_total += diff_dist;
                        }
                        // Divides by the full size of cluster k, because point i is not a member
                        // of it.
                        double b_diff_dist_k = b_diff_dist_k_total / (kClusterIndices.Length);

                        // Add result to the end of the list
                        b_dist_list.Add(b_diff_dist_k);

                    }
                }

                // Formula b = min(b_1(i), ... , b_n_k(i))
                // Where n_k is number of clusters
                double b_dist_min = b_dist_list.Min();

                // Assign to array
                silhouette_b[i] = b_dist_min;

                return;
            });
        }

        return silhouette_b;
    }

    public static Silhouette SilhouetteScore(int n_k, int[] clusterLabels, IList<double[]>? orientData = null,
        IList<double[]>? numericData = null, IList<double>? minNumericData = null, IList<double>? maxNumericData = null,
        IList<string[]>? catData = null, IDictionary<string, double[]>? vectorEmbeddings = null)
    {
        // Dimensions
        int numericDimension = numericData is not null ? numericData[0].Length : 0;
        int catDimension = catData is not null ? catData[0].Length : 0;
        // Data size
        int fullData = orientData is not null ? orientData.Count : numericData is not null ? numericData.Count : catData is not null ? catData.Count : 0;

        // Extract silhouette score of each cluster, i.e. average of their data points, calc according to formulae ( (b - a )/ max(a, b) )
        Silhouette silhouetteResults;

        // Remove noise label for analysis - variables denoted by '~noiseRemoved'
        List<int> labelsNoiseRemoved = new List<int>(fullData);
        // Noise rows are dropped so that they join no cluster and no average. Indices after
        // removal no longer match the original rows.
        List<double[]>? orientDataNoiseRemoved = orientData is not null ? new List<double[]>(fullData) : null;
        List<double[]>? numericDataNoiseRemoved = numericData is not null ? new List<double[]>(fullData) : null;
        List<string[]>? catDataNoiseRemoved = catData is not null ? new List<string[]>(fullData) : null;

        // Noise label removal to be done for evaluation metrics
        for (int i = 0; i < fullData; i++)
        {
            if (clusterLabels[i] >= 0)
            {
                labelsNoiseRemoved.Add(clusterLabels[i]);
                orientDataNoiseRemoved?.Add(orientData[i]);
                numericDataNoiseRemoved?.Add(numericData[i]);
                catDataNoiseRemoved?.Add(catData[i]);
            }
        }

        Dictionary<int, int[]> clusters = new Dictionary<int, int[]>(n_k);
        for (int k = 0; k < n_k; k++)
        {
            clusters[k] = Enumerable.Range(0, labelsNoiseRemoved.Count).Where(i => labelsNoiseRemoved[i] == k).ToArray();
        }

        // An all-noise result returns this default: null score arrays and a score of 0.
        silhouetteResults = default;

        // If there is any data, otherwise return default value for everything
        if (labelsNoiseRemoved.Count > 0)
        {
            // Retrieve all relevant distance vectors and store as array
            double[] silhouette_a = EvaluationMetrics.SilhouetteA(labelsNoiseRemoved, orientDataNoiseRemoved,
                numericDataNoiseRemoved, minNumericData, maxNumericData, catDataNoiseRemoved, vectorEmbeddings);
            double[] silhouette_b = EvaluationMetrics.SilhouetteB(n_k, labelsNoiseRemoved, orientDataNoiseRemoved,
                numericDataNoiseRemoved, minNumericData, maxNumericData, catDataNoiseRemoved, vectorEmbeddings);

            // Return values array
            double[] silhouetteScores = new double[labelsNoiseRemoved.Count];
            for (int i = 0; i < silhouetteScores.Length; i++)
            {
                // -2 is outside the valid range of -1 to 1 and marks scores not yet computed, so
                // the next loop can tell them apart from the forced zeros.
                silhouetteScores[i] = -2; // Obvious outliers
            }

            // Calculate silhouettes according to formulae
            // Exception is where cluster size = 1 or if n_k = 1
            // Then silhouette score is inherently 0
            for (int i = 0; i < labelsNoiseRemoved.Count; i++)
            {
                int cluster = labelsNoiseRemoved[i];

                // If the cluster is of size 1
                if (clusters[cluster].Length == 1)
                {
                    silhouetteScores[i] = 0;
                }

                else if (n_k == 1)
                {
                    silhouetteScores[i] = 0;
                }
            }

            // Calculate the remaining silhouette scores
            for (int i = 0; i < labelsNoiseRemoved.Count; i++)
            {
                // Skips forced zeros. A computed score is always in [-1, 1], never -2, so every
                // remaining point is filled.
                if (silhouetteScores[i] != 0)
                {
                    // Example: a = 0.2, b = 0.5 gives (0.5 - 0.2) / 0.5 = 0.6.
                    double silhouetteScore = (silhouette_b[i] - silhouette_a[i]) / Math.Max(silhouette_b[i], silhouette_a[i]);
                    silhouetteScores[i] = silhouetteScore;
                }
            }


            // Calculate individual silhouette scores and the mean silhouette data_score
            // Assigned to variables in SilhouetteScores struct
            double[] clusterMeans = new double[n_k];

            for (int i = 0; i < n_k; i++)
            {
                int[] indices = clusters[i];
                double[] scores = new double[indices.Length];
                for (int j = 0; j < indices.Length; j++)
                {
                    scores[j] = silhouetteScores[indices[j]];
                }
                // Each cluster here has at least one member, since its label was found among the
                // kept points, so Average does not see an empty array.
                double cluster_score = scores.Average();
                clusterMeans[i] = cluster_score;
            }
            double data_score = silhouetteScores.Average();

            silhouetteResults.SilhouetteScores = silhouetteScores;
            silhouetteResults.ClusterSilhouetteScores = clusterMeans;
            silhouetteResults.DataSilhouetteScore = data_score;
        }

        return silhouetteResults;
    }

    /// <summary>
    /// Ratio of the smallest distance between centroids to the largest mean distance from points to
    /// their own centroid. Higher means tighter, better-separated clusters.
    /// </summary>
    public static double DunnIndex(int n_k, int[] clusterLabels, IList<double[]>? orientData = null,
        IList<double[]>? numericData = null, IList<double>? minNumericData = null, IList<double>? maxNumericData = null,
        IList<string[]>? catData = null, IDictionary<string, double[]>? vectorEmbeddings = null)
    {
        // Dimensions
        int orientDimension = 3;
        int numericDimension = numericData is not null ? numericData[0].Length : 0;
        int catDimension = catData is not null ? catData[0].Length : 0;
        // Data size
        int fullData = orientData is not null ? orientData.Count : numericData is not null ? numericData.Count : catData is not null ? catData.Count : 0;

        // Remove noise label - for evaluation metrics only
        int noise_free_label_count = clusterLabels.Where(n => n >= 0).Count();

        // Remove noise label for analysis - variables denoted by '~noiseRemoved'
        List<int> labelsNoiseRemoved = new List<int>(noise_free_label_count);
        List<double[]>? orientDataNoiseRemoved = orientData is not null ? new List<double[]>(noise_free_label_count) : null;
        List<double[]>? numericDataNoiseRemoved = numericData is not null ? new List<double[]>(noise_free_label_count) : null;
        List<string[]>? catDataNoiseRemoved = catData is not null ? new List<string[]>(noise_free_label_count) : null;

        // Noise label removal to be done for evaluation metrics
        for (int i = 0; i < fullData; i++)
        {
            if (clusterLabels[i] >= 0)
            {
                labelsNoiseRemoved.Add(clusterLabels[i]);
                orientDataNoiseRemoved?.Add(orientData[i]);
                numericDataNoiseRemoved?.Add(numericData[i]);
                catDataNoiseRemoved?.Add(catData[i]);
            }
        }

        // Base case
        double dunn_index = 0;

        // Returns 0 when there is no data, a single point, a single cluster, or every point on its
        // own, since the ratio is undefined or meaningless there.
        if (labelsNoiseRemoved.Count == 1 || n_k == 1 || labelsNoiseRemoved.Count == n_k || labelsNoiseRemoved.Count == 0) // Invalid to find Dunn index
        {
            return dunn_index;
        }

        // Then continue calculating Dunn idex by finding centroids
        // Find centroids of each cluster
        // Note to remove noise for the Dunn index calculation
        double[] centroid_distances = new double[n_k];
        List<double> intercluster_distances = new List<double>();

        // Calculate centroids
        double[][]? orientCentroids = orientData is not null ? KMeansUtility.NewOrientCentroids(orientData, clusterLabels, n_k) : null;
        double[][]? numericCentroids = numericData is not null ? KMeansUtility.NewNumericCentroids(numericData, clusterLabels, n_k) : null;
        List<List<double[]>>? embeddingCentroids = catData is not null & vectorEmbeddings is not null ? KMeansUtility.NewCatEmbeddingCentroids(catData, vectorEmbeddings, clusterLabels, n_k) : null;

        // For each cluster
        for (int cluster = 0; cluster < n_k; cluster++)
        {
            // Extract the data of each cluster as a whole
            int[] clusterIndices = Enumerable.Range(0, labelsNoiseRemoved.Count()).Where(i => labelsNoiseRemoved[i] == cluster).ToArray();

            // Retrieve relevant cluster specific points
            double[][]? orientCluster = orientData is not null ? new double[clusterIndices.Length][] : null;
            double[][]? numericCluster = numericData is not null ? new double[clusterIndices.Length][] : null;
            string[][]? catCluster = catData is not null ? new string[clusterIndices.Length][] : null;
            List<List<double[]>> embeddingCluster = new List<List<double[]>>();

            for (int i = 0; i < clusterIndices.Length; i++)
            {
                if (orientCluster is not null)
                {
                    orientCluster[i] = new double[orientDimension];

                    for (int j = 0; j < orientDimension; j++)
                    {
                        orientCluster[i][j] = orientDataNoiseRemoved[clusterIndices[i]][j];
                    }
                }

                if (numericCluster is not null)
                {
                    numericCluster[i] = new double[numericDimension];

                    for (int j = 0; j < numericDimension; j++)
                    {
                        numericCluster[i][j] = numericDataNoiseRemoved[clusterIndices[i]][j];
                    }
                }

                if (catCluster is not null && vectorEmbeddings is not null)
                {
                    List<double[]> dimensionVector = new List<double[]>();

                    for (int j = 0; j < catDimension; j++)
                    {
                        // Stores the embedding vectors, not the text, so that GowerDistCentroids
                        // can compare them with the averaged centroid vectors.
                        dimensionVector.Add(vectorEmbeddings[catDataNoiseRemoved[clusterIndices[i]][j]]);
                    }

                    embeddingCluster.Add(dimensionVector);
                }
            }

            double[] dataDistances = new double[clusterIndices.Length];

            // Calculate distance of each point to its cluster centroids
            for (int i = 0; i < clusterIndices.Length; i++)
            {
                double data_dist = 0;

                // In case of no embeddings
                if (catCluster is null || vectorEmbeddings is null)
                {
                    data_dist = Distances.GowerDistCentroids(orientCentroids?[cluster], orientCluster?[i],
                    numericCentroids?[cluster], numericCluster?[i], minNumericData, maxNumericData, null, null);
                    dataDistances[i] = data_dist;
                }
                
                // In case of embeddings, add to matrix
                else if (catCluster is not null)
                {
                    data_dist = Distances.GowerDistCentroids(orientCentroids?[cluster], orientCluster?[i],
                    numericCentroids?[cluster], numericCluster?[i], minNumericData, maxNumericData, embeddingCentroids?[cluster], embeddingCluster?[i]);
                    dataDistances[i] = data_dist;
                }
            }
            // Mean distance of the cluster's points to their centroid; this cluster's spread in
            // the denominator.
            double averageDataDistance = dataDistances.Average();

            centroid_distances[cluster] = averageDataDistance;
        }

        // Find distance between cluster centroids - deal with embeddings similarly
        for (int i = 0; i < n_k; i++)
        {
            // Visits each unordered pair once; with n_k ≥ 2 the list is non-empty before Min.
            for (int j = i+1; j < n_k; j++)
            {
                if (vectorEmbeddings is null)
                {
                    double centroid_dist = Distances.GowerDistCentroids(orientCentroids?[i], orientCentroids?[j],
                    numericCentroids?[i], numericCentroids?[j], minNumericData, maxNumericData, null, null);
                    intercluster_distances.Add(centroid_dist);
                }
                else if (vectorEmbeddings is not null)
                {
                    double centroid_dist = Distances.GowerDistCentroids(orientCentroids?[i], orientCentroids?[j],
                    numericCentroids?[i], numericCentroids?[j], minNumericData, maxNumericData, embeddingCentroids?[i], embeddingCentroids?[j]);
                    intercluster_distances.Add(centroid_dist);
                }
            }
        }
        double min_dist = intercluster_distances.Min();
        double max_dist = centroid_distances.Max();

        // Evaluate dunn index
        dunn_index = min_dist / max_dist;

        return dunn_index;
    }
}
