using LDViewport;

namespace LDViewport
{
    /// <summary>
    /// Represents a rendering surface and a struct that owns the lifetime of its resources.
    /// </summary>
    public struct RenderTexture
    {
        /// <summary>
        /// Contains the color information of a rendered frame.
        /// </summary>
        public Texture2D Texture { get; set; }
    }
}
