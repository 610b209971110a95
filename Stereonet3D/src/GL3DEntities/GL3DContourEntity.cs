using OpenTK.Graphics.OpenGL;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a contour entity for OpenGL 3D rendering.
/// Manages contour rendering.
/// </summary>
public class GL3DContourEntity : GL3DEntityBase
{
    private readonly Contour3D _contour;

    /// <summary>
    /// Gets the shader used for rendering this contour entity.
    /// </summary>
    public override Shader Shader => ShaderRegistry.ContourLevel;

    /// <summary>
    /// Initializes a new instance of the GL3DContourEntity class.
    /// </summary>
    /// <param name="hemisphereMesh">The hemisphere mesh containing vertices, indices, and colors data.</param>
    /// <param name="globalAlpha">The global alpha transparency value (0.0 to 1.0, default: 0.8).</param>
    /// <exception cref="ArgumentNullException">hemisphereMesh is null.</exception>
    public GL3DContourEntity(HemisphereMesh hemisphereMesh, float globalAlpha = 0.8f)
    {
        // Fails fast, because Contour3D needs the mesh to build its buffers.
        if (hemisphereMesh == null)
            throw new ArgumentNullException(nameof(hemisphereMesh));

        _contour = new(hemisphereMesh, globalAlpha);
    }

    /// <summary>
    /// Updates the color texture used for contour rendering with new data and dimensions.
    /// </summary>
    /// <param name="colorData">The new color data as bytes array (RGBA format).</param>
    /// <param name="width">The new texture width in pixels.</param>
    /// <param name="height">The new texture height in pixels.</param>
    public void SetColorTexture(byte[] colorData, int width, int height)
    {
        _contour.SetColorTexture(colorData, width, height);
        // A new texture only appears after a redraw, so listeners are asked to repaint.
        OnInvalidateRequested();
    }

    /// <summary>
    /// Renders the entity using the provided shader.
    /// For contour profile, this method is delegated to DrawGrouped().
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        // Draw and DrawGrouped share one path, so callers that do not know the contour type still
        // get the stencil setup.
        DrawGrouped(shader);
    }

    /// <summary>
    /// Renders the grouped contour with shared stencil setup for optimized performance.
    /// Handles stencil clearing, enabling, and provides shared control for back and front phases.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public void DrawGrouped(Shader shader)
    {
        if (!IsVisible) return;

        // Clearing the stencil and enabling writes for all 8 bits must happen before both phases.
        // Otherwise stale stencil values from an earlier pass would mask the contour.
        GL.Enable(EnableCap.StencilTest);
        GL.Clear(ClearBufferMask.StencilBufferBit);
        GL.StencilMask(0xFF);

        // The back phase runs before the front phase. Reversing them would change which faces the
        // stencil keeps.
        _contour.DrawBackPhase(shader);
        _contour.DrawFrontPhase(shader);

        // The stencil test is switched off again so that entities drawn afterwards are not clipped
        // by the contour stencil.
        GL.Disable(EnableCap.StencilTest);
    }

    /// <summary>
    /// Releases all resources used by the contour entity.
    /// </summary>
    public override void Dispose()
    {
        _contour?.Dispose();
        // Unlike the other entities, this one also calls the base Dispose.
        base.Dispose();
    }
}
