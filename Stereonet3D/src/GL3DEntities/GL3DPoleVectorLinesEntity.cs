using DipsData.BearingData;
using System.Drawing;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a 3D pole vector lines entity in WPF DIPSStereonet 3D visualization system. 
/// Manages (after creating PoleVectorLines object) pole vector lines rendering.
/// </summary>
public class GL3DPoleVectorLinesEntity : GL3DEntityBase
{
    /// <summary>
    /// This entity is not selectable; it derives from the plain entity base.
    /// </summary>
    private readonly PoleVectorLines poleVectorLines;
    private ShaderRenderingProfile _renderingProfile;
    private Color color = Color.Red;

    public GL3DPoleVectorLinesEntity(System.Collections.Generic.IEnumerable<TrendPlunge> poles)
    {
        poleVectorLines = new(poles);

        // Initialize rendering profile using interface implementation
        _renderingProfile = poleVectorLines.GetDisplayProfile();
    }

    public Color Color
    {
        get => color;
        set
        {
            // A push and repaint happen only when the colour changes, and alpha is dropped in the
            // conversion.
            if (color != value)
            {
                color = value;
                // Convert System.Drawing.Color to WPF.Media.Color
                if (poleVectorLines != null)
                {
                    var mediaColor = System.Windows.Media.Color.FromRgb(value.R, value.G, value.B);
                    poleVectorLines.SetBaseColor(mediaColor);
                }
                OnInvalidateRequested();
            }
        }
    }

    public override Shader Shader => ShaderRegistry.PoleVectorLines;

    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        // Renders with the profile cached at construction.
        poleVectorLines.Render(shader, _renderingProfile);
    }

    public override void Dispose()
    {
        poleVectorLines?.Dispose();
    }
}
