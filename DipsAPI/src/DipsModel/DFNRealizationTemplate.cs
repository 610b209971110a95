/*
 * A protobuf-serialized DFN realization template: a name, an AABB region, per-set templates, a
 * random seed and a sync status.
 */
using System.Collections.Generic;
using DipsAPI.CoreTypes;

namespace DipsAPI.DipsModel;

[ProtoBuf.ProtoContract]
public class DFNRealizationTemplate
{
    public const int DefaultRandomSeed = 10116;

    [ProtoBuf.ProtoMember(2)] public string Name { get; set; }
    [ProtoBuf.ProtoMember(3)] public LDViewport.AABB Region { get; set; }
    /// <summary>
    /// Sets keeps tag 1 even though it is declared third, because tags alone define the wire
    /// layout.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public List<DFNSetRealizationTemplate> Sets { get; set; } = new ();
    /// <summary>
    /// The DefaultValue matches the initializer, so a seed of 10116 is not written and reads back
    /// as 10116.
    /// </summary>
    [ProtoBuf.ProtoMember(4), System.ComponentModel.DefaultValue(DefaultRandomSeed)] public int Seed { get; set; } = DefaultRandomSeed;
    [ProtoBuf.ProtoMember(5)] public DFNSyncStatus SyncStaus { get; set; }
}
