namespace Stereonet3D;

/// <summary>
/// Interface for all 3D scene objects that can be rendered in the OpenGL scene.
/// </summary>
public interface I3DEntity
{
    /// <summary>
    /// Draws the 3D entity using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    void Draw(Shader shader);

    /// <summary>
    /// Gets or sets whether this entity is visible and should be rendered.
    /// </summary>
    bool IsVisible { get; set; }

    /// <summary>
    /// Disposes of the entity's resources.
    /// </summary>
    void Dispose();

    /// <summary>
    /// Gets the shader associated with this entity.
    /// </summary>
    Shader Shader { get; }

    /// <summary>
    /// Raised when the entity's appearance changes and the view needs to repaint.
    /// </summary>
    event Action InvalidateRequested;
}
