/*
 * Immutable record that bundles one line format with one fill format.
 */
using SkiaSharp;

namespace StereonetRender.SKRender.SKEntities;

public record EllipseTool(LineFormat LineFormat, FillFormat FillFormat);
