/*
 * Clusters items with a fuzzy c-means style method over up to three kinds of data per item:
 * 3-component orientation vectors, numeric vectors, and rows of categories mapped to embedding
 * vectors. Cluster repeats a fixed cycle until the memberships stop moving or the pass cap is
 * reached: it builds a distance matrix, turns it into inverse-distance memberships normalized per
 * row, takes arg-max labels, and recomputes weighted centroids. Run calls Cluster from several
 * seeded starting points and flags outliers. It scores each run by a fuzzy hypervolume, the
 * product of the per-type values present, plus silhouette scores, and keeps the run with the
 * smallest hypervolume. RunOverMultipleK calls Run once per cluster count. Each item's weight in
 * centroids and hypervolumes is its membership degree raised to _m, times its entry in the
 * quantity list.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using System.Numerics;

namespace IxroLia;

/// <summary>
/// All members are static and share no state; Run and RunOverMultipleK are the public entry points,
/// and two of the hypervolume measures are also public.
/// </summary>
public class FuzzyClustering
{
    /// <summary>
    /// Size of the scatter matrix built per cluster; orientation rows are read at indices 0, 1 and
    /// 2, so each needs at least three components.
    /// </summary>
    private const int orientDimension = 3;

    /// <summary>
    /// Turns each item-to-centroid distance into an unnormalized membership (1/d)^(1/(m-1)). With m
    /// = 2 a distance of 4 gives 0.25; with m = 3 it gives sqrt(0.25) = 0.5. A zero distance is
    /// replaced by 1e6, so after normalization the item lands almost wholly in that cluster without
    /// a division by zero. A negative distance matches neither branch and keeps the array default
    /// 0. _m must exceed 1 for the exponent to be finite.
    /// </summary>
    protected static double[][] MembershipMatrix(double[][] distance, 
        int _n_k, double _m)
    {
        int numberOfData = distance.Length;

        double[][] membership = new double[numberOfData][];

        for (int i = 0; i < numberOfData; i++)
        {
            membership[i] = new double[_n_k];

            for (int j = 0; j < _n_k; j++)
            {
                if (distance[i][j] == 0)
                {
                    membership[i][j] = 1e6;
                }
                else if (distance[i][j] > 0)
                {
                    double result = Math.Pow(1 / distance[i][j], 1.0 / (_m - 1.0));

                    membership[i][j] = result;
                }

            }
        }

        return membership;
    }

    /// <summary>
    /// Normalizes each row so its memberships sum to 1, giving the fuzzy partition. Example: raw
    /// values 0.25 and 0.5 sum to 0.75 and become 1/3 and 2/3. A row whose raw values are all 0
    /// divides 0 by 0 and yields NaN entries.
    /// </summary>
    protected static double[][] MembershipDegreeMatrix(double[][] membership, 
        int _n_k)
    {
        int numberOfData = membership.Length;

        double[][] membDegree = new double[numberOfData][];

        for (int i = 0; i < numberOfData; i++)
        {
            membDegree[i] = new double[_n_k];

            // The sum covers the whole row, so it matches the columns written below only when each
            // row holds exactly _n_k values.
            double sum = membership[i].Sum();

            for (int j = 0; j < _n_k; j++)
            {
                double result = membership[i][j] / sum;

                membDegree[i][j] = result;
            }
        }

        return membDegree;
    }

    /// <summary>
    /// The hard label of an item is the column of its largest degree. Array.IndexOf returns the
    /// first match, so ties go to the lowest cluster index. Example: [0.2, 0.5, 0.3] gives label 1.
    /// With rows of length _n_k, labels lie in 0 to _n_k-1, which later code relies on when it uses
    /// them as column indexes.
    /// </summary>
    protected static int[] ClusterLabel(double[][] membDegreeMatrix)
    {
        int numberOfData = membDegreeMatrix.Length;
        int[] clusterLabel = new int[numberOfData];

        for (int i = 0; i < numberOfData; i++)
        {
            double[] ithElementInMatrix = membDegreeMatrix[i];

            double max = ithElementInMatrix.Max();

            int result = Array.IndexOf(ithElementInMatrix, max);

            clusterLabel[i] = result;
        }

        return clusterLabel;
    }

    /// <summary>
    /// The orientation centroid of a cluster is the dominant axis of the weighted scatter matrix,
    /// the sum of w_i x_i x_i^T, where w_i is the degree to the power m times the quantity. Because
    /// x and -x give the same outer product, the result does not depend on each vector's sign. The
    /// third eigenvector column becomes the centroid, and the first two eigenvalues are kept for
    /// FuzzyHypervolumeOrientation. That pairing relies on MathNet returning a symmetric matrix's
    /// eigenvalues in ascending order, so column 2 belongs to the largest one.
    /// </summary>
    protected static EigenanalysisResults NewFuzzyOrientCentroids(IList<double[]> _orientData,  
        int _n_k, double _m, int[] clusterLabels, double[][] membDegree, IList<double> quantity)
    {
        double[][] centroids = new double[_n_k][];
        double[][] evs = new double[_n_k][];

        for (int cluster = 0; cluster < _n_k; cluster++)
        {
            Matrix<double> A = Matrix<double>.Build.Dense(orientDimension, orientDimension);

            // Six arrays hold each item's weighted products for the six distinct entries of the
            // symmetric 3x3 matrix; summing each one gives one or two matrix entries.
            double[] eigenVectorElementsXX = new double[_orientData.Count];
            double[] eigenVectorElementsYY = new double[_orientData.Count];
            double[] eigenVectorElementsZZ = new double[_orientData.Count];
            double[] eigenVectorElementsXY = new double[_orientData.Count];
            double[] eigenVectorElementsXZ = new double[_orientData.Count];
            double[] eigenVectorElementsYZ = new double[_orientData.Count];

            for (int i = 0; i < _orientData.Count; i++)
            {
                // The weight combines the fuzzified degree with the item's quantity, so an item
                // with quantity 3 counts like three copies. Example: degree 0.5, m = 2 and
                // quantity 3 give 0.25 * 3 = 0.75.
                double membership = Math.Pow(membDegree[i][cluster], _m);

                membership = membership * quantity[i];

                // calculate the elements of each 3x3 matrix in the sum for each data (||xk||^2 - (xk)^T * vi)^2 = (I - vi*(vi)^T) * xk * (xk)^T
                eigenVectorElementsXX[i] = membership * _orientData[i][0] * _orientData[i][0];
                eigenVectorElementsYY[i] = membership * _orientData[i][1] * _orientData[i][1];
                eigenVectorElementsZZ[i] = membership * _orientData[i][2] * _orientData[i][2];
                eigenVectorElementsXY[i] = membership * _orientData[i][0] * _orientData[i][1];
                eigenVectorElementsXZ[i] = membership * _orientData[i][0] * _orientData[i][2];
                eigenVectorElementsYZ[i] = membership * _orientData[i][1] * _orientData[i][2];
            }

            // each sum is a vector whose elements are the element in position (i, j) of each data, multiplied by the corresponding membership degree
            A[0, 0] = eigenVectorElementsXX.Sum();
            // Each off-diagonal sum is written to both mirrored positions. The resulting symmetric
            // matrix has real eigenvalues and orthonormal eigenvectors.
            A[0, 1] = eigenVectorElementsXY.Sum();
            A[1, 0] = eigenVectorElementsXY.Sum();
            A[0, 2] = eigenVectorElementsXZ.Sum();
            A[2, 0] = eigenVectorElementsXZ.Sum();
            A[1, 1] = eigenVectorElementsYY.Sum();
            A[1, 2] = eigenVectorElementsYZ.Sum();
            A[2, 1] = eigenVectorElementsYZ.Sum();
            A[2, 2] = eigenVectorElementsZZ.Sum();

            // calculate the eigenvectors and eigenvalues of the matrix A (this matrix is the covariance matrix between the variables)
            Evd<double> evd_A = A.Evd();
            MathNet.Numerics.LinearAlgebra.Vector<Complex> evals_A = evd_A.EigenValues;
            Matrix<double> evecs_A = evd_A.EigenVectors;

            // Column 2 of the eigenvector matrix is the unit axis stored as the cluster centroid;
            // its sign is arbitrary, which the outer-product form above tolerates.
            centroids[cluster] = new double[3];

            centroids[cluster][0] = evecs_A[0, 2];
            centroids[cluster][1] = evecs_A[1, 2];
            centroids[cluster][2] = evecs_A[2, 2];

            evs[cluster] = new double[2];

            // Only real parts are stored, since a real symmetric matrix has no imaginary
            // eigenvalue parts; these two smallest values measure the spread around the centroid
            // axis.
            evs[cluster][0] = evals_A[0].Real;
            evs[cluster][1] = evals_A[1].Real;
        }

        return new EigenanalysisResults(centroids, evs);
    }

    /// <summary>
    /// The numeric centroid of a cluster is the weighted mean of all items, with weight equal to
    /// the degree to the power m times the quantity, so every item contributes to every cluster.
    /// Example in one dimension: values 1 and 3 with weights 1 and 3 give (1 + 9) / 4 = 2.5. The
    /// dimension is read from the first item, so the list must be non-empty and every row needs
    /// that length. A cluster whose weights sum to 0 gets NaN or infinite coordinates.
    /// </summary>
    protected static double[][] NewFuzzyNumericCentroids(IList<double[]> numericData, int _n_k, double _m,
        int[]clusterLabels, double[][] membDegree, IList<double> quantity)
    {
        int dimension = numericData[0].Length;

        double[][] centroids = new double[_n_k][];

        double[] sumMembers = new double[_n_k];

        for (int cluster = 0; cluster < _n_k; cluster++)
        {
            // Rebuilt for each cluster: every item's row scaled by its weight for that cluster.
            double[][] multipliedData = new double[numericData.Count][];

            for (int i = 0; i < numericData.Count; i++)
            {
                double numberQuantities = quantity[i];

                // The denominator accumulates in the same pass as the weighted values, and each
                // slot of sumMembers is only touched during its own cluster's iteration.
                sumMembers[cluster] += Math.Pow(membDegree[i][cluster], _m) * numberQuantities;

                multipliedData[i] = new double[dimension];

                for (int j = 0; j < dimension; j++)
                {
                    multipliedData[i][j] = numericData[i][j] * Math.Pow(membDegree[i][cluster], _m) * numberQuantities;
                }
            }

            // The weighted rows are transposed so that each dimension's contributions sit in one
            // array and can be summed with Sum.
            double[][] transposedMultipliedData = new double[dimension][];

            for (int element = 0; element < dimension; element++)
            {
                transposedMultipliedData[element] = new double[numericData.Count];

                for (int j = 0; j < numericData.Count; j++)
                {
                    transposedMultipliedData[element][j] = multipliedData[j][element];
                }
            }

            centroids[cluster] = new double[dimension];

            for (int m = 0; m < dimension; m++)
            {
                centroids[cluster][m] = transposedMultipliedData[m].Sum() / sumMembers[cluster];
            }
        }

        return centroids;
    }

    /// <summary>
    /// The categorical centroid of a cluster holds one vector per categorical column: the weighted
    /// mean of the embeddings of that column's categories, rescaled to unit length. Example: a mean
    /// of [0.3, 0.4] has norm 0.5 and becomes [0.6, 0.8]. Every category in catData must be a key
    /// in vectorEmbeddings. The embedding length is read from the first item's first category, so
    /// all embeddings need that length. A mean of all zeros has norm 0 and turns into NaN.
    /// </summary>
    protected static List<List<double[]>> NewFuzzyCatEmbeddingCentroids(IList<string[]> catData,
        IDictionary<string, double[]> vectorEmbeddings, int _n_k, double _m, int[] clusterLabels,
        double[][] membDegree, IList<double> quantity)
    {
        int variables = catData[0].Length;
        int dimension = vectorEmbeddings[catData[0][0]].Length;

        List<List<double[]>> embeddingCentroids = new (_n_k);

        double[] sumMembers = new double[_n_k];

        for (int cluster = 0; cluster < _n_k; cluster++)
        {
            // Per item and per column, the embedding scaled by that item's weight for the current
            // cluster; it is rebuilt for each cluster.
            List<List<double[]>> multipliedVectors = new (catData.Count);

            for (int i = 0; i < catData.Count; i++)
            {
                double numberQuantities = quantity[i];

                sumMembers[cluster] += Math.Pow(membDegree[i][cluster], _m) * numberQuantities;

                List<double[]> variablesAtData = new (variables);

                for (int j = 0; j < variables; j++)
                {
                    double[] embVectorData = vectorEmbeddings[catData[i][j]];
                    double[] multipliedEmbVectorData = new double[embVectorData.Length];

                    for (int element = 0; element < embVectorData.Length; element++)
                    {
                        multipliedEmbVectorData[element] = embVectorData[element] * Math.Pow(membDegree[i][cluster], _m) 
                            * numberQuantities;
                    }

                    variablesAtData.Add(multipliedEmbVectorData);
                }

                multipliedVectors.Add(variablesAtData);
            }

            // perform a sum through the data by each variable and dimension (e.g. c variables, r dimension = c sums of r dimensions)
            double[][] multVectorsAndSumData = new double[variables][];

            for (int variable = 0; variable < variables; variable++)
            {
                multVectorsAndSumData[variable] = new double[dimension];

                for (int element = 0; element < dimension; element++)
                {
                    for (int data = 0; data < catData.Count; data++)
                    {
                        multVectorsAndSumData[variable][element] += multipliedVectors[data][variable][element];
                    }
                }
            }

            // Dividing by the cluster's total weight turns the sums into weighted means; a total
            // of 0 yields NaN or infinite entries.
            List<double[]> modesAtCluster = new (variables);

            // calculate modes
            for (int variable = 0; variable < variables; variable++)
            {
                double[] modeAtVariable = new double[dimension];

                for (int element = 0; element < dimension; element++)
                {
                    modeAtVariable[element] = multVectorsAndSumData[variable][element] / sumMembers[cluster];
                }

                modesAtCluster.Add(modeAtVariable);
            }

            // The list is added before normalizing. The normalization loops below write through
            // embeddingCentroids[cluster], which holds these same arrays, so the stored centroids
            // end up unit length.
            embeddingCentroids.Add(modesAtCluster);

            // normalize modes
            double[] normAtVariable = new double[variables];

            for (int variable = 0; variable < variables; variable++)
            {
                double sumSquares = 0;

                for (int element = 0; element < dimension; element++)
                {
                    sumSquares += Math.Pow(embeddingCentroids[cluster][variable][element], 2);
                }

                // Euclidean length of one column's mean vector, used as that column's divisor.
                normAtVariable[variable] = Math.Sqrt(sumSquares);
            }

            for (int variable = 0; variable < variables; variable++)
            {
                for (int element = 0; element < dimension; element++)
                {
                    embeddingCentroids[cluster][variable][element] /= normAtVariable[variable];
                }
            }
        }

        return embeddingCentroids;
    }

    /// <summary>
    /// Runs the alternating optimization for one starting point. Each pass computes distances from
    /// the current centroids with KMeansUtility.DistanceMatrix, turns them into memberships,
    /// degrees and labels, then recomputes centroids for each data type supplied. The loop stops
    /// once no single degree changes by _tol or more between passes, or after _maxIter passes. The
    /// returned distances, degrees and labels come from the last pass's starting centroids, while
    /// the returned centroids and eigenvalues are recomputed from those degrees. The item count
    /// comes from the first non-null data list, so the lists are assumed to have equal lengths.
    /// </summary>
    protected static ClusteringResults Cluster(int _n_k, double _m, 
        double _tol, int _maxIter, IList<double> _quantity, IList<double[]>? _orientData = null,
        IList<double[]>? orientCentroidsInit = null, IList<double[]>? _numericData = null, IList<double>? minNumericData = null, 
        IList<double>? maxNumericData = null, IList<double[]>? numericCentroidsInit = null, 
        IList<string[]>? _catData = null, List<List<double[]>>? embeddingCentroidsInit = null, 
        IDictionary<string, double[]>? vectorEmbeddings = null)
    {
        int iter = 0;

        int numberOfData;

        if (_orientData != null)
        {
            numberOfData = _orientData.Count;
        }
        else if (_numericData != null)
        {
            numberOfData = _numericData.Count;
        }
        else if (_catData != null)
        {
            numberOfData = _catData.Count;
        }
        else
        {
            numberOfData = 0;
        }

        // These start as the caller's initial centroids and are replaced on every pass. With
        // _maxIter of 0 the loop never runs, and the result holds the initial centroids, all-zero
        // distance and degree arrays, zero labels, and two-slot zero eigenvalues.
        IList<double[]>? newCentroids = orientCentroidsInit;
        IList<double[]>? newNumericCentroids = numericCentroidsInit;
        List<List<double[]>>? newCatEmbeddingCentroids = embeddingCentroidsInit;

        double[][]? newEigenvalues = new double[_n_k][];
        double[][] distances = new double[numberOfData][];
        double[][] memberships = new double[numberOfData][];
        int[] labels = new int[numberOfData];
        double[][] membershipDegree = new double[numberOfData][];

        // The zero-filled degree matrix is the baseline for the first tolerance check. The first
        // pass's change therefore equals its largest degree, at least 1/_n_k, and unless _tol
        // exceeds that a second pass follows.
        for (int i = 0; i < numberOfData; i++)
        {
            distances[i] = new double[_n_k];
            memberships[i] = new double[_n_k];
            membershipDegree[i] = new double[_n_k];
        }

        // init eigenvalues with default value
        for (int cluster = 0; cluster < _n_k; cluster++)
        {
            newEigenvalues[cluster] = new double[2];
        }

        while (iter < _maxIter)
        {
            double[][] newDistanceMatrix = KMeansUtility.DistanceMatrix(_n_k, _orientData, newCentroids, _numericData, 
                minNumericData, maxNumericData, newNumericCentroids, _catData, vectorEmbeddings, newCatEmbeddingCentroids);
            double[][] newMembershipMatrix = FuzzyClustering.MembershipMatrix(newDistanceMatrix, _n_k, _m);

            double[][] newMembershipDegree = FuzzyClustering.MembershipDegreeMatrix(newMembershipMatrix, _n_k);

            int[] clusterLabels = FuzzyClustering.ClusterLabel(newMembershipDegree);

            // A data type that is not supplied stays null here. These values replace the current
            // centroids at the end of the pass, so that type is null in the result.
            double[][]? newOrientCentroids = null;
            double[][]? newOrientEigenvalues = null;
            double[][]? newNumCentroids = null;

            // init the calculation of the centroids using the fuzzified membership degrees
            List<List<double[]>> newEmbCentroids = new ();

            if (_orientData != null)
            {
                EigenanalysisResults calculate = NewFuzzyOrientCentroids(_orientData, _n_k, _m, clusterLabels, 
                    newMembershipDegree, _quantity);
                
                newOrientCentroids = calculate.Centroids;
                newOrientEigenvalues = calculate.Eigenvalues;
            }

            if (_numericData != null)
            {
                newNumCentroids = NewFuzzyNumericCentroids(_numericData, _n_k, _m, clusterLabels, 
                    newMembershipDegree, _quantity);
            }

            // The categorical update is gated on the initial embedding centroids rather than on
            // _catData; without them this type keeps the empty list created above.
            if (embeddingCentroidsInit != null)
            {
                newEmbCentroids = NewFuzzyCatEmbeddingCentroids(_catData!, vectorEmbeddings!, _n_k, _m, 
                    clusterLabels, newMembershipDegree, _quantity);
            }

            // check tolerance
            double[][] subMatrix = new double[newMembershipDegree.Length][];
            // Convergence is measured as the largest absolute change of any single degree between
            // this pass and the previous one. Example: a degree moving from 0.70 to 0.72 counts as
            // 0.02. With no items, the Max calls get empty sequences and throw
            // InvalidOperationException.
            double[] maxPerMatrixLine = new double[newMembershipDegree.Length];

            for (int i = 0; i < newMembershipDegree.Length; i++)
            {
                subMatrix[i] = new double[_n_k];

                for (int cluster = 0; cluster < _n_k; cluster++)
                {
                    subMatrix[i][cluster] = Math.Abs((membershipDegree[i][cluster] - newMembershipDegree[i][cluster]));
                }
                maxPerMatrixLine[i] = subMatrix[i].Max();
            }

            double maxOfMaxPerMatrixLine = maxPerMatrixLine.Max();

            // State is overwritten before the convergence test, so the results reflect the latest
            // pass whether the loop breaks or runs out. Without orientation data, the eigenvalues
            // become null here.
            newCentroids = newOrientCentroids;
            newNumericCentroids = newNumCentroids;
            newCatEmbeddingCentroids = newEmbCentroids;
            labels = clusterLabels;
            membershipDegree = newMembershipDegree;
            distances = newDistanceMatrix;
            memberships = newMembershipMatrix;
            newEigenvalues = newOrientEigenvalues;

            // when there is no improvement, stop.
            if (maxOfMaxPerMatrixLine < _tol)
            {
                break;
            }

            iter++;
        }

        double[][] results_distMatrix = distances;
        double[][] results_membershipDegree = membershipDegree;
        int[] results_labels = labels;
        IList<double[]>? results_orientCentroids = newCentroids;
        IList<double[]>? results_numericCentroids = newNumericCentroids;
        List<List<double[]>>? results_catEmbeddingCentroids = newCatEmbeddingCentroids;
        double[][]? results_eigenvalues = newEigenvalues;

        return new ClusteringResults (results_labels, results_orientCentroids, results_numericCentroids,
            results_catEmbeddingCentroids, results_membershipDegree, results_distMatrix, results_eigenvalues);
    }

    /// <summary>
    /// The orientation hypervolume sums, over each label that occurs (ignoring -1), sqrt(λ1/S) *
    /// sqrt(λ2/S). Here λ1 and λ2 are the cluster's two stored eigenvalues and S is its total
    /// weight. Example: λ = (0.02, 0.08) and S = 2 give 0.1 * 0.2 = 0.02. Clusters that no label
    /// names add nothing.
    /// </summary>
    protected static double FuzzyHypervolumeOrientation(int[] labels, double[][] membershipDegree, 
        double[][] eigenvals, double _m, IList<double> quantity)
    {
        // Only labels that actually occur are scored, so outliers marked -1 and clusters left
        // without items are skipped; the count equals the length of the array built next.
        int numClusters = labels.Where(x => x >= 0).Distinct().Count();

        int[] clusterLabelsDistinct = labels.Where(x => x >= 0).Distinct().ToArray();

        double result = 0;

        for (int cluster = 0; cluster < numClusters; cluster++)
        {
            double sumMembers = 0;

            for (int i = 0; i < membershipDegree.Length; i++)
            {
                double numberQuantities = quantity[i];

                sumMembers += Math.Pow(membershipDegree[i][clusterLabelsDistinct[cluster]], _m) * numberQuantities;
            }

            // Eigenvalues at or below 1e-12, including small negatives from rounding, are set to 0
            // before the square roots, which would give NaN for negative input. The clamp writes
            // into the caller's eigenvalue arrays.
            if (eigenvals[clusterLabelsDistinct[cluster]][0] <= 0.000000000001)
            {
                eigenvals[clusterLabelsDistinct[cluster]][0] = 0;
            }

            if (eigenvals[clusterLabelsDistinct[cluster]][1] <= 0.000000000001)
            {
                eigenvals[clusterLabelsDistinct[cluster]][1] = 0;
            }

            // sqrt(eigenvalue1/(sum{i<-1:n}(membership degree of the ith data as to the jth cluster))) * sqrt(eigenvalue2/(sum{i<-1:n}(membership degree of the ith data as to the jth cluster)))
            double s = Math.Sqrt((eigenvals[clusterLabelsDistinct[cluster]][0] / 
                        sumMembers)) * Math.Sqrt((eigenvals[clusterLabelsDistinct[cluster]][1] / sumMembers));

            result += s;
        }

        return result;
    }

    /// <summary>
    /// measures the fuzzy hipervolume on numeric data and membership values.
    /// </summary>
    /// <param name="labels"></param>
    /// <param name="membershipDegree"></param>
    /// <param name="_m"></param>
    /// <param name="numericData"></param>
    /// <param name="numericCentroids"></param>
    /// <returns></returns>
    public static double FuzzyHypervolumeNumeric(int[] labels, double[][] membershipDegree, 
        double _m, IList<double[]> numericData, IList<double[]> numericCentroids, IList<double> quantity)
    {
        // Sums, over each occurring label, the square root of the cluster's weighted squared
        // distances (all items, all dimensions) divided by its total weight, a weighted RMS
        // radius. Example in one dimension: two items with weight 1 at distances 1 and 3 give (1 +
        // 9) / 2 = 5, contributing sqrt(5) ≈ 2.236. numericCentroids must be indexed by the same
        // cluster numbers as labels and the degree columns.
        double result = 0;

        int numClusters = labels.Where(x => x >= 0).Distinct().Count();

        int[] clusterLabelsDistinct = labels.Where(x => x >= 0).Distinct().ToArray();

        int dimension = numericData[0].Length;

        for (int cluster = 0; cluster < numClusters; cluster++)
        {
            double sumMemberships = 0;
            double sumMembers = 0;

            for (int i = 0; i < numericData.Count; i++)
            {
                double numberQuantities = quantity[i];

                sumMembers += Math.Pow(membershipDegree[i][clusterLabelsDistinct[cluster]], _m) * numberQuantities;

                for (int j = 0; j < dimension; j++)
                {
                    // (x - c)^2 uses Math.Pow. The squared difference is never negative.
                    sumMemberships += Math.Pow(membershipDegree[i][clusterLabelsDistinct[cluster]], _m) * Math.Pow((numericData[i][j]) - 
                        (numericCentroids[clusterLabelsDistinct[cluster]][j]), 2) * numberQuantities;
                }
            }

            result += Math.Sqrt((sumMemberships / sumMembers));
        }

        return result;
    }

    /// <summary>
    /// measures the fuzzy hipervolume on categorical-embedding data and membership values.
    /// </summary>
    /// <param name="labels"></param>
    /// <param name="membershipDegree"></param>
    /// <param name="_m"></param>
    /// <param name="catData"></param>
    /// <param name="embeddingCentroids"></param>
    /// <returns></returns>
    public static double FuzzyHypervolumeEmbeddings(int[] labels, double[][] membershipDegree,
        double _m, IList<string[]> catData, List<List<double[]>> embeddingCentroids, 
        IDictionary<string, double[]> vectorEmbeddings, IList<double> quantity)
    {
        // Works like the numeric hypervolume, but each column's squared difference is replaced by
        // the Distances.SineSquaredDist value between the item's embedding and the cluster's
        // embedding for that column.
        double result = 0;

        int numClusters = labels.Where(x => x >= 0).Distinct().Count();

        int[] clusterLabelsDistinct = labels.Where(x => x >= 0).Distinct().ToArray();

        int variables = catData[0].Length;

        for (int cluster = 0; cluster < numClusters; cluster++)
        {
            double sumMemberships = 0;
            double sumMembers = 0;

            for (int i = 0; i < catData.Count; i++)
            {
                double numberQuantities = quantity[i];

                sumMembers += Math.Pow(membershipDegree[i][clusterLabelsDistinct[cluster]], _m) * numberQuantities;

                for (int j = 0; j < variables; j++)
                {
                    // == on two double[] values compares references, not contents. The zero
                    // contribution applies only when the centroid is the very same array as the
                    // item's embedding; equal-valued distinct arrays go through the distance call.
                    if (vectorEmbeddings[catData[i][j]] == embeddingCentroids[clusterLabelsDistinct[cluster]][j])
                    {
                        sumMemberships += 0;
                    }
                    else
                    {
                        sumMemberships += Math.Pow(membershipDegree[i][clusterLabelsDistinct[cluster]], _m) * 
                            Distances.SineSquaredDist(vectorEmbeddings[catData[i][j]], embeddingCentroids[clusterLabelsDistinct[cluster]][j]) * 
                            numberQuantities;
                    }
                }
            }

            result += Math.Sqrt((sumMemberships / sumMembers));
        }

        return result;
    }

    /// <summary>
    /// Marks an item as an outlier (-1) when it sits too loosely in its assigned cluster. Without
    /// _maxDist, its degree in that cluster is tested against _minMemb. With _maxDist, the degree
    /// is ignored and its distance to that cluster is tested against _maxDist. Example: _minMemb
    /// 0.6 and a degree of 0.55 give -1, while a degree of 0.6 keeps the label. Input labels must
    /// be valid column indexes, not -1.
    /// </summary>
    protected static int[] FlagOutliers(int[] clusterLabels, double[][] membershipDegree, 
        double[][] distances, double _minMemb, double? _maxDist = null)
    {
        int[] newClusterLabels = new int[clusterLabels.Length];

        for (int i = 0; i < clusterLabels.Length; i++)
        {
            if(_maxDist == null)
            {
                // A NaN degree or distance fails both comparisons, so the slot keeps its default 0
                // instead of copying the label or becoming -1.
                double memberWithMaxLabel = membershipDegree[i][Convert.ToInt32(clusterLabels[i])];

                if (memberWithMaxLabel >= _minMemb)
                {
                    newClusterLabels[i] = clusterLabels[i];
                }
                else if (memberWithMaxLabel < _minMemb)
                {
                    newClusterLabels[i] = -1;
                }
            }
            else if (_maxDist != null)
            {
                double distanceCentroidAndMember = distances[i][Convert.ToInt32(clusterLabels[i])];

                if (distanceCentroidAndMember <= _maxDist)
                {
                    newClusterLabels[i] = clusterLabels[i];
                }
                else if (distanceCentroidAndMember > _maxDist)
                {
                    newClusterLabels[i] = -1;
                }
            }
        }

        return newClusterLabels;
    }

    /// <summary>
    /// Calls Cluster _n_runs times from differently seeded initial centroids. It returns the run
    /// with the smallest fuzzy hypervolume, along with that run's labels, outlier labels and
    /// silhouette scores. The hypervolume multiplies the per-type values for whichever data types
    /// are present, and the Dunn indices are stored as 0. Ties go to the first run reaching the
    /// minimum, since Array.IndexOf returns the first match. _n_runs must be at least 1, because
    /// Min throws on an empty array.
    /// </summary>
    public static ModelResults Run(int _n_k, double _m, int _n_runs, double _tol, int _maxIter, int _seed,
        IList<double> _quantity, double _minMemb = 0, double? _maxDist = null, IList<double[]>? _orientData = null,
        IList<double[]>? _numericData = null, IList<double>? minNumericData = null, IList<double>? maxNumericData = null,
        IList<string[]>? _catData = null)
    {
        IDictionary<string, double[]>? vectorEmbeddings;

        // Embeddings are built once from the whole categorical table and shared by every run's
        // initialization, distance computation and scoring.
        if (_catData != null)
        {
            vectorEmbeddings = VectorEmbeddings.GetEmbeddingDictionary(_catData);
        }
        else
        {
            vectorEmbeddings = null;
        }

        int[][] allLabels = new int[_n_runs][];
        int[][] labelsOutliers = new int[_n_runs][];

        double[] hipervolume = new double[_n_runs];

        double[] silhouetteScore = new double[_n_runs];
        double[] dunnIndex = new double[_n_runs];
        double[] silhouetteScoreOutliers = new double[_n_runs];
        double[] dunnIndexOutliers = new double[_n_runs];

        // Per-run seeds come from one generator seeded with _seed, so the same _seed reproduces
        // the same sequence of runs. Next(125) draws values from 0 to 124, so two runs can share a
        // seed and repeat each other.
        Random random = new Random(_seed);
        int[] seeds = new int[_n_runs];

        for (int i = 0; i < _n_runs; i++)
        {
            int nextSeed = random.Next(125);
            seeds[i] = nextSeed;
        }

        for (int i = 0; i < _n_runs; i++)
        {
            // Orientation starting centroids are drawn for every run whether or not orientation
            // data is given.
            double[][] initCentroids = KMeansUtility.InitOrientCentroids(_n_k, seeds[i]);

            double[][]? initNumCentroids;

            if (_numericData != null)
            {
                initNumCentroids = KMeansUtility.InitNumericCentroids(_n_k, seeds[i],
                    minNumericData, maxNumericData);
            }
            else
            {
                initNumCentroids = null;
            }

            List<List<double[]>>? initCentroidsCatEmbeddings;

            if (vectorEmbeddings != null)
            {
                initCentroidsCatEmbeddings = KMeansUtility.InitCatEmbeddingCentroids(_n_k, seeds[i], _catData,
                    vectorEmbeddings);
            }
            else
            {
                initCentroidsCatEmbeddings = null;
            }

            ClusteringResults fuzzyGKresults = Cluster(_n_k, _m, _tol, _maxIter, 
                _quantity, _orientData, initCentroids, _numericData, minNumericData,
                maxNumericData, initNumCentroids, _catData, initCentroidsCatEmbeddings, vectorEmbeddings);

            int[] clusterLabels = fuzzyGKresults.Labels;
            double[][] results_membershipMatrix = fuzzyGKresults.MembershipMatrix;
            IList<double[]>? results_numericCentroids = fuzzyGKresults.NumericCentroids;
            List<List<double[]>>? results_embeddingCentroids = fuzzyGKresults.EmbeddingCentroids;
            double[][] results_distMatrix = fuzzyGKresults.DistanceMatrix;
            double[][] results_evalMatrix = fuzzyGKresults.Eigenvalues;

            // flags outliers
            int[] clusterLabelsOutliers = FlagOutliers(clusterLabels, results_membershipMatrix, results_distMatrix,
                _minMemb, _maxDist);

            // select number of clusters
            int numClustersNormalData = clusterLabels.Where(x => x >= 0).Distinct().Count();
            int numClustersOutliersData = clusterLabelsOutliers.Where(x => x >= 0).Distinct().Count();

            // Labels are column indexes below _n_k and outlier flagging adds only -1, so each
            // count is at most _n_k. Every run therefore takes exactly one of the two branches and
            // fills its slot. This branch covers runs where every cluster keeps at least one item
            // both before and after outlier flagging.
            if (numClustersNormalData == _n_k & numClustersOutliersData == _n_k)
            {
                double calculateHV = 0;

                // Seven combinations of data types choose which hypervolumes are multiplied. A
                // combination matching none, such as no data at all, leaves the value 0. The
                // orientation-only and numeric-only tests check _catData, while the others check
                // vectorEmbeddings.
                if (_orientData != null & _numericData == null & _catData == null)
                {
                    calculateHV += FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix, 
                        results_evalMatrix, _m, _quantity);
                }
                else if (_numericData != null & _catData == null & _orientData == null)
                {
                    calculateHV += FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m, 
                        _numericData, results_numericCentroids, _quantity);
                }
                else if (_numericData != null & _orientData != null & vectorEmbeddings == null)
                {
                    calculateHV += FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m, 
                        _numericData, results_numericCentroids, _quantity) * 
                        FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix, 
                        results_evalMatrix, _m, _quantity);
                }
                else if (vectorEmbeddings != null & _numericData == null & _orientData == null)
                {
                    calculateHV += FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity);
                }
                else if (vectorEmbeddings != null & _orientData != null & _numericData == null)
                {
                    calculateHV += FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity) *
                        FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix,
                        results_evalMatrix, _m, _quantity);
                }
                else if (_numericData != null & vectorEmbeddings != null & _orientData == null)
                {
                    calculateHV += FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m,
                        _numericData, results_numericCentroids, _quantity) *
                        FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity);
                }
                else if (_orientData != null & _numericData != null & vectorEmbeddings != null)
                {
                    calculateHV += FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix,
                        results_evalMatrix, _m, _quantity) *
                        FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m,
                        _numericData, results_numericCentroids, _quantity) *
                        FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity);
                }

                // The silhouette uses _n_k as the cluster count because all _n_k labels occur in
                // this branch.
                double calculateSilhouette = EvaluationMetrics.SilhouetteScore(_n_k, clusterLabels, 
                    _orientData, _numericData, minNumericData, maxNumericData, _catData, vectorEmbeddings).DataSilhouetteScore;

                double calculateDunn = 0;

                double calculateSilhouetteOutliers = EvaluationMetrics.SilhouetteScore(_n_k, clusterLabelsOutliers, 
                    _orientData,_numericData, minNumericData, maxNumericData, _catData, vectorEmbeddings).DataSilhouetteScore;

                double calculateDunnOutliers = 0;

                allLabels[i] = clusterLabels;
                labelsOutliers[i] = clusterLabelsOutliers;
                hipervolume[i] = calculateHV;
                silhouetteScore[i] = calculateSilhouette;
                dunnIndex[i] = calculateDunn;
                silhouetteScoreOutliers[i] = calculateSilhouetteOutliers;
                dunnIndexOutliers[i] = calculateDunnOutliers;
            }
            else if (numClustersNormalData < _n_k | numClustersOutliersData < _n_k)
            {
                // When some clusters have no items, both label sets pass through
                // DBSCAN.RemapLabels, and the silhouettes use the actual number of occurring
                // clusters. The remapped labels are what this run stores. The hypervolume below is
                // still fed the original labels, which index the degree columns, centroids and
                // eigenvalues directly.
                int[] clustLabels = DBSCAN.RemapLabels(clusterLabels);
                int[] clustLabelsOutliers = DBSCAN.RemapLabels(clusterLabelsOutliers);

                double calculateHV = 0;

                if (_orientData != null & _numericData == null & _catData == null)
                {
                    calculateHV += FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix, 
                        results_evalMatrix, _m, _quantity);
                }
                else if (_numericData != null & _catData == null & _orientData == null)
                {
                    calculateHV += FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix,
                        _m, _numericData, results_numericCentroids, _quantity);
                }
                else if (_numericData != null & _orientData != null & vectorEmbeddings == null)
                {
                    calculateHV += FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m,
                        _numericData, results_numericCentroids, _quantity) * 
                        FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix, 
                        results_evalMatrix, _m, _quantity);
                }
                else if (vectorEmbeddings != null & _numericData == null & _orientData == null)
                {
                    calculateHV += FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity);
                }
                else if (vectorEmbeddings != null & _orientData != null & _numericData == null)
                {
                    calculateHV += FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity) *
                        FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix,
                        results_evalMatrix, _m, _quantity);
                }
                else if (_numericData != null & vectorEmbeddings != null & _orientData == null)
                {
                    calculateHV += FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m,
                        _numericData, results_numericCentroids, _quantity) *
                        FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity); ;
                }
                else if (_orientData != null & _numericData != null & vectorEmbeddings != null)
                {
                    calculateHV += FuzzyHypervolumeOrientation(clusterLabels, results_membershipMatrix,
                        results_evalMatrix, _m, _quantity) *
                        FuzzyHypervolumeNumeric(clusterLabels, results_membershipMatrix, _m,
                        _numericData, results_numericCentroids, _quantity) *
                        FuzzyHypervolumeEmbeddings(clusterLabels, results_membershipMatrix, _m,
                        _catData, results_embeddingCentroids, vectorEmbeddings, _quantity);
                }

                double calculateSilhouette = EvaluationMetrics.SilhouetteScore(numClustersNormalData, clustLabels, 
                    _orientData, _numericData, minNumericData, maxNumericData, _catData, vectorEmbeddings).DataSilhouetteScore;

                double calculateDunn = 0;

                double calculateSilhouetteOuliers = EvaluationMetrics.SilhouetteScore(numClustersOutliersData, clustLabelsOutliers, 
                    _orientData, _numericData, minNumericData, maxNumericData, _catData, vectorEmbeddings).DataSilhouetteScore;

                double calculateDunnOutliers = 0;

                allLabels[i] = clustLabels;
                labelsOutliers[i] = clustLabelsOutliers;
                hipervolume[i] = calculateHV;
                silhouetteScore[i] = calculateSilhouette;
                dunnIndex[i] = calculateDunn;
                silhouetteScoreOutliers[i] = calculateSilhouetteOuliers;
                dunnIndexOutliers[i] = calculateDunnOutliers;
            }
        }

        // The smallest hypervolume selects the run, and every other output is read from that same
        // index.
        double minHV = hipervolume.Min();

        int minIndexHV = Array.IndexOf(hipervolume, minHV);

        int[] finalLabels = allLabels[minIndexHV];
        int[] finalLabelsOutliers = labelsOutliers[minIndexHV];
        double finalHV = minHV;

        double finalSilhouette = silhouetteScore[minIndexHV];
        double finalDunn = dunnIndex[minIndexHV];
        double finalSilhouetteOutliers = silhouetteScoreOutliers[minIndexHV];
        double finalDunnOutliers = dunnIndexOutliers[minIndexHV];

        return new ModelResults()
        {
            AllLabels = finalLabels,
            LabelsOutliers = finalLabelsOutliers,
            FuzzyHypervolume = finalHV,
            SilhouetteScore = finalSilhouette,
            DunnIndex = finalDunn,
            SilhouetteScoreOutliers = finalSilhouetteOutliers,
            DunnIndexOutliers = finalDunnOutliers,
        };
    }

    /// <summary>
    /// Calls Run once for each k from _minK through _maxK inclusive, with the same seed and
    /// settings, and keys the results by k. A _minK above _maxK gives an empty dictionary. The
    /// default fuzzifier _m of 2 makes the raw memberships plain inverse distances.
    /// </summary>
    public static IDictionary<int, ModelResults> RunOverMultipleK(int _minK, int _maxK,
        int _n_runs, double _tol, int _maxIter, int _seed, IList<double> _quantity, double _minMemb, double? _maxDist = null,
        double _m = 2.0, IList<double[]>? _orientData = null, IList<double[]>? _numericData = null, IList<double>? minNumericData = null, 
        IList<double>? maxNumericData = null, IList<string[]>? _catData = null)
    {
        IDictionary<int, ModelResults> details = new Dictionary<int, ModelResults>();

        for (int k = _minK; k < _maxK + 1; k++)
        {
            ModelResults results = Run(k, _m, _n_runs, _tol, _maxIter, _seed, _quantity, _minMemb, 
                _maxDist, _orientData, _numericData, minNumericData, maxNumericData, _catData);

            details.Add(k, results);
        }

        return details;
    }
}
