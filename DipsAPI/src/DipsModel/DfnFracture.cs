/*
 * A protobuf-serialized fracture: its DistanceAlongPolyline (used by DFNBorehole as depth), dip,
 * and dip direction.
 */
namespace DipsAPI.DipsModel;

[ProtoBuf.ProtoContract]
public class DFNFracture
{
    [ProtoBuf.ProtoMember(1)] public double DistanceAlongPolyline { get; set; }
    [ProtoBuf.ProtoMember(2)] public double DipDegrees { get; set; }
    [ProtoBuf.ProtoMember(3)] public double DipDirectionDegrees { get; set; }

	public DFNFracture()
	{
	}
}
