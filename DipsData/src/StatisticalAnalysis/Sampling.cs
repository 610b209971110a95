namespace DipsData.StatisticalAnalysis
{
    /// <summary>
    /// Draws samples by pushing uniform numbers through the inverse CDF.
    /// </summary>
    public class Sampling
    {

        /*https://en.wikipedia.org/wiki/Inverse_transform_sampling*/

        /// <summary>
        /// Draws samples from the specified distribution using the inverse transform approach
        /// </summary>
        /// <param name="distribution"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public static double SampleInverseTransform(IStatisticalDistribution distribution, Random random)
        {
            // NextDouble can return 0, and the inverse CDF of 0 may be the lower support bound or
            // -Infinity.
            double u = random.NextDouble(); // generate u uniformly in [0, 1)

            // Compute the specified probability quantile in [0,1] of the distribution; u must be between 0,1 while q can be infinity
            return distribution.InverseCumulativeDensityFunction(u);
        }

        /// <summary>
        /// Restricts sampling to [min, max] by drawing u only within [CDF(min), CDF(max)).
        /// </summary>
        public static double SampleInverseTransform(IStatisticalDistribution distribution, double min, double max, Random random)
        {
            // get bounded CDF values
            var cdfMin = distribution.CumulativeDensityFunction(min);
            var cdfMax = distribution.CumulativeDensityFunction(max);

            // For example, with a CDF of 0.1 at min and 0.9 at max, u falls in [0.1, 0.9).
            double u = random.NextDouble() * (cdfMax - cdfMin) + cdfMin;

            // Compute the specified probability quantile in [0,1] of the distribution; u must be between 0,1 while q can be infinity
            return distribution.InverseCumulativeDensityFunction(u);
        }

        /// <summary>
        /// Monte Carlo draws independently. Latin hypercube draws once per equal-probability
        /// stratum.
        /// </summary>
        public enum eSamplingMethod { MONTE_CARLO, LATIN_HYPERCUBE }

        /// <summary>
        /// https://en.wikipedia.org/wiki/Latin_hypercube_sampling
        /// </summary>
        /// <param name="distribution"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public static double SampleLatinHypercube(IStatisticalDistribution distribution, Random random, int numSamples, int i)
        {
            // Latin hypercube sampling will do m samples in each region of size 1/n where n is number of samples ensuring uniform representation
            // Monte carlo sampling may result in non-symmetrical distributions of samples

            double stride = (1.0 / numSamples); // n = number of samples, this lets us sample uniformly
            // Sample i falls in stratum [i/n, (i+1)/n). For example, with n = 4 and i = 2, u is in
            // [0.5, 0.75). Requires 0 <= i < n.
            double u = (random.NextDouble() + i) * stride;

            // Compute the specified probability quantile in [0,1] of the distribution; u must be between 0,1 while q can be infinity
            return distribution.InverseCumulativeDensityFunction(u);
        }

        /// <summary>
        /// Bounded version: the interval [CDF(min), CDF(max)] is split into numSamples equal
        /// strata.
        /// </summary>
        public static double SampleLatinHypercube(IStatisticalDistribution distribution, double min, double max, Random random, int numSamples, int i)
        {
            // get bounded CDF values
            var cdfMin = distribution.CumulativeDensityFunction(min);
            // This value is the width of one stratum, despite its name.
            var cdfMax = ((distribution.CumulativeDensityFunction(max) - cdfMin) / numSamples);

            var start = cdfMin + ((random.NextDouble() + i) * cdfMax);

            // Compute the specified probability quantile in [0,1] of the distribution; u must be between 0,1 while q can be infinity
            return distribution.InverseCumulativeDensityFunction(start);
        }

        /// <summary>
        /// Bounds are applied only when both Minimum and Maximum are finite. Otherwise the full
        /// distribution is sampled.
        /// </summary>
        public static IList<double> GetSamples(eSamplingMethod samplingMethod, IStatisticalDistribution distribution, int numSamples, Random random)
        {
            List<double> samples = new List<double>(numSamples);

            switch (samplingMethod)
            {
                case eSamplingMethod.MONTE_CARLO:
                    for (int i = 0; i < numSamples; ++i)
                    {
                        // With an infinite bound, the bounded path would ask for the CDF of
                        // infinity, so the unbounded sampler is used instead.
                        if (double.IsInfinity(distribution.Minimum) || double.IsInfinity(distribution.Maximum))
                        {
                            samples.Add(SampleInverseTransform(distribution, random));
                        }
                        else
                        {
                            samples.Add(SampleInverseTransform(distribution, distribution.Minimum, distribution.Maximum, random));
                        }
                    }
                    return samples;
                case eSamplingMethod.LATIN_HYPERCUBE:
                    {
                        for (int i = 0; i < numSamples; ++i)
                        {
                            if(double.IsInfinity(distribution.Minimum) || double.IsInfinity(distribution.Maximum))
                            {
                                samples.Add(SampleLatinHypercube(distribution, random, numSamples, i));
                            }
                            else
                            {
                                samples.Add(SampleLatinHypercube(distribution, distribution.Minimum, distribution.Maximum, random, numSamples, i));
                            }
                            
                        }
                        // Stratified samples come out in ascending order, so they are shuffled.
                        // The caller's generator drives the permutation.
                        return Shuffle(samples, random).ToList();
                    }
                default:
                    throw new NotImplementedException("Unknown sampling method.");
            }
        }

        /// <summary>
        /// Fisher-Yates shuffle of a copy; the source is left unchanged.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(IEnumerable<T> source, Random random)
        {
            T[] data = source.ToArray();
            for (int i = data.Length - 1; i > 0; i--)
            {
                // j is drawn from [0, i], including i, so every permutation is equally likely.
                int j = random.Next(0, i + 1);
                (data[i], data[j]) = (data[j], data[i]);
            }
            return data;
        }
    }
}
