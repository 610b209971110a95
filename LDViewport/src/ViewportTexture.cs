using LDViewport;

namespace LDViewport
{

    /// <summary>
    /// Represents the viewport texture that is scaled based on the actual viewport size.
    /// </summary>
    public class ViewportTexture
    {
        /// <summary>
        /// The render texture.
        /// </summary>
        public RenderTexture RenderTexture { get; set; }

        /// <summary>
        /// The position of the texture in the viewport. (can be negative)
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// The scaling factor of the texture.
        /// </summary>
        public float Scale { get; set; }

        /// <summary>
        /// Gets the width and height as a Vector2.
        /// This gives the actual size of the texture.
        /// </summary>
        public Vector2 UnscaledSizeAsVector2 => new(RenderTexture.Texture.Width, RenderTexture.Texture.Height);

        /// <summary>
        /// Gets the scaled width and height as a Vector2.
        /// This gives the size of the texture as it is rendered in the viewport.
        /// </summary>
        public Vector2 ScaledSizeAsVector2 => new(GetScaledWidth(), GetScaledHeight());

        /// <summary>
        /// Default constructor for the ViewportTexture class.
        /// Initializes a new instance of the ViewportTexture class with default values.
        /// </summary>
        public ViewportTexture()
        {
            RenderTexture = new RenderTexture();
            Position = Vector2.Zero;
            Scale = 1.0f;
        }

        /// <summary>
        /// Initializes a new instance of the ViewportTexture class with the specified render texture.
        /// </summary>
        /// <param name="renderTexture">The render texture.</param>
        public ViewportTexture(RenderTexture renderTexture)
        {
            RenderTexture = renderTexture;
            Position = Vector2.Zero;
            Scale = 1.0f;
        }

        /// <summary>
        /// Fits the texture to cover the whole viewport while keeping its aspect ratio, then
        /// centers it. Scale never drops below 1, so a texture larger than the viewport is cropped
        /// rather than shrunk. Example: texture 800x600 in a 1000x600 viewport gives scales 1.25
        /// and 1.0, Scale 1.25, scaled size 1000x750, Position (0, -75).
        /// </summary>
        public void UpdateLayout(int viewportWidth, int viewportHeight)
        {
            int texWidth = RenderTexture.Texture.Width;
            int texHeight = RenderTexture.Texture.Height;

            // A zero-sized texture would divide by zero below; Scale and Position are then left as
            // they were.
            if (texWidth == 0 || texHeight == 0)
                return;

            float scaleWidth = (float)viewportWidth / texWidth;
            float scaleHeight = (float)viewportHeight / texHeight;

            // Taking the larger of the two ratios makes the texture cover the viewport, so one
            // axis may overflow and be cut off; taking the smaller would fit it and leave bars
            // instead.
            Scale = MathF.Max(1.0f, MathF.Max(scaleWidth, scaleHeight));

            // Now that we have scale, we can now know the final scaled sizes.
            float scaledWidth = texWidth * Scale;
            float scaledHeight = texHeight * Scale;
            // Overflow is split evenly on both sides, so Position is negative on any axis that is
            // cropped.
            Position = new Vector2(
                ((viewportWidth - scaledWidth) / 2),
                ((viewportHeight - scaledHeight) / 2)
            );
        }

        /// <summary>
        /// Function in charge of calculating off of the texture and the viewport
        /// alongside their scalings how much of the texture is visible in normalized space.
        /// </summary>
        /// <param name="textureWidth">The original width of the texture.</param>
        /// <param name="textureHeight">The original height of the texture.</param>
        /// <param name="viewportWidth">The width of the viewport.</param>
        /// <param name="viewportHeight">The height of the viewport.</param>
        /// <param name="fractionWidth">The calculated fraction of the width in normalised space.</param>
        /// <param name="fractionHeight">The calculated fraction of the height in normalised space.</param>
        public static void GetBlitVisibleFractions(
            int textureWidth,
            int textureHeight,
            int viewportWidth,
            int viewportHeight,
            out float fractionWidth,
            out float fractionHeight
        )
        {
            // Any non-positive size means nothing sensible can be computed, so the whole texture
            // is reported as visible.
            if (textureWidth <= 0 || textureHeight <= 0 || viewportWidth <= 0 || viewportHeight <= 0)
            {
                fractionHeight = fractionWidth = 1.0f;
                return;
            }

            // Scale texture to cover viewport
            var scaleX = (float)viewportWidth / textureWidth;
            var scaleY = (float)viewportHeight / textureHeight;
            // This must stay the same scale rule as UpdateLayout, or the blit region will not
            // match the on-screen layout and mouse mapping.
            var scale = MathF.Max(1.0f, MathF.Max(scaleX, scaleY));

            // Visible share of the texture on each axis, capped at 1. Example: 800x600 texture,
            // 1000x600 viewport, scale 1.25: width 1000/1000 = 1.0, height 600/750 = 0.8.
            fractionWidth = MathF.Min(1.0f, viewportWidth / (textureWidth * scale));
            fractionHeight = MathF.Min(1.0f, viewportHeight / (textureHeight * scale));
        }

        /// <summary>
        /// Gets the scaled width of the texture. This returns the width of the texture
        /// as they are rendered in the viewport.
        /// </summary>
        /// <returns>A float representing the scaled width of the texture.</returns>
        public float GetScaledWidth()
        {
            return RenderTexture.Texture.Width * Scale;
        }

        /// <summary>
        /// Gets the scaled height of the texture. This returns the height of the texture
        /// as they are rendered in the viewport.
        /// </summary>
        /// <returns>A float representing the scaled height of the texture.</returns>
        public float GetScaledHeight()
        {
            return RenderTexture.Texture.Height * Scale;
        }

        /// <summary>
        /// Converts screen mouse coordinates to texture coordinates.
        /// </summary>
        /// <param name="screenMousePos">The mouse position on the screen.</param>
        /// <returns>A Vector2 representing the mouse position relative to the texture.</returns>
        public Vector2 ScreenToTextureCoordinates(Vector2 screenMousePos)
        {
            // Inverse of the layout: remove the offset, then undo the scale. Results can fall
            // outside the texture bounds when the mouse is over a cropped region. Scale is 1 or
            // more after UpdateLayout, so the division is never by zero there.
            return new Vector2(
                (screenMousePos.X - Position.X) / Scale,
                (screenMousePos.Y - Position.Y) / Scale
            );
        }
    }
}
