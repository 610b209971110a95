/*
 * Protobuf-contract enums for choosing orientation, size and shape distributions, near-border
 * handling and stop mode. Members carry implicit values from 0 in declaration order, so reordering
 * them changes the serialized values.
 */
namespace DipsAPI;

using ProtoBuf;

[ProtoContract]
public enum OrientationDistribution { [ProtoEnum] Constant, [ProtoEnum] Fisher, [ProtoEnum] Bootstrap }

[ProtoContract]
public enum SizeDistribution { [ProtoEnum] Constant, [ProtoEnum] Normal, [ProtoEnum] Triangular, [ProtoEnum] Lognormal, [ProtoEnum] Exponential, [ProtoEnum] Gamma, [ProtoEnum] Beta }

[ProtoContract]
public enum ShapeDistribution { [ProtoEnum] Constant, [ProtoEnum] Uniform }

[ProtoContract]
public enum NearBorderStrategy { [ProtoEnum] None, [ProtoEnum] MoveInside, [ProtoEnum] ClipOutside, [ProtoEnum] Wrap }

[ProtoContract] public enum StopMode { [ProtoEnum] First, [ProtoEnum] Average, [ProtoEnum] All }
