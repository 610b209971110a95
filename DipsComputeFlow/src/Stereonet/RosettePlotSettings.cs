/*
 * Settings for a rose diagram, with value equality so that identical settings compare and hash
 * equal. When the constructor is called without the last two arguments, it uses 36 bins starting
 * at strike zero.
 */
using System;
using DipsData.BearingData;

namespace DipsComputeFlow.Stereonet;

/// <summary>
/// Parameter defaults apply only through the constructor; default(RosettePlotSettings) has NumBins
/// of zero.
/// </summary>
public readonly struct RosettePlotSettings(TrendPlunge sightLineNormal,
                                           double minAngle,
                                           double maxAngle,
                                           double startBinStrike = 0.0,
                                           int numBins = 36) : IEquatable<RosettePlotSettings>
{
    public readonly TrendPlunge SightLineNormal = sightLineNormal;
    public readonly double MinAngle = minAngle;
    public readonly double MaxAngle = maxAngle;
    public readonly double StartBinStrike = startBinStrike;
    public readonly int NumBins = numBins;

    /// <summary>
    /// Doubles are compared with Equals, so NaN matches NaN; the sight line uses TrendPlunge's own
    /// Equals.
    /// </summary>
    public bool Equals(RosettePlotSettings other)
    {
        return (this.SightLineNormal.Equals(other.SightLineNormal)) &&
               (this.MinAngle.Equals(other.MinAngle)) &&
               (this.MaxAngle.Equals(other.MaxAngle)) &&
               (this.StartBinStrike.Equals(other.StartBinStrike)) &&
               (this.NumBins == other.NumBins);
    }

    public override bool Equals(object? obj)
    {
        if (obj is RosettePlotSettings other)
        {
            return this.Equals(other);
        }

        return false;
    }

    /// <summary>
    /// Same seed-17, multiply-by-23 hash as KinematicAnalysisSettings, over the same five fields
    /// that Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 17;
            hash = (hash * 23) + SightLineNormal.GetHashCode();
            hash = (hash * 23) + MinAngle.GetHashCode();
            hash = (hash * 23) + MaxAngle.GetHashCode();
            hash = (hash * 23) + StartBinStrike.GetHashCode();
            hash = (hash * 23) + NumBins.GetHashCode();
            return hash;
        }
    }
}
