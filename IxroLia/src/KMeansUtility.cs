/*
 * Builds the pieces of a mixed-data k-means loop: starting centroids, recomputed centroids, a
 * point-to-centroid distance matrix and nearest-centroid labels. A point can have three parts,
 * kept in parallel lists indexed by row: a 3-D orientation vector, numeric values, and categorical
 * strings that are looked up in an embedding dictionary keyed by value. A caller seeds centroids
 * with the Init methods and gets distances from DistanceMatrix. ClusterLabel turns those distances
 * into labels, and the New methods use the labels to build the next centroids. The class keeps no
 * state between calls, and everything passes through arguments and return values.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IxroLia
{
    public class KMeansUtility
    {
        /// <summary>
        /// Length of every orientation vector and every orientation centroid, with the x, y and z
        /// components at indexes 0, 1 and 2.
        /// </summary>
        private const int orientDimension = 3;
        /// <summary>
        /// Draws each component uniformly from [-1, 1) with a seeded generator, then divides by the
        /// vector's length so each centroid has unit length. The same seed and n_k always give the
        /// same centroids.
        /// </summary>
        public static  double[][] InitOrientCentroids(int n_k, int seed)
        {
            var random = new Random(seed);
            var centroids = new double[n_k][];
            var minDouble = -1D;
            var maxDouble = 1D;
            for (int k = 0; k < n_k; k++)
            {
                var u = random.NextDouble() * (maxDouble - minDouble) + minDouble;
                var v = random.NextDouble() * (maxDouble - minDouble) + minDouble;
                var w = random.NextDouble() * (maxDouble - minDouble) + minDouble;

                var norm = Math.Sqrt(
                    Math.Pow(u, 2) +
                    Math.Pow(v, 2) +
                    Math.Pow(w, 2)
                ); // Total length of vector
                                // For draws of 0.3, 0.4 and 0, the length is 0.5 and the centroid
                                // becomes (0.6, 0.8, 0).
                                var u_norm = u / norm;
                var v_norm = v / norm;
                var w_norm = w / norm;

                centroids[k] = new double[orientDimension];
                centroids[k][0] = u_norm;
                centroids[k][1] = v_norm;
                centroids[k][2] = w_norm;
            }

            return centroids;
        }

        //Numerics centroids 
        public static double[][] InitNumericCentroids(int n_k, int seed, IList<double> minNumericData, IList<double> maxNumericData)
        {
            // Each centroid gets one seeded random value per dimension, inside that dimension's
            // observed range. The same seed gives the same centroids.
            var random = new Random(seed);
            // The dimension count comes from minNumericData, so maxNumericData must have at least
            // as many entries.
            var numericDimension = minNumericData.Count;
            var centroids = new double[n_k][];
            for (int k = 0; k < n_k; k++)
            {
                centroids[k] = new double[numericDimension];
                for (int dimension = 0; dimension < numericDimension; dimension++)
                {
                    // Scales a draw in [0, 1) into [min, max) for this dimension. With min 2, max
                    // 10 and a draw of 0.25, the value is 4.
                    centroids[k][dimension]= random.NextDouble() * (maxNumericData[dimension] - minNumericData[dimension]) + minNumericData[dimension];
                    
                }
                
            }

            return centroids;
        }


        /// <summary>
        /// For each centroid and each categorical column, picks a random row and uses the embedding
        /// of that row's value in that column. Rows are drawn separately per column, so one
        /// centroid can mix values from different rows. Every drawn value must be a key in
        /// vectorEmbeddings.
        /// </summary>
        public static List<List<double[]>> InitCatEmbeddingCentroids(int n_k, int seed, IList<string[]> catData, IDictionary<string, double[]> vectorEmbeddings)
        {
            var random = new Random(seed);
            // The column count comes from the first row, so catData must not be empty and every
            // row needs at least that many columns.
            var catDimension = catData[0].Length;
            var centroids = new List<List<double[]>>();
            for (int k = 0; k < n_k; k++)
            {
                var _centroid= new List<double[]>();
                for (int dimension = 0; dimension < catDimension; dimension++)
                {
                    var i= random.Next(0, catData.Count);
                    // The dictionary's array itself is stored in the centroid, not a copy.
                    _centroid.Add(vectorEmbeddings[catData[i][dimension]]);
                }
                centroids.Add(_centroid);
            }

            return centroids;
        }


        //Function to Calculate New Centroids (for circular mean use)
        public static double[][] NewOrientCentroids(IList<double[]> orientData, int[] clusterLabels, int _n_k)
        {
            
            // Each new centroid is an eigenvector of the summed outer products of the cluster's
            // orientation vectors. Because v and -v add the same amount to that matrix, opposite
            // directions count as one axis.
            var newOrientCentroids = new double[_n_k][];

            for (int cluster = 0; cluster < _n_k; cluster++)
            {
                // Indexes of all rows whose label equals this cluster, in row order. A label
                // outside 0 to _n_k - 1 puts its row in no cluster.
                var i_clusters = Enumerable.Range(0, Enumerable.Count(clusterLabels)).Where(i => clusterLabels[i] == cluster).ToArray();
                double[][] clusterData = Array.Empty<double[]>();
                
                    clusterData = new double[i_clusters.Length][];
                    for (int i = 0; i < i_clusters.Length; i++)
                    {
                        clusterData[i] = new double[orientDimension];
                        for (int j = 0; j < orientDimension; j++)
                        {
                            clusterData[i][j] = orientData[i_clusters[i]][j];
                        }
                    }
                

                // T is a 3x3 scatter matrix: T[a, b] is the sum over members of component a times
                // component b, so it is symmetric.
                var T = Matrix<double>.Build.Dense(orientDimension, orientDimension);

                var x2Values = new double[i_clusters.Length];
                var y2Values = new double[i_clusters.Length];
                var z2Values = new double[i_clusters.Length];
                var xyValues = new double[i_clusters.Length];
                var xzValues = new double[i_clusters.Length];
                var yzValues = new double[i_clusters.Length];

                for (int i = 0; i < i_clusters.Length; i++)
                {
                    var x2 = clusterData[i][0] * clusterData[i][0];
                    var y2 = clusterData[i][1] * clusterData[i][1];
                    var z2 = clusterData[i][2] * clusterData[i][2];
                    var xy = clusterData[i][0] * clusterData[i][1];
                    var xz = clusterData[i][0] * clusterData[i][2];
                    var yz = clusterData[i][1] * clusterData[i][2];

                    x2Values[i] = x2;
                    y2Values[i] = y2;
                    z2Values[i] = z2;
                    xyValues[i] = xy;
                    xzValues[i] = xz;
                    yzValues[i] = yz;
                }

                // For example, a cluster holding (1, 0, 0) and (-1, 0, 0) gives T[0, 0] = 2 and
                // zeros everywhere else.
                T[0, 0] = x2Values.Sum();
                T[0, 1] = xyValues.Sum();
                T[1, 0] = T[0, 1];
                T[0, 2] = xzValues.Sum();
                T[2, 0] = T[0, 2];
                T[1, 1] = y2Values.Sum();
                T[1, 2] = yzValues.Sum();
                T[2, 1] = T[1, 2];

                T[2, 2] = z2Values.Sum();

                // The eigenvector in column 2 becomes the centroid, so which axis is chosen
                // depends on the order in which the decomposition returns eigenvalues. An
                // eigenvector's sign is arbitrary, so the centroid may point either way along that
                // axis.
                var evd = T.Evd(Symmetricity.Unknown);
                var eigenvalues = evd.EigenValues;
                var eigenvectors = evd.EigenVectors;

                newOrientCentroids[cluster] = new double[orientDimension];
                newOrientCentroids[cluster][0] = eigenvectors[0, 2];
                newOrientCentroids[cluster][1] = eigenvectors[1, 2];
                newOrientCentroids[cluster][2] = eigenvectors[2, 2];
            }

            return newOrientCentroids;
        }



        /// <summary>
        /// Replaces each centroid with the per-dimension mean of its members' numeric rows. A
        /// cluster with no members gets a copy of one data row instead, so every slot in the result
        /// is filled.
        /// </summary>
        public static double[][] NewNumericCentroids(IList<double[]> numericData, int[] clusterLabels, int _n_k)
        {
            // The dimension count comes from the first row, so numericData must not be empty.
            var dimension = numericData[0].Length;
            
            var newNumericCentroids = new double[_n_k][];

            for (int cluster = 0; cluster < _n_k; cluster++)
            {
                var i_clusters = Enumerable.Range(0, Enumerable.Count(clusterLabels)).Where(i => clusterLabels[i] == cluster).ToArray();
                
                if (i_clusters.Length != 0)
                {
                    var clusterData = new double[i_clusters.Length][];
                    for (int i = 0; i < i_clusters.Length; i++)
                    {
                        clusterData[i] = new double[dimension];
                        for (int j = 0; j < dimension; j++)
                        {
                            clusterData[i][j] = numericData[i_clusters[i]][j];
                        }
                    }



                    // Transposing gathers each dimension's member values into one array so that
                    // Average can run per dimension. For members (1, 2) and (3, 6), the centroid
                    // is (2, 4).
                    var transposedData = new double[dimension][];
                    for (int d = 0; d < dimension; d++)
                    {
                        transposedData[d] = new double[i_clusters.Length];
                        for (int idx = 0; idx < i_clusters.Length; idx++)
                        {
                            transposedData[d][idx] = clusterData[idx][d];
                        }
                    }

                    newNumericCentroids[cluster] = new double[dimension];
                    for (int d = 0; d < dimension; d++)
                    {
                        newNumericCentroids[cluster][d] = transposedData[d].Average();
                    }
                   
                }
                else
                {
                    
                    // A generator seeded with 0 is created for each empty cluster, so the same row
                    // index is chosen every time for a given row count.
                    var random = new Random(0);
                    var randomIndex = random.Next(0,numericData.Count);
                    newNumericCentroids[cluster] = new double[dimension];
                    for (int d = 0; d < dimension; d++)
                    {
                        newNumericCentroids[cluster][d] = numericData[randomIndex][d];
                    }
                }

                    
                
            }
                
            return newNumericCentroids;
        }

        /// <summary>
        /// Builds each new categorical centroid as a list with one vector per column, each the
        /// element-wise mean of the members' embeddings for that column. Empty clusters fall back
        /// to one data row's embeddings, as in NewNumericCentroids.
        /// </summary>
        public static List<List<double[]>> NewCatEmbeddingCentroids(
            IList<string[]> catData,
            IDictionary<string, double[]> vectorEmbeddings,
            int[] clusterLabels,
            int _n_k)
        {
            var catDimension = catData[0].Length;
            var newEmbeddingCentroids = new List<List<double[]>>(_n_k);

            for (int cluster = 0; cluster < _n_k; cluster++)
            {
                //Gets indices that are members of that particular cluster, returns a list of indices
                var _centroidsList = new List<double[]>();
                var clusterIndices = Enumerable
                    .Range(0, clusterLabels.Count())
                    .Where(i => clusterLabels[i] == cluster)
                    .ToArray();

                //Embeddings for the members of the cluster
                if (clusterIndices.Length != 0)
                {
                    // For each member, collects the embedding of each column's value in column
                    // order, so that [member][column][element] lines up for averaging.
                    var clusterMemberEmbeddings = new List<List<double[]>>();
                    for (int i = 0; i < clusterIndices.Length; i++)
                    {
                        var clusterMemberEmbedding = new List<double[]>();
                        for (int j = 0; j < catDimension; j++)
                        {
                            clusterMemberEmbedding.Add(vectorEmbeddings[catData[clusterIndices[i]][j]]);
                        }
                        clusterMemberEmbeddings.Add(clusterMemberEmbedding);
                    }


                    //Calculates new mean embedding of centroids
                    for (int dimension = 0; dimension < catDimension; dimension++)
                    {
                        // The vector length comes from the first member's first-column embedding,
                        // so all embeddings must share that length.
                        var _catCentroid = new double[vectorEmbeddings[catData[clusterIndices[0]][0]].Length];

                        for (int vectorDimension = 0; vectorDimension < vectorEmbeddings[catData[clusterIndices[0]][0]].Length; vectorDimension++)
                        {
                            double average = 0;
                            for (int clusterMember = 0;  clusterMember < clusterIndices.Length; clusterMember++)
                            {
                                average += clusterMemberEmbeddings[clusterMember][dimension][vectorDimension];

                            }
                            // With two members whose embeddings for a column are (1, 3) and (3,
                            // 5), the sums are (4, 8) and the means are (2, 4).
                            average /= clusterIndices.Length;
                            _catCentroid[vectorDimension] =  average;
                        
                        }
                        _centroidsList.Add(_catCentroid);
                    }

                }
                else
                {
                    // Uses the same fixed-seed fallback as the numeric version. When both data
                    // lists have the same row count, both fallbacks pick the same row index.
                    var random = new Random(0);
                    var randomIndex = random.Next(0, catData.Count);
                    for (int dimension = 0; dimension < catDimension; dimension++)
                    {
                        _centroidsList.Add(vectorEmbeddings[catData[randomIndex][dimension]]);

                    }

                }
                newEmbeddingCentroids.Add(_centroidsList);

            }
            return newEmbeddingCentroids;
        }




        //Function to calculate distances and assign each case a cluster
        public static double[][] DistanceMatrix(int _n_k, IList<double[]> _orientData, IList<double[]>? orientCentroids = null,IList<double[]>? _numericData=null,IList<double>? minNumericData=null, IList<double>? maxNumericData=null, IList<double[]>? numericCentroids=null, IList<string[]>? _catData=null, IDictionary<string, double[]>? vectorEmbeddings =null, List<List<double[]>>? embeddingCentroids=null )
        {
            
            // The row count comes from the orientation list, so _orientData is required even
            // though the other parts are optional, and the other row-indexed lists need at least
            // this many rows.
            var _n = _orientData.Count;
            var distMatrix = new double[_n][];

            
            // Rows are computed in parallel. Each iteration writes only its own distMatrix[i], and
            // the shared inputs are only read here.
            Parallel.For(0, _n, i =>
            {
                distMatrix[i] = new double[_n_k];
                var _embeddings = new List<double[]>();
                // When embeddings are given, the row's categorical values become one embedding per
                // column, in the same order as the centroid lists from the Init and New methods.
                // In that case _catData and embeddingCentroids must also be given.
                if(vectorEmbeddings !=null)
                {
                    for( int j=0; j<_catData[0].Length; j++)
                    {
                        _embeddings.Add(vectorEmbeddings[_catData[i][j]]);
                    }

                }
                
                
                for (int k = 0; k < _n_k; k++)
                {
                    double distance = 0;
                    // Without embeddings, the categorical part is left out of the call. With them,
                    // the row's embeddings are compared against centroid k's per-column vectors.
                    if(vectorEmbeddings==null)
                    {
                        distance = Distances.GowerDistCentroids(
                        orientData1: _orientData?[i],
                        orientData2: orientCentroids?[k],
                        extraNumericData1: _numericData?[i],
                        extraNumericData2: numericCentroids?[k],
                        minNumericData,
                        maxNumericData
                    );

                    }
                    else if(vectorEmbeddings !=null)
                    {
                        distance = Distances.GowerDistCentroids(
                        orientData1: _orientData?[i],
                        orientData2: orientCentroids?[k],
                        extraNumericData1: _numericData?[i],
                        extraNumericData2: numericCentroids?[k],
                        minNumericData,
                        maxNumericData,
                        vectorEmbedding1: _embeddings,
                        vectorEmbedding2: embeddingCentroids[k]
                    );

                    }
                    
                    distMatrix[i][k] = distance;
                    // Distances below 1e-6, including zero for a point lying exactly on a
                    // centroid, are raised to 1e-6, so no entry in the matrix is zero or negative.
                    if (distance < 1e-6)
                    {
                        distMatrix[i][k] = 1e-6;
                    }
                    else if(distance >= 1e-6)
                    {
                        distMatrix[i][k] = distance;
                    }
                }
            });

            return distMatrix;
        }

        //Function to label cluster based on DistanceMatrix output
        public static int[] ClusterLabel(double[][] distMatrix)
        {
            
            // Labels each row with the index of its smallest distance.
            var labels = new int[distMatrix.Length];
            for (int i = 0; i < distMatrix.Length; i++)
            {
                var row = distMatrix[i];
                var minDistance = row.Min();
                // Array.IndexOf returns the first match, so ties go to the lowest cluster index.
                // For example, the row (0.4, 0.2, 0.2) gets label 1.
                var minIndex = Array.IndexOf(row, minDistance);
                labels[i] = minIndex;
            }
            return labels;
        }


    }
}
