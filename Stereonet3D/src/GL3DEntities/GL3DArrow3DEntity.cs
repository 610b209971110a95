using OpenTK.Mathematics;
using DipsData.BearingData;
using System.Drawing;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a 3D arrow in WPF DIPSStereonet 3D visualization system - Arrow rendering.
/// </summary>
public class GL3DArrow3DEntity : GL3DEntityBase
{
    /// <summary>
    /// The arrow is immutable after construction. To change position, direction or colour, create a
    /// new entity.
    /// </summary>
    private readonly Arrow3D _arrow;

    private readonly ShaderRenderingProfile _renderingProfile;
    public override Shader Shader => ShaderRegistry.PositionColor;

    /// <summary>
    /// Initializes a new instance of the GL3DArrow3DEntity class.
    /// </summary>
    /// <param name="position">The starting position of the arrow.</param>
    /// <param name="direction">The direction the arrow points.</param>
    /// <param name="totalHeight">The total height of the arrow.</param>
    /// <param name="color">The color of the arrow.</param>
    /// <param name="shaftRadius">Optional radius of the cylinder (arrow shaft).</param>
    /// <param name="coneHeightRatio">Optional height of the cone as a ratio of total height.</param>
    public GL3DArrow3DEntity(
        Vector3 position,
        Vector3 direction,
        float totalHeight,
        Color color,
        float shaftRadius = 0.02f,
        float coneHeightRatio = 0.25f)
    {
        _arrow = new(position, direction, totalHeight, color, shaftRadius, coneHeightRatio);

        // The display profile is cached once. Draw reuses it instead of querying the arrow every
        // frame.
        _renderingProfile = _arrow.GetDisplayProfile();
    }

    /// <summary>
    /// Draws the GL3DArrow3DEntity entity using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        // Renders with the cached profile regardless of the shader passed in.
        _arrow.Render(shader, _renderingProfile);
    }

    /// <summary>
    /// Releases all resources used by this GL3DArrow3DEntity.
    /// </summary>
    public override void Dispose()
    {
        _arrow?.Dispose();
    }
}
