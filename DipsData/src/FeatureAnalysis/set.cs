using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.FeatureAnalysis
{
    public class Set
    {
        public enum eSetAssociation : byte
        {
            Outside = 0,
            Inside = 1,
            InsideWrapped = 2
        }

        public Set(IPoleWindow setWindow) 
        {
            SetWindow = setWindow;
        }

        /// <summary>
        /// The setWindow which resembles some region of validity.
        /// </summary>
        public IPoleWindow SetWindow { get; }

        /// <summary>
        /// Compute the pole list of all poles that are inside of the setWindow region.
        /// </summary>
        /// <param name="poleList">The original pole list.</param>
        /// <param name="polesInsideSet">The sub list of poles that are within the setWindow region.</param>
        /// <returns>True if poles are within the setWindow region.</returns>
        public bool ComputePolesInside(IEnumerable<Pole> poleList, out IList<Pole> polesInsideSet)
        {
            polesInsideSet = new List<Pole>();
            foreach (var pole in poleList)
            {
                // Check if the pole region is inside the region of validity
                if (SetWindow.IsPoleInside(pole))
                {
                    // The pole is tested in its given direction first.
                    polesInsideSet.Add(pole);
                }
                else
                {
                    // If not, check if the reversed pole region is inside of the region of validity
                    var reversedPole = pole.ReversePoleDirection();
                    // Only when the given direction fails is the reverse direction tried. The
                    // reversed pole is the one stored, so later statistics see consistent
                    // directions.
                    if (SetWindow.IsPoleInside(reversedPole))
                    {
                        polesInsideSet.Add(reversedPole);
                    }
                }
            }
            return polesInsideSet.Any();
        }

        /// <summary>
        /// True if the pole is inside the admissible region, false otherwise.
        /// </summary>
        /// <param name="pole">The pole.</param>
        /// <param name="processedPole">The processed pole.</param>
        /// <param name="isWrapped">If true, then wrapped to the negative pole axis.</param>
        /// <returns>True if the pole is inside the admissible region, false otherwise.</returns>
        public bool IsPoleInsideSet(Pole pole, out Pole processedPole, out eSetAssociation isWrapped)
        {
            processedPole = null;
            isWrapped = eSetAssociation.Outside;

            // Check if the pole is inside the region of validity
            if (SetWindow.IsPoleInside(pole))
            {
                processedPole = pole;
                isWrapped = eSetAssociation.Inside;
                return true;
            }
            
            var reversedPole = pole.ReversePoleDirection();
            // InsideWrapped tells the caller that processedPole is the reversed pole, not the one
            // passed in.
            if (SetWindow.IsPoleInside(reversedPole))
            {
                processedPole = reversedPole;
                isWrapped = eSetAssociation.InsideWrapped;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compute the associated set statistics for the given poles.
        /// </summary>
        /// <param name="polesInsideSet">The poles.</param>
        /// <param name="weighted">If true, then the poles will be weighted by their quantity, otherwise all poles are weighted one.</param>
        /// <param name="percentiles">The percentiles and for which confidence angles and variability angles should be computed.</param>
        /// <param name="numPoles">The number of poles.</param>
        /// <param name="numEntries">The number of measurements.</param>
        /// <param name="meanSetPole">The mean pole.</param>
        /// <param name="fisherK">The fisher K measure for computing the concentration of poles around the mean pole axis.</param>
        /// <param name="variabilityAngles">The variability angles for the given percentiles.</param>
        /// <param name="confidenceAngles">The confidence angles for the given percentiles.</param>
        /// <returns>True if the statistics could be computed.</returns>
        public static bool ComputeSetStatistics(IList<Pole> polesInsideSet, bool weighted, IList<double> percentiles, out int numPoles, out int numEntries, out Maybe<TrendPlunge> meanSetPole, out Maybe<double> fisherK, out IList<Maybe<double>> variabilityAngles, out IList<Maybe<double>> confidenceAngles)
        {
            numPoles = 0;
            numEntries = 0;
            meanSetPole = Maybe<TrendPlunge>.None;
            fisherK = Maybe<double>.None;
            // If precomputation fails, these arrays keep one empty Maybe per percentile.
            variabilityAngles = new Maybe<double>[percentiles.Count];
            confidenceAngles = new Maybe<double>[percentiles.Count];
            if (SetStatistics.PreCompute(polesInsideSet, weighted, out var meanSetPoleVector, out var sum_w, out var eig))
            {
                // Compute the mean set pole axis
                meanSetPole = TrendPlunge.GetTrendPlungeFromVector3D(meanSetPoleVector).EnsureBearingValidRange(false);
                
                // Compute the fisher k parameter
                // Fisher k is the concentration parameter which measures the clustering around the mean pole axis
                fisherK = SetStatistics.ComputeFisherK(sum_w, eig);

                // Compute the variability and confidence angle for the different percentiles
                variabilityAngles = new List<Maybe<double>>(percentiles.Count);
                confidenceAngles = new List<Maybe<double>>(percentiles.Count);
                foreach (var percentile in percentiles)
                {
                    variabilityAngles.Add(SetStatistics.ComputeVariabilityAngle(sum_w, eig, percentile));
                    confidenceAngles.Add(SetStatistics.ComputeConfidenceAngle(sum_w, eig, percentile));
                }

                // With weighting, this is the rounded sum of weights, not a count of poles.
                numPoles = (int)Math.Round(sum_w);
                // The number of entries is always the raw number of poles, regardless of
                // weighting.
                numEntries = polesInsideSet.Count();
                return true;
            }
            return false;
        }
    }
}
