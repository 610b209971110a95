namespace DipsAPI.DipsModel;

using ProtoBuf;
using DipsAPI.CoreTypes;

/// <summary>
/// Tracks whether generated fractures still match their inputs; DirtyWarned is Dirty once the user
/// has been told.
/// </summary>
public enum DFNSyncStatus
{
    [ProtoEnum]Synced = 0,
    [ProtoEnum]Dirty = 1,
    [ProtoEnum]DirtyWarned = 2,
}

/// <summary>
/// Field numbers are the wire format; renumbering or reusing them breaks data already serialized.
/// </summary>
[ProtoContract]
public struct DfnFractureParams
{
    [ProtoMember(1)] public Vector3 Location;         // Cartesian
    /// <summary>
    /// Dip with DirectionDeg gives the plane orientation, for example dip 30 and direction 120 in
    /// degrees.
    /// </summary>
    [ProtoMember(2)] public double DipDeg;            // polar coord with Direction, Dip/Dip Direction convention
    [ProtoMember(3)] public double DirectionDeg;
    [ProtoMember(4)] public double PoleRotation;      // tiny S2 noise, azimuthal about pole vector
    [ProtoMember(5)] public double Scale;             // tiny S2 noise, in [0, 1], governs trace length relative to max trace length
    [ProtoMember(6)] public double Elongation;        // S2 noise, long axes of ellipse expressed as scalefactor of trace length
    [ProtoMember(7)] public double ElongationAngle;   // S2 noise, pole of trace plane rotated this amount
    /// <summary>
    /// Count of polygon edges approximating each fracture outline.
    /// </summary>
    [ProtoMember(8)] public int Sides;                // convex polygon sides
}
