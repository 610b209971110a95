/*
 * A protobuf-serialized container that holds one list for each kind of 2D annotation tool entity.
 * The kinds are text, arrows, lines, shapes, a trend line, a cone, a pitch grid, angle
 * measurement, and line and plane intersection calculators. Stereonet2DView stores it at tag 17,
 * and every list starts empty so callers can add entities without null checks.
 */
using System.Collections.Generic;

namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class AnnotativeTools2D
{
	/// <summary>
	/// Each list is identified on the wire by its tag number, not its name, so changing or reusing
	/// a number would misread data written under the old one.
	/// </summary>
	[ProtoBuf.ProtoMember(1)]
	public List<TextToolEntityInfo> TextToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(2)]
	public List<ArrowToolEntityInfo> ArrowToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(3)]
	public List<LineToolEntityInfo> LineToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(4)]
	public List<PolylineToolEntityInfo> PolylineToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(5)]
	public List<PolygonToolEntityInfo> PolygonToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(6)]
	public List<RectangleToolEntityInfo> RectangleToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(7)]
	public List<EllipseToolEntityInfo> EllipseToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(8)]
	public List<TrendLineToolEntityInfo> TrendLineToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(9)]
	public List<ConeToolEntityInfo> ConeToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(10)]
	public List<PitchGridToolEntityInfo> PitchGridToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(11)]
	public List<MeasureAngleToolEntityInfo> MeasureAngleToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(12)]
	public List<LineIntersectionCalculatorToolEntityInfo> LineIntersectionCalculatorToolEntities { get; set; } = new();

	[ProtoBuf.ProtoMember(13)]
	public List<PlaneIntersectionCalculatorToolEntityInfo> PlaneIntersectionCalculatorToolEntities { get; set; } = new();
}
