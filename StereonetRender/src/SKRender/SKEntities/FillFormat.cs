using System.Drawing;

namespace StereonetRender.SKRender.SKEntities;

/// <summary>
/// Represents the fill format settings.
/// </summary>
/// <param name="ApplyFill">Indicates whether the fill should be applied.</param>
/// <param name="FillColor">The color used for filling.</param>
/// <param name="IsAntialias">Indicates whether antialiasing is enabled.</param>
public record FillFormat(bool ApplyFill, Color FillColor, bool IsAntialias = true);
