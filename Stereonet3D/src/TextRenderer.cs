/*
 * Draws a string with System.Drawing into a transparent 32-bit bitmap, then uploads that bitmap as
 * an OpenGL 2D texture and returns its id and pixel size. RenderTextToTexture first measures the
 * text on a 1x1 scratch bitmap, sizes the real bitmap from that measure plus padding, draws the
 * text, and passes the bitmap to CreateTextureFromBitmap. A GL context must be current, because
 * GL.GenTexture is called, and nothing here deletes the texture it returns.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace Stereonet3D
{
    public static class TextRenderer
    {
        /// <summary>
        /// The width and height are the bitmap's pixel size, padding included, so a caller can size
        /// a quad to the text's aspect ratio.
        /// </summary>
        public class TextTexture
        {
            public int TextureId { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public static TextTexture RenderTextToTexture(string text, string fontFamily = "Arial", float fontSize = 24, System.Drawing.Color? color = null)
        {
            // A null color falls back to black.
            color ??= System.Drawing.Color.Black;

            // Create a temporary bitmap to measure text
            using var tempBitmap = new System.Drawing.Bitmap(1, 1);
            using var graphics = System.Drawing.Graphics.FromImage(tempBitmap);
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // The size is in points, so the pixel height follows the DPI of the Graphics object
            // doing the measuring.
            using var font = new System.Drawing.Font(fontFamily, fontSize, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            var textSize = graphics.MeasureString(text, font);
            const int padding = 4;

            // Example: a measure of 50.3 x 27.1 rounds up to 51 x 28, and 4 pixels of padding on
            // each side gives 59 x 36.
            int width = (int)Math.Ceiling(textSize.Width) + padding * 2;
            int height = (int)Math.Ceiling(textSize.Height) + padding * 2;

            // Create bitmap for text rendering with proper size
            using var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using var textGraphics = System.Drawing.Graphics.FromImage(bitmap);

            // Quality settings for smooth text
            textGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            textGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            textGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            textGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Clear background with transparency
            textGraphics.Clear(System.Drawing.Color.Transparent);

            // Draw the text
            using (var brush = new System.Drawing.SolidBrush(color.Value))
            {
                // Drawing at the padding offset keeps the antialiased edges inside the bitmap.
                textGraphics.DrawString(text, font, brush, padding, padding);
            }

            // Convert to OpenGL texture
            int textureId = CreateTextureFromBitmap(bitmap);

            return new TextTexture
            {
                TextureId = textureId,
                Width = width,
                Height = height
            };
        }

        private static int CreateTextureFromBitmap(System.Drawing.Bitmap bitmap)
        {
            int textureId = GL.GenTexture();
            // The texture stays bound from here until the unbind at the end, so the upload and
            // parameter calls apply to it.
            GL.BindTexture(TextureTarget.Texture2D, textureId);

            // Lock bitmap data
            var data = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // Upload texture data
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba,
                data.Width, data.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

            // Unlock bitmap
            bitmap.UnlockBits(data);

            // Set texture parameters
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            // Clamping keeps linear sampling at the border from blending in texels from the
            // opposite edge.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);


            GL.BindTexture(TextureTarget.Texture2D, 0);

            return textureId;
        }
    }
}
