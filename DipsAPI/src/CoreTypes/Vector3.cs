/*
 * A mutable protobuf-serialized 3D point of doubles; DFNBorehole uses it for its polyline
 * vertices.
 */
namespace DipsAPI.CoreTypes;

[ProtoBuf.ProtoContract]
public class Vector3
{
    [ProtoBuf.ProtoMember(1)] public double X;
    [ProtoBuf.ProtoMember(2)] public double Y;
    [ProtoBuf.ProtoMember(3)] public double Z;

    public Vector3()
    {
    }

    public Vector3(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}
