using System.Collections.Generic;
using System.Drawing;
using DipsData.BearingData;

namespace Stereonet3D.GL3DEntities
{

    /// <summary>
    /// Represents a 3D polylines entity in WPF DIPSStereonet 3D visualization system. 
    /// Manages (after creating Polylines object) polylines rendering.
    /// </summary>
    public class GL3DPolylinesEntity : GL3DEntityBase
    {
        /// <summary>
        /// Each polyline carries its own colour, and this entity has no Color property to recolour
        /// them.
        /// </summary>
        private readonly Polylines _polylines;
        private readonly ShaderRenderingProfile _renderingProfile;

        public override Shader Shader => ShaderRegistry.Polyline;

        /// <summary>
        /// Initializes a new instance of the GL3DPolylinesEntity class.
        /// </summary>
        /// <param name="polylines">The polylines to create and render.</param>
        public GL3DPolylinesEntity(
            IList<(IList<TrendPlunge> trendPlunges, Color color)> polylines,
            float lineWidth = 1.0f)
        {
            // All polylines share one line width.
            _polylines = new(polylines, lineWidth);

            _renderingProfile = _polylines.GetDisplayProfile();
        }

        /// <summary>
        /// Renders the polylines using the provided shader.
        /// </summary>
        /// <param name="shader">The shader to use for rendering.</param>
        public override void Draw(Shader shader)
        {
            if (!IsVisible) return;

            // Uses the display profile cached at construction.
            _polylines.Render(shader, _renderingProfile);
        }

        /// <summary>
        /// Releases all resources used by the polylines entity.
        /// </summary>
        public override void Dispose()
        {
            _polylines?.Dispose();
        }
    }
}
