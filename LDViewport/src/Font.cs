/*
 * Holds a font's base size, glyph count, texture id and size, and two int-keyed tables of
 * rectangles and glyph info.
 */
using LDViewport;

namespace LDViewport
{
    /// <summary>
    /// Represents an image font.
    /// </summary>
    public class Font
    {
        public int BaseSize { get; set; } = 0;
        public int GlyphCount { get; set; } = 0;

        public uint TextureId { get; set; } = 0;
        public int TextureWidth { get; set; } = 0;
        public int TextureHeight { get; set; } = 0;

        /// <summary>
        /// Both tables start empty rather than null, so they can be read or filled without a null
        /// check.
        /// </summary>
        public Dictionary<int, Rectangle> Recs { get; set; } = new();
        public Dictionary<int, GlyphInfo> Glyphs { get; set; } = new();
    }
}
