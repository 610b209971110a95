using System.Drawing;

namespace StereonetRender.SKRender.SKEntities;

/// <summary>
/// Represents the line format settings.
/// </summary>
/// <param name="LineColor">The color of the line.</param>
/// <param name="LineWidth">The width of the line.</param>
/// <param name="IsAntialias">Indicates whether antialiasing is enabled.</param>
/// <param name="Dash">Indicates whether the line is dashed.</param>
public record LineFormat(Color LineColor, float LineWidth = 3, bool IsAntialias = true, bool Dash = false);
