namespace Stereonet3D;

/// <summary>
/// Represents a 3D entity that supports selection in 3D space.
/// </summary>
public interface ISelectable3DEntity : I3DEntity
{
    /// <summary>
    /// Returns the object that receives selection IDs and renders in the selection pass.
    /// </summary>
    ISelectableEntity GetSelectableEntity();
}
