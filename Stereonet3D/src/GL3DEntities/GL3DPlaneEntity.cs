using DipsData.BearingData;
using System.Drawing;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a 3D planes entity in WPF DIPSStereonet 3D visualization system. 
/// Manages (after creating Planes3D object) planes rendering.
/// </summary>
public class GL3DPlaneEntity : GL3DSelectableEntityBase
{
    private readonly Planes3D planes;
    private ShaderRenderingProfile _renderingProfile;
    /// <summary>
    /// Green is the default until a colour is assigned.
    /// </summary>
    private Color color = Color.Green;

    /// <summary>
    /// Initializes a new instance of the GL3DPlaneEntity class.
    /// </summary>
    /// <param name="planes">The planes to create and render.</param>
    public GL3DPlaneEntity(System.Collections.Generic.IEnumerable<Planar> planes)
    {
        // The profile must be initialised from the created Planes3D before Color is assigned,
        // which the second constructor relies on.
        this.planes = new Planes3D(planes);

        // Initialize rendering properties using interface implementation
        InitializeRenderingProfile();
    }

    /// <summary>
    /// Initializes a new instance of the GL3DPlaneEntity class with custom color.
    /// </summary>
    /// <param name="planes">The planes to create and render.</param>
    /// <param name="color">The initial color for the planes.</param>
    public GL3DPlaneEntity(System.Collections.Generic.IEnumerable<Planar> planes, Color color)
    {
        this.planes = new Planes3D(planes);
        InitializeRenderingProfile();
        // Assigning through the property pushes the colour to Planes3D. If it equals the default
        // green, nothing is pushed.
        this.Color = color;
    }

    /// <summary>
    /// Initializes the rendering profile.
    /// </summary>
    private void InitializeRenderingProfile()
    {
        _renderingProfile = planes.GetDisplayProfile();
    }

    /// <summary>
    /// Gets or sets the base color for the planes.
    /// </summary>
    public Color Color
    {
        get => color;
        set
        {
            // Setting the same colour again does not push the colour or request a repaint.
            if (color != value)
            {
                color = value;
                // Convert System.Drawing.Color to WPF.Media.Color
                if (planes != null)
                {
                    // Alpha is dropped; only RGB is forwarded.
                    var mediaColor = System.Windows.Media.Color.FromRgb(value.R, value.G, value.B);
                    planes.SetBaseColor(mediaColor);
                }
                OnInvalidateRequested();
            }
        }
    }

    /// <summary>
    /// Gets the shader used for rendering this entity with plane-specific geometry.
    /// </summary>
    public override Shader Shader => ShaderRegistry.Plane;

    /// <summary>
    /// Renders the planes using the provided shader.
    /// </summary>
    /// <param name="shader">The shader to use for rendering.</param>
    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;

        // Uses the profile cached at construction.
        planes.Render(shader, _renderingProfile);
    }

    public override ISelectableEntity GetSelectableEntity()
    {
        // Selection works on the Planes3D instance, not on this wrapper.
        return planes; // Planes3D implements both IShaderCompatible and ISelectableEntity
    }

    /// <summary>
    /// Releases all resources used by the planes entity.
    /// </summary>
    public override void Dispose()
    {
        planes?.Dispose();
    }
}
