/*
 * A protobuf-serialized geographic position with elevation; the parameterless constructor leaves
 * all three fields at zero.
 */
namespace DipsAPI.CoreTypes;

[ProtoBuf.ProtoContract]
public class LatLong
{
    [ProtoBuf.ProtoMember(1)] public double Longitude;
    [ProtoBuf.ProtoMember(2)] public double Latitude;
    [ProtoBuf.ProtoMember(3)] public double Elevation;

    public LatLong()
    {
    }

    /// <summary>
    /// The arguments go longitude first, then latitude, matching the tag order.
    /// </summary>
    public LatLong(double lon, double lat, double elevation)
    {
        Longitude = lon;
        Latitude = lat;
        Elevation = elevation;
    }
}
