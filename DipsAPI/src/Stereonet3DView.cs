/*
 * The protobuf-serialized state of one 3D stereonet view. It has largely the same members as
 * Stereonet2DView but numbers its tags differently. It has no kinematic analysis settings,
 * projection mode or annotation tools, and it uses 3D presets. The lists start empty, while the
 * settings objects and the filter reference start null.
 */
using System.Collections.Generic;
using AppAPI;

namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class Stereonet3DView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    
    [ProtoBuf.ProtoMember(2)] public eVectorMode VectorMode { get; set; }
    /// <summary>
    /// VectorMode and IsWeighted take tags 2 and 3, swapped relative to Stereonet2DView, so the two
    /// view classes' wire formats are not interchangeable.
    /// </summary>
    [ProtoBuf.ProtoMember(3)] public bool IsWeighted { get; set; }

    [ProtoBuf.ProtoMember(4)] public SymbolicSettings SymbolicSettings { get; set; }
    
    [ProtoBuf.ProtoMember(5)] public VectorDensityContourSettings PoleVectorDensityContourSettings { get; set; }
    [ProtoBuf.ProtoMember(6)] public VectorDensityContourSettings IntersectionVectorDensityContourSettings { get; set; }
    
    [ProtoBuf.ProtoMember(7)] public QuantitativeContourSettings QuantitativeContourSettings { get; set; }
    
    [ProtoBuf.ProtoMember(8)] public Stereonet3DPresetOptions PresetOptions { get; set; }
    
    [ProtoBuf.ProtoMember(9)] public List<PlaneEntityVisibility> UserPlaneEntityVisibilities { get; set; } = new();
    
    [ProtoBuf.ProtoMember(10)] public List<TraverseEntityVisibility> TraverseEntityVisibilities { get; set; } = new();
    
    /// <summary>
    /// This holds a reference to a DataFilter rather than a copy.
    /// </summary>
    [ProtoBuf.ProtoMember(11)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    
    [ProtoBuf.ProtoMember(12)] public List<SetWindowEntityVisibility> SetWindowEntityVisibilities { get; set; } = new();
    
    [ProtoBuf.ProtoMember(13)] public List<SetEntityVisibility> MeanSetPlaneEntityVisibilities { get; set; } = new();
    
    [ProtoBuf.ProtoMember(14)] public List<FoldWindowEntityVisibility> FoldWindowEntityVisibilities { get; set; } = new();
    
    [ProtoBuf.ProtoMember(15)] public List<FoldEntityVisibility> FoldEntityVisibilities { get; set; } = new();
}
