namespace Stereonet3D;

/// <summary>
/// Interface for entities that support selection in 3D space.
/// </summary>
public interface ISelectableEntity : IShaderCompatible, ISelectionIdReceiver, ISelectionShaderProvider
{
    /// <summary>
    /// Sets whether this entity is currently selected
    /// </summary>
    /// <param name="selected">True if entity is selected, false otherwise</param>
    void SetSelected(bool selected);

    /// <summary>
    /// Gets whether this entity participates in selection operations
    /// </summary>
    bool IsSelectableEnabled { get; }

    /// <summary>
    /// Sets whether this entity participates in selection operations
    /// </summary>
    /// <param name="enabled">True to enable selection, false to disable</param>
    void SetSelectableEnabled(bool enabled);
}
