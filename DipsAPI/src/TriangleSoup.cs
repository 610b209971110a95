using System.Collections.Generic;

namespace DipsAPI;

/// <summary>
/// A triangle mesh: its points, and three indices into Points for each triangle.
/// </summary>
[ProtoBuf.ProtoContract]
public class TriangleSoup
{
    [ProtoBuf.ProtoMember(1)] public List<CoreTypes.Vector3> Points { get; set; } = new();
    [ProtoBuf.ProtoMember(2)] public List<int> TriangleIndices { get; set; } = new();
}
