using OpenTK.Mathematics;
using DipsData.BearingData;
using System.Drawing;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a Cartesian polylines entity for OpenGL 3D rendering.
/// Manages Cartesian polylines rendering using the position-color shader.
/// </summary>
public class GL3DCartesianPolylinesEntity : GL3DEntityBase
{
    /// <summary>
    /// Geometry and colours are fixed at construction. Changing them needs a new entity.
    /// </summary>
    private readonly CartesianPolylines _polylines;

    /// <summary>
    /// Initializes a new instance of the GL3DCartesianPolylinesEntity class.
    /// </summary>
    /// <param name="polylinesData">The polylines data to create the Cartesian polylines from.</param>
    /// <param name="lineWidth">The rendering width for the polylines (default: 1.0f).</param>
    public GL3DCartesianPolylinesEntity(
        IList<(IList<Vector3> points, Color color)> polylinesData,
        float lineWidth = 1.0f)
    {
        _polylines = new(polylinesData, lineWidth);
    }

    /// <summary>
    /// Gets the shader used for rendering this entity with position and per-vertex color.
    /// </summary>
    public override Shader Shader => ShaderRegistry.PositionColor;

    /// <summary>
    /// Renders the Cartesian polylines using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        // Requests the display profile on every draw rather than caching it as the other entities
        // do.
        _polylines.Render(shader, _polylines.GetDisplayProfile());
    }

    /// <summary>
    /// Releases all resources used by the Cartesian polylines entity.
    /// </summary>
    public override void Dispose()
    {
        // Only the wrapped polylines are disposed. The base Dispose is not called.
        _polylines?.Dispose();
    }
}
