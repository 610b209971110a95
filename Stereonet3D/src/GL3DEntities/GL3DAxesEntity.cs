using OpenTK.Mathematics;
using System.Drawing;
using DipsData.BearingData;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a GL 3D Cartesian axes entity in WPF DIPSStereonet 3D visualization system - 3 lines pass through E, N and up as the positive directions.
/// </summary>
public class GL3DAxesEntity : GL3DEntityBase
{
    /// <summary>
    /// Delegates drawing and disposal to a composed polylines entity. The visibility of that inner
    /// entity is not changed here.
    /// </summary>
    private readonly GL3DCartesianPolylinesEntity _axesPolylines;

    /// <summary>
    /// Initializes a new instance of the GL3DAxesEntity class with default axes data.
    /// </summary>
    public GL3DAxesEntity()
    {
        // The line labelled east runs along Y and the one labelled north along X, so the scene
        // maps Y to east and X to north.
        var eastLine = new List<Vector3> { new(0f, -1f, 0f), new(0f, 1f, 0f) };
        var northLine = new List<Vector3> { new(-1f, 0f, 0f), new(1f, 0f, 0f) };
        // Each axis spans -1 to +1, the extent of a unit sphere.
        var verticalAxis = new List<Vector3> { new(0f, 0f, -1f), new(0f, 0f, 1f) };

        var axesData = new List<(IList<Vector3> points, Color color)>
        {
            (eastLine, Color.Green),
            (northLine, Color.Red),
            (verticalAxis, Color.Blue)
        };

        // A width of 2 makes the axes stand out against default 1-wide polylines.
        _axesPolylines = new(axesData, lineWidth: 2f);
    }

    /// <summary>
    /// Gets the shader used for rendering this entity with position and color data.
    /// </summary>
    public override Shader Shader => ShaderRegistry.PositionColor;

    /// <summary>
    /// Renders the Cartesian axes using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        _axesPolylines.Draw(shader);
    }

    /// <summary>
    /// Releases all resources used by the Cartesian axes entity.
    /// </summary>
    public override void Dispose()
    {
        _axesPolylines?.Dispose();
    }
}
