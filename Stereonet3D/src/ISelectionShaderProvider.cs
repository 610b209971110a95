namespace Stereonet3D;

/// <summary>
/// Interface for entities that can provide selection shader and rendering profiles
/// </summary>
public interface ISelectionShaderProvider
{
    /// <summary>
    /// Gets the selection shader for ID-based selection rendering
    /// </summary>
    /// <returns>The selection shader, or null if selection is not supported for this entity</returns>
    Shader GetSelectionShader();

    /// <summary>
    /// Gets the rendering profile for selection operations
    /// </summary>
    /// <returns>The selection rendering profile</returns>
    ShaderRenderingProfile GetSelectionProfile();
}
