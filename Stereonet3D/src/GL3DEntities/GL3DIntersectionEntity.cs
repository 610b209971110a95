/*
 * Wraps a Poles object built from pre-packed pole vertices, so it can be drawn with the pole
 * shader and picked through selection. Color changes are pushed into the poles, and each one
 * raises a redraw request.
 */
using DipsData.BearingData;
using System.Windows.Media;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents an intersection entity in WPF DIPSStereonet 3D visualization system.
/// </summary>
public class GL3DIntersectionEntity : GL3DSelectableEntityBase
{
    private readonly Poles poles;
    private System.Drawing.Color color;

    private ShaderRenderingProfile _renderingProfile;

    public GL3DIntersectionEntity(PoleFactory.PoleTPsPacked[] preparedVertices)
    {
        poles = new(preparedVertices);
        // The display profile is fetched once here, and every Draw call reuses it.
        _renderingProfile = poles.GetDisplayProfile();
    }

    public System.Drawing.Color Color
    {
        get => color;
        set
        {
            // Assigning the same color again skips both the conversion and the invalidate request;
            // alpha is lost because FromRgb takes only R, G and B.
            if (color != value)
            {
                color = value;
                if (poles != null)
                {
                    var mediaColor = System.Windows.Media.Color.FromRgb(value.R, value.G, value.B);
                    poles.SetBaseColor(mediaColor);
                }
                OnInvalidateRequested();
            }
        }
    }

    public override Shader Shader => ShaderRegistry.Pole;

    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;
        poles.Render(shader, _renderingProfile);
    }


    public override ISelectableEntity GetSelectableEntity()
    {
        // Returns the same Poles instance that Draw renders, so selection state and IDs apply to
        // the visible geometry.
        return poles;
    }

    public override void Dispose()
    {
        poles?.Dispose();
    }
}
