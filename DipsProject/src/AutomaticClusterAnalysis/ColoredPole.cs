/*
 * Pairs a pole with its display color and cluster ID, which defaults to -1.
 */
using System.Drawing;
using DipsData.PoleData;

namespace DipsProject.AutomaticClusterAnalysis;

public record ColoredPole(Pole Pole, Color Color, int ClusterID = -1);
