/*
 * Copies the alpha, red, green and blue channels one-to-one between WPF media colours and GDI+
 * drawing colours in both directions; a drawing colour's name is not kept.
 */
using MediaColor = System.Windows.Media.Color;
using DrawingColor = System.Drawing.Color;

namespace LORRAVIA.CommonCode_WPF
{
    public static class ColourExtension
    {
        public static DrawingColor ToDrawingColor(this MediaColor mediaColour)
        {
            return DrawingColor.FromArgb(mediaColour.A, mediaColour.R, mediaColour.G, mediaColour.B);
        }
        public static MediaColor ToMediaColor(this DrawingColor drawingColour)
        {
            return MediaColor.FromArgb(drawingColour.A, drawingColour.R, drawingColour.G, drawingColour.B);
        }
    }
}
