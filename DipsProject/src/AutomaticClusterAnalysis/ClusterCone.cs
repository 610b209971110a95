/*
 * Pairs a cone with the ID of the cluster it belongs to.
 */
using DipsData.FeatureAnalysis;

namespace DipsProject.AutomaticClusterAnalysis;

public record ClusterCone(Cone Cone, int ClusterID);
