/*
 * An immutable protobuf-serialized angle that stores only radians; degrees are derived on demand.
 */
using System;

namespace DipsAPI.CoreTypes;

[ProtoBuf.ProtoContract]
public readonly struct AngleData
{
    [ProtoBuf.ProtoMember(1)] public readonly double AngleRadians;

    public AngleData(double AngleRadians)
    {
        this.AngleRadians = AngleRadians;
    }

    /// <summary>
    /// For example, Math.PI / 2 radians gives 90 degrees.
    /// </summary>
    public double Degrees => AngleRadians * 180.0 / Math.PI;

    public static AngleData FromRadians(double rads)
    {
        return new AngleData(rads);
    }

    public static AngleData FromDegrees(double degrees)
    {
        // For example, FromDegrees(180) stores Math.PI radians.
        return new AngleData(degrees / 180.0 * Math.PI);
    }
}
