/*
 * Builds a single Polyline from a sequence of trend/plunge points and draws it with the polyline
 * shader at the given width. The display profile is taken once in the constructor and reused by
 * every Draw. Setting Color passes an opaque WPF color to the polyline and asks for a redraw. The
 * polyline itself is exposed as the selectable object.
 */
using DipsData.BearingData;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a 3D polyline entity in WPF DIPSStereonet 3D visualization system. 
/// Manages (after creating Polyline object) polyline rendering.
/// </summary>
public class GL3DPolylineEntity : GL3DSelectableEntityBase
{
    private readonly Polyline polyline;
    private ShaderRenderingProfile _renderingProfile;
    private Color color = Color.Green;

    public GL3DPolylineEntity(
        System.Collections.Generic.IEnumerable<TrendPlunge> trendPlungePoints,
        float lineWidth = ShaderRenderingProfileHelper.LINE_WIDTH)
    {
        // When no width is passed, the shared default from ShaderRenderingProfileHelper is used.
        polyline = new(trendPlungePoints, lineWidth);

        // Initialize rendering properties using interface implementation
        _renderingProfile = polyline.GetDisplayProfile();
    }

    public Color Color
    {
        get => color;
        set
        {
            // Equal colors return early, so repeated assignments raise no redraw; alpha is dropped
            // because FromRgb takes only R, G and B.
            if (color != value)
            {
                color = value;
                if (polyline != null)
                {
                    var mediaColor = System.Windows.Media.Color.FromRgb(value.R, value.G, value.B);
                    polyline.SetBaseColor(mediaColor);
                }
                OnInvalidateRequested();
            }
        }
    }

    public override Shader Shader => ShaderRegistry.Polyline;

    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        polyline.Render(shader, _renderingProfile);
    }

    public override ISelectableEntity GetSelectableEntity()
    {
        // Returns the same Polyline that Draw renders, so selection IDs and selected state land on
        // the drawn geometry.
        return polyline;
    }

    public override void Dispose()
    {
        polyline?.Dispose();
    }
}
