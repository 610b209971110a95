using System.Collections.Generic;

namespace Stereonet3D;

/// <summary>
/// Interface for entities that can render with different shader profiles.
/// </summary>
public interface IShaderCompatible
{
    /// <summary>
    /// Gets the shader profile supported by this entity.
    /// </summary>
    IEnumerable<ShaderRenderingProfile> GetSupportedProfiles();

    /// <summary>
    /// Checks if the entity supports a specific rendering profile.
    /// </summary>
    /// <param name="profile">The profile to check.</param>
    /// <returns>True if supported, false otherwise.</returns>
    bool SupportsProfile(ShaderRenderingProfile profile);

    /// <summary>
    /// Renders the entity using the specified shader and profile.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    /// <param name="profile">The rendering profile to apply.</param>
    void Render(Shader shader, ShaderRenderingProfile profile);

    /// <summary>
    /// Gets the display profile that defines how the entity should be rendered for display purposes.
    /// </summary>
    /// <returns>The default display rendering profile.</returns>
    ShaderRenderingProfile GetDisplayProfile();
}
