/*
 * A named fracture-set template holding generation options, a color, a generated triangle model
 * and a generated fracture list. Copy deep-clones it through protobuf-net but shares the two
 * generated members by reference with the source. P32 divides total generated fracture area by
 * region volume.
 */
using DipsAPI.DipsModel;
using LDViewport;
using ProtoBuf;

namespace DipsAPI;

[ProtoContract]
public class DFNSetRealizationTemplate
{
	[ProtoMember(1)]
	public string Name { get; set; } = "";

	[ProtoMember(2)]
	public DFNSetBaecherOptions BaecherOptions { get; set; } = new DFNSetBaecherOptions();
	
	[ProtoMember(3)]
	public TriangleSoup Gen_Model { get; set; } = new TriangleSoup();
	
	[ProtoMember(4)]
	public System.Drawing.Color Color { get; set; }
	
	[ProtoMember(5)]
	public List<DfnFractureParams> Gen_Fractures { get; set; } = new List<DfnFractureParams>();

	public DFNSetRealizationTemplate Copy()
	{
		var vertexes = Gen_Model;
		var generatedFractures = Gen_Fractures;

		DFNSetRealizationTemplate clone;
		try
		{
			// Nulling the generated data keeps the serializer from copying it; the finally block
			// puts it back even if cloning throws.
			Gen_Model = null;
			Gen_Fractures = null;

			clone = Serializer.DeepClone<DFNSetRealizationTemplate>(this);
		}
		finally
		{
			Gen_Model = vertexes;
			Gen_Fractures = generatedFractures;
		}

		// The clone gets the same instances, so a change made through either object shows in both.
		clone.Gen_Model = vertexes;
		clone.Gen_Fractures = generatedFractures;

		return clone;
	}

	public double P32(AABB dfnRegion) =>
		BaecherOptions.FractureIntensity.Gen_TotalFractureArea / dfnRegion.Volume();
}
