/*
 * Holds one candidate clustering: its cluster count, a label for each pole, and a silhouette score
 * shown to two decimals.
 */
namespace DipsProject.AutomaticClusterAnalysis
{
    public class ClusterOption
    {
        public int ClusterNumber { get; set; }
        public int[] ClusterLabels { get; set; }
        public double SilhouetteScore { get; set; }
        
        public string DisplayText => $"{ClusterNumber} clusters (Silhouette score={SilhouetteScore:F2})";
    }
}
