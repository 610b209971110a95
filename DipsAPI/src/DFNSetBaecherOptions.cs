/*
 * Protobuf-serialized settings for generating one fracture set: location model, intensity,
 * orientation, size, shape, border handling and a data source.
 */
using ProtoBuf;

namespace DipsAPI;

[ProtoContract]
public class DFNSetBaecherOptions
{
	[ProtoMember(2)]
	public LocationGenerationModel LocationGenerationModel;

	[ProtoMember(3)]
	public GeneratedLocationsRepresent GeneratedLocationsRepresent;

	/// <summary>
	/// Nested option objects start non-null, so callers can set their members without creating them
	/// first.
	/// </summary>
	[ProtoMember(4)]
	public FractureIntensity FractureIntensity = new FractureIntensity();

	[ProtoMember(5)]
	public Orientation Orientation = new Orientation();

	[ProtoMember(6)]
	public ShapeSize Size = new ShapeSize();

	[ProtoMember(7)]
	public ShapeOptions Shape = new ShapeOptions();

	[ProtoMember(8)]
	public NearBorderStrategy NearBorderStrategy = NearBorderStrategy.MoveInside;
	
	
	[ProtoMember(14)]
	public BeacherOptionsDataSource DataSource = new BeacherOptionsDataSource();
}
