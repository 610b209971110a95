using System.Drawing;
using System.IO;
using SkiaSharp;

namespace LDViewport
{
    public partial class Drawer
    {
        /// <summary>
        /// Printable ASCII is rasterised into the font atlas.
        /// </summary>
        private const int FirstFontCodepoint = 32;
        private const int LastFontCodepoint = 126;
        private const int FontAtlasWidth = 512;
        /// <summary>
        /// Empty pixels kept around each glyph so linear filtering does not pick up a neighbour.
        /// </summary>
        private const int FontGlyphPadding = 1;

        /// <summary>
        /// Rasterises a TrueType/OpenType font file at baseSize pixels into a white RGBA atlas and
        /// uploads it. Recs hold each glyph's rectangle in the atlas, and Glyphs its offset from the
        /// top-left of the text line and its advance. Throws FileNotFoundException when the file is
        /// missing or is not a font. On a mock drawer the metrics are filled but TextureId stays 0.
        /// </summary>
        public Font LoadFont(string path, int baseSize)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Font file not found.", path);

            using var typeface = SKTypeface.FromFile(path)
                ?? throw new FileNotFoundException("The file is not a readable font.", path);
            using var skFont = new SKFont(typeface, baseSize);
            // Glyph tops are measured from the line's top edge, which lies one ascent above the
            // baseline.
            float ascent = -skFont.Metrics.Ascent;

            var font = new Font { BaseSize = baseSize };
            var placed = new List<(string Text, SKRect Bounds, int X, int Y)>();
            int cursorX = 0, cursorY = 0, rowHeight = 0;

            for (int codepoint = FirstFontCodepoint; codepoint <= LastFontCodepoint; codepoint++)
            {
                string text = ((char)codepoint).ToString();
                float advance = skFont.MeasureText(text, out SKRect bounds);
                var info = new GlyphInfo
                {
                    Value = codepoint,
                    OffsetX = (int)MathF.Floor(bounds.Left) - FontGlyphPadding,
                    OffsetY = (int)MathF.Floor(ascent + bounds.Top) - FontGlyphPadding,
                    AdvanceX = (int)MathF.Round(advance)
                };
                font.Glyphs[codepoint] = info;

                // Blank glyphs such as the space only advance the pen.
                if (bounds.Width <= 0 || bounds.Height <= 0)
                    continue;

                int width = (int)MathF.Ceiling(bounds.Width) + 2 * FontGlyphPadding;
                int height = (int)MathF.Ceiling(bounds.Height) + 2 * FontGlyphPadding;
                if (cursorX + width > FontAtlasWidth)
                {
                    cursorX = 0;
                    cursorY += rowHeight;
                    rowHeight = 0;
                }

                font.Recs[codepoint] = new Rectangle { X = cursorX, Y = cursorY, Width = width, Height = height };
                placed.Add((text, bounds, cursorX, cursorY));
                cursorX += width;
                rowHeight = Math.Max(rowHeight, height);
            }

            int atlasHeight = Math.Max(1, cursorY + rowHeight);
            using var bitmap = new SKBitmap(FontAtlasWidth, atlasHeight, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.White, IsAntialias = true })
            {
                canvas.Clear(new SKColor(255, 255, 255, 0));
                foreach (var (text, bounds, x, y) in placed)
                {
                    // The glyph's ink box is moved to the padded cell at (x, y).
                    canvas.DrawText(text, x + FontGlyphPadding - bounds.Left, y + FontGlyphPadding - bounds.Top, skFont, paint);
                }
            }

            font.GlyphCount = font.Glyphs.Count;
            font.TextureWidth = FontAtlasWidth;
            font.TextureHeight = atlasHeight;
            font.TextureId = CreateFontTexture(bitmap.Bytes, FontAtlasWidth, atlasHeight);
            return font;
        }

        /// <summary>
        /// Draws the render texture upright at (posX, posY) without tinting.
        /// </summary>
        public void DrawRenderTexture(RenderTexture renderTexture, int posX, int posY)
        {
            DrawRenderTexture(renderTexture, posX, posY, Color.White);
        }
    }
}
