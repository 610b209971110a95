/*
 * Holds one row of the cluster statistics table. ClusterID is 1-based, and MeanSetDisplay rounds
 * to whole degrees, so dip 45.4 and dip direction 120.0 show as 45°/120°.
 */
namespace DipsProject.AutomaticClusterAnalysis
{
    public class ClusterStatistics
    {
        public int ClusterID { get; set; }
        public int Count { get; set; }
        public double FisherK { get; set; }
        public double MeanDip { get; set; }
        public double MeanDipDirection { get; set; }
        public double ConfidenceLimit { get; set; } // confidence limit in degrees
        public string MeanSetDisplay => $"{MeanDip:F0}°/{MeanDipDirection:F0}°";
    }
}
