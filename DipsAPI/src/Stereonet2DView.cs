/*
 * The protobuf-serialized state of one 2D stereonet view. It holds the view's name, weighting and
 * vector mode; symbolic, density-contour, quantitative-contour and kinematic-analysis settings;
 * projection mode and presets; the active filter; per-kind entity visibility lists; and the 2D
 * annotation tools. The active filter is a ProtoReference to a DataFilter, not a copy of one. The
 * lists and the annotation container start non-null, while the settings objects and the filter
 * reference start null.
 */
using System.Collections.Generic;
using DipsAPI.CoreTypes;
using AppAPI;

namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class Stereonet2DView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public bool IsWeighted { get; set; }
    
    [ProtoBuf.ProtoMember(3)] public eVectorMode VectorMode { get; set; }
    
    [ProtoBuf.ProtoMember(4)] public SymbolicSettings SymbolicSettings { get; set; }
    
    [ProtoBuf.ProtoMember(5)] public VectorDensityContourSettings PoleVectorDensityContourSettings { get; set; }
    
    /// <summary>
    /// This property has the same type as the pole settings but is held as a separate object at its
    /// own tag.
    /// </summary>
    [ProtoBuf.ProtoMember(6)]
    public VectorDensityContourSettings IntersectionVectorDensityContourSettings { get; set; }
    
    [ProtoBuf.ProtoMember(7)] public QuantitativeContourSettings QuantitativeContourSettings { get; set; }
    
    [ProtoBuf.ProtoMember(8)] public KinematicAnalysisSettings KinematicAnalysisSettings { get; set; }
    
    [ProtoBuf.ProtoMember(9)] public StereonetProjectionMode ProjectionMode { get; set; }
    [ProtoBuf.ProtoMember(10)] public Stereonet2DPresetOptions PresetOptions { get; set; }
    /// <summary>
    /// Tag 18 falls out of declaration order; renumbering it to match its position would break
    /// reading data that was already written.
    /// </summary>
    [ProtoBuf.ProtoMember(18)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(11)] public List<SetWindowEntityVisibility> SetWindowEntityVisibilities { get; set; }  = new ();
    
    [ProtoBuf.ProtoMember(12)] public List<SetEntityVisibility> MeanSetPlaneEntityVisibilities { get; set; } = new();

    [ProtoBuf.ProtoMember(13)]
    public List<PlaneEntityVisibility> UserPlaneEntityVisibilities { get; set; } = new ();
    
    [ProtoBuf.ProtoMember(14)] public List<TraverseEntityVisibility> TraverseEntityVisibilities { get; set; } = new();
    
    [ProtoBuf.ProtoMember(15)] public List<FoldWindowEntityVisibility> FoldWindowEntityVisibilities { get; set; } = new ();
    
    [ProtoBuf.ProtoMember(16)] public List<FoldEntityVisibility> FoldEntityVisibilities { get; set; }  = new ();

    /// <summary>
    /// The annotation container starts with its thirteen tool lists empty.
    /// </summary>
    [ProtoBuf.ProtoMember(17)] public AnnotativeTools2D AnnotativeTools { get; set; } = new();
}
