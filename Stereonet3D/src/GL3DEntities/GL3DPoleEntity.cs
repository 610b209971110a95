using DipsData.BearingData;
using System.Drawing;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a 3D poles entity in WPF DIPSStereonet 3D visualization system. 
/// Manages (after creating Poles3D object) poles rendering.
/// </summary>
public class GL3DPoleEntity : GL3DSelectableEntityBase
{
    /// <summary>
    /// Red is the default field value. It is not pushed to Poles until the colour changes.
    /// </summary>
    private readonly Poles poles;
    private ShaderRenderingProfile _renderingProfile;
    private Color color = Color.Red; // Color for rendering

    /// <summary>
    /// Initializes a new instance of the GL3DPoleEntity class.
    /// </summary>
    /// <param name="poles">The poles to create and render.</param>
    public GL3DPoleEntity(System.Collections.Generic.IEnumerable<TrendPlunge> poles)
    {
        this.poles = new(poles);

        // Initialize rendering profile using interface implementation
        _renderingProfile = this.poles.GetDisplayProfile();
    }

    /// <summary>
    /// Gets or sets the base color for the poles.
    /// </summary>
    public Color Color
    {
        get => color;
        set
        {
            // Equal colours are ignored, so assigning red first does not push anything to Poles.
            if (color != value)
            {
                color = value;
                // Convert System.Drawing.Color to WPF.Media.Color
                if (poles != null)
                {
                    // Converts to a WPF colour with full opacity, dropping alpha.
                    var mediaColor = System.Windows.Media.Color.FromRgb(value.R, value.G, value.B);
                    poles.SetBaseColor(mediaColor);
                }
                OnInvalidateRequested();
            }
        }
    }

    /// <summary>
    /// Gets the shader used for rendering this entity with pole geometry.
    /// </summary>
    public override Shader Shader => ShaderRegistry.Pole;

    /// <summary>
    /// Renders the poles using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        // Renders with the profile cached at construction.
        poles.Render(shader, _renderingProfile);
    }

    public override ISelectableEntity GetSelectableEntity()
    {
        // Selection hits are resolved against the Poles instance.
        return poles; // Poles implements both IShaderCompatible and ISelectableEntity
    }

    /// <summary>
    /// Releases all resources used by the poles entity.
    /// </summary>
    public override void Dispose()
    {
        poles?.Dispose();
    }
}
