/*
 * Scores how far apart two points are on a 0 to 1 scale by mixing an orientation vector,
 * range-scaled numeric values and categorical values turned into embedding vectors. DotProduct
 * feeds SineSquaredDist, which gives the orientation and embedding terms. GowerDist looks
 * categories up as strings in an embedding dictionary, while GowerDistCentroids takes the
 * embedding vectors directly. Both turn each column into a similarity, average them with equal
 * weight and return one minus that average.
 */
namespace IxroLia;

public static class Distances
{
    public static double DotProduct(double[] x, double[] y)
    {
        double d = 0;

        try
        {
            // A length mismatch prints a message and rethrows ArgumentException to the caller, so
            // no partial sum is ever returned.
            if (x.Length != y.Length)
            {
                throw new ArgumentException();
            }
            if (x.Length == y.Length)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    d += x[i] * y[i];
                }
            }
        }
        catch (ArgumentException)
        {
            Console.WriteLine("Input dimensions do not match.");
            throw;
        }

        return d;
    }

    /// <summary>
    /// For unit vectors this is the squared sine of the angle between them: (1,0,0) and (0,1,0)
    /// give 1, while parallel and opposite vectors both give 0 because squaring removes the sign.
    /// </summary>
    public static double SineSquaredDist(double[] x, double[] y)
    {
        return 1 - (DotProduct(x, y) * DotProduct(x, y));
    }

    /// <summary>
    /// Returns the sum of squared differences with no square root, so (0,0) and (3,4) give 25.
    /// </summary>
    public static double EuclideanDist(double[] x, double[] y)
    {
        double d = 0;

        try
        {
            if (x.Length != y.Length)
            {
                throw new ArgumentException();
            }
            if (x.Length == y.Length)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    d += Math.Pow(x[i] - y[i], 2);
                }
            }
        }
        catch (ArgumentException)
        {
            Console.WriteLine("Input dimensions do not match.");
            throw;
        }

        return d;
    }

    public static double GowerDist(double[]? orientData1 = null, double[]? orientData2 = null, IList<double>? extraNumericData1 = null,
        IList<double>? extraNumericData2 = null, IList<double>? minExtraNumericData = null, IList<double>? maxExtraNumericData = null,
        IList<string>? extraCatData1 = null, IList<string>? extraCatData2 = null, IDictionary<string, double[]>? vectorEmbeddings = null)
        // Note: extraNumericData must be normalised prior to calculation, minExtraNumericData is the minimum value and amaxExtraNumericData is its maximum
        // Use GowerDistCentroids for centroid calculations
    {
            // Total columns
        double total_cols = (orientData1 is not null ? 1 : 0) + (extraNumericData1 is not null ? extraNumericData1.Count : 0) + (extraCatData1 is not null ? extraCatData1.Count : 0);
            // Col initial
        double gower_dist = -1;

        // With no columns at all, the method only prints a message and returns the initial -1
        // instead of throwing.
        if (orientData1 is null & extraNumericData1 is null & extraCatData1 is null)
        {
            Console.WriteLine("Must provide at least one data column for clustering.");
        }

        else
        {
            double orient_total = 0;
            if (orientData1 is not null)
            {
                // The orientation vector counts as one column however many components it has.
                orient_total += 1 - SineSquaredDist(orientData1, orientData2);
            }

            double num_total = 0;
            if (extraNumericData1 is not null)
            {
                // The loop length comes from the minimum array, not from the point's own count, so
                // both points and the max array need at least that many entries. Each term is one
                // minus the gap as a share of the column range.
                for (int i = 0; i < minExtraNumericData.Count; i++)
                {
                    double quant_dist_col = 1 - Math.Abs(extraNumericData1[i] - extraNumericData2[i])/(maxExtraNumericData[i] - minExtraNumericData[i]);
                    num_total += quant_dist_col;
                }
            }

            double vector_total = 0;

            try
            {
                // When categories are given without embeddings, this prints a message and throws;
                // there is no partial result.
                if (extraCatData1 is not null & vectorEmbeddings is null)
                {
                    throw new ArgumentException();
                }
                if (extraCatData1 is not null & vectorEmbeddings is not null)
                {
                    for (int i = 0; i < extraCatData1.Count; i++)
                    {
                        // Each category string of both points is a dictionary key, so every value
                        // that occurs in the data needs an embedding entry.
                        vector_total += 1 - SineSquaredDist(vectorEmbeddings[extraCatData1[i]], vectorEmbeddings[extraCatData2[i]]);
                    }
                }
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Missing dictionary of vector embeddings for categorical data.");
                throw;
            }

            // Example: an orientation dot product of 0.8 and one numeric column going from 2 to 4
            // on a 0 to 10 range give orient_total 0.64, num_total 0.8 and total_cols 2. The
            // average is then 0.72 and the distance 0.28.
            double average_total = (orient_total + num_total + vector_total)/total_cols; //接 = sum(w(i) * d(i)) w(i) = 1

            gower_dist = 1 - average_total;
        }

        return gower_dist;
    }

    /// <summary>
    /// Scores like GowerDist, but each point carries one embedding vector per categorical column,
    /// so vectors that have no category string can still be compared.
    /// </summary>
    public static double GowerDistCentroids(double[]? orientData1 = null, double[]? orientData2 = null, IList<double>? extraNumericData1 = null,
    IList<double>? extraNumericData2 = null, IList<double>? minExtraNumericData = null, IList<double>? maxExtraNumericData = null, IList<double[]>? vectorEmbedding1 = null,
    IList<double[]>? vectorEmbedding2 = null)
    // Note: extraNumericData must be normalised prior to calculation, minExtraNumericData is the minimum value and amaxExtraNumericData is its maximum
    // For centroid calculations
    {
        // Total columns
        double total_cols = (orientData1 is not null ? 1 : 0) + (extraNumericData1 is not null ? extraNumericData1.Count : 0) + (vectorEmbedding1 is not null ? vectorEmbedding1.Count : 0);
        // Col initial
        double gower_dist = -1;

        try
        {
            // Unlike GowerDist, an input with no columns prints a message in the catch and then
            // throws.
            if (orientData1 is null & extraNumericData1 is null & vectorEmbedding1 is null)
            {
                throw new ArgumentException();
            }

            double orient_total = 0;
            if (orientData1 is not null)
            {
                orient_total += 1 - SineSquaredDist(orientData1, orientData2);
            }

            double num_total = 0;
            if (extraNumericData1 is not null)
            {
                for (int i = 0; i < minExtraNumericData.Count; i++)
                {
                    double quant_dist_col = 1 - Math.Abs(extraNumericData1[i] - extraNumericData2[i]) / (maxExtraNumericData[i] - minExtraNumericData[i]);
                    num_total += quant_dist_col;
                }
            }

            double vector_total = 0;

            if (vectorEmbedding1 is not null)
            {
                for (int i = 0; i < vectorEmbedding1.Count; i++)
                {
                    // Embeddings are paired by position, so both lists must give the categorical
                    // columns in the same order.
                    vector_total += 1 - SineSquaredDist(vectorEmbedding1[i], vectorEmbedding2[i]);

                }
            }

            double average_total = (orient_total + num_total + vector_total) / total_cols; // 接 = sum(w(i) * d(i)) w(i) = 1
            gower_dist = 1 - average_total;
        }
        catch (ArgumentException)
        {
            Console.WriteLine("Must provide at least one data column for clustering.");
            throw;
        }

        return gower_dist;
    }

}
