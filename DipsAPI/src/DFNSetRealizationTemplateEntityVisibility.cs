/*
 * Protobuf record of how one referenced fracture-set template is shown: visibility and a
 * transparency percentage.
 */
using AppAPI;
using ProtoBuf;

namespace DipsAPI;

[ProtoContract]
public class DFNSetRealizationTemplateEntityVisibility
{
	/// <summary>
	/// DefaultValue matches the true initializer, so true is not written.
	/// </summary>
	[ProtoMember(1), System.ComponentModel.DefaultValue(true)]
	public bool IsVisible { get; set; } = true;
	
	[ProtoMember(2)]
	public ProtoReference<DFNSetRealizationTemplate>?  DFNSetRealizationTemplateReference { get; set; }

	[ProtoMember(3)]
	public int TransparencyPercent { get; set; }
}
