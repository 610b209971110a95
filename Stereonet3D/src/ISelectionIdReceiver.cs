namespace Stereonet3D;

/// <summary>
/// Interface for entities that can receive and handle selection IDs in 3D space.
/// Even though it is called "selection", it doesn't do any selection logic, but just stores/handles the id.
/// </summary>
public interface ISelectionIdReceiver
{
    /// <summary>
    /// Called to set the selection ID for the entity.
    /// </summary>
    /// <param name="selectionId">The unique selection ID</param>
    void SetSelectionId(uint selectionId);
}
