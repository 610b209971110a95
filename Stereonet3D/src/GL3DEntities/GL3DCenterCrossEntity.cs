using OpenTK.Mathematics;
using System.Drawing;
using DipsData.BearingData;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a GL 3D center cross entity in WPF DIPSStereonet 3D visualization system - the center point of a stereonet hemisphere.
/// </summary>
public class GL3DCenterCrossEntity : GL3DEntityBase
{
    /// <summary>
    /// The cross is built from the same composed polylines type as the axes, with a fixed colour
    /// and size.
    /// </summary>
    private readonly GL3DCartesianPolylinesEntity _crossPolylines;

    /// <summary>
    /// Initializes a new instance of the GL3DCenterCrossEntity class.    
    /// </summary>
    public GL3DCenterCrossEntity()
    {
        // The half-length is 0.075, so each bar spans 0.15 units on a unit hemisphere.
        float l = 0.075f;
        var crossHorizontal = new List<Vector3> { new(-l, 0f, 0f), new(+l, 0f, 0f) };
        // Both bars lie at z = 0, in the horizontal plane through the centre.
        var crossVertical = new List<Vector3> { new(0f, -l, 0f), new(0f, +l, 0f) };
        // Medium grey, fully opaque.
        Color gray = Color.FromArgb(255, 128, 128, 128);

        var crossData = new List<(IList<Vector3> points, Color color)>
        {
            (crossHorizontal, gray),
            (crossVertical, gray)
        };

        _crossPolylines = new(crossData, lineWidth: 2f);
    }

    /// <summary>
    /// Gets the shader used for rendering this entity with position and color data.
    /// </summary>
    public override Shader Shader => ShaderRegistry.PositionColor;

    /// <summary>
    /// Renders the center cross using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        _crossPolylines.Draw(shader);
    }

    /// <summary>
    /// Releases all resources used by the center cross entity.
    /// </summary>
    public override void Dispose()
    {
        _crossPolylines?.Dispose();
    }
}
