using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

/// <summary>
/// An abstract base class that represents a skentity.
/// </summary>

public abstract class SKEntityBase : IDrawableEntity<SKRenderContext>, IVisibilityEnt
{
    /// <summary>
    /// Gets the DirtyState of this entity.
    /// </summary>
    public DirtyState DrawableIsDirty => drawableDirtyDriver.DirtyState;

    /// <inheritdoc/>
    public abstract bool IsVisible { get; set; }

    /// <inheritdoc/>
    public abstract eDrawingLayer DrawingLayer { get; }

    /// <summary>
    /// Draws the entity.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    protected abstract void DrawEntSK(SKRenderContext context);

    /// <summary>
    /// Gets or sets a value indicating whether the conent of this entity needs to be clipped to the stereonet circle.
    /// </summary>
    public bool NeedsClipping { get; protected set; }

    /// <inheritdoc/>
    public void DrawEnt(SKRenderContext context)
    {
        // Visibility only gates drawing. The driver is still cleaned below, so hiding an entity
        // does not leave it permanently dirty.
        if (IsVisible)
        {
            DrawEntSK(context);
        }

        // Cleaning happens after drawing, so a derived class that marks itself dirty inside
        // DrawEntSK is reset.
        drawableDirtyDriver.MakeClean();
    }

    /// <summary>
    /// The DirtyState of this entity.
    /// </summary>
    protected DirtyState.Driver drawableDirtyDriver = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SKEntityBase"/> class.
    /// </summary>
    protected SKEntityBase() { }
}
