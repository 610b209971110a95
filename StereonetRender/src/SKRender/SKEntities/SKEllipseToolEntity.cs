using DipsData.BearingData;
using DipsData.FeatureAnalysis;

using StereonetRender.BaseRender;

using static StereonetRender.BaseRender.DirtyState;

namespace StereonetRender.SKRender.SKEntities;

using static SKExtensions;
using static SKPaintHelper;

using SkiaSharp;

/// <summary>
/// Ellipse annotation drawn inside the box spanned by two stereonet positions. It keeps three dirty
/// drivers: the base drawable one plus selection and highlight, each cleared only by its own draw
/// pass.
/// </summary>
public class SKEllipseToolEntity : SKEntityBase, IEntityWithData<EllipseTool>, ISelectableEnt<SKRenderContext>, IHighlightableEnt<SKRenderContext>
{
    private IStereonetPosition<SKRenderContext, SKPoint> firstCorner;

    private IStereonetPosition<SKRenderContext, SKPoint> secondCorner;

    private EllipseTool entity;

    private bool isSelected;

    private bool isHighlight;

    private bool isVisible = true;

    private DirtyState.Driver selectionDirtyDriver = new();

    private readonly DirtyState.Driver highlightDirtyDriver = new();

    public SKEllipseToolEntity(IStereonetPosition<SKRenderContext, SKPoint> firstCorner, IStereonetPosition<SKRenderContext, SKPoint> secondCorner, EllipseTool ent, eDrawingLayer drawingLayer)
    {
        FirstCorner = firstCorner;
        SecondCorner = secondCorner;
        Entity = ent;
        DrawingLayer = drawingLayer;
    }

    /// <inheritdoc/>
    public override bool IsVisible
    {
        get => isVisible;
        // Hiding or showing changes what all three passes draw, so all three drivers are marked
        // dirty.
        set => SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <inheritdoc/>
    public override eDrawingLayer DrawingLayer { get; }

    /// <summary>
    /// Gets or sets the first corner of the ellipse.
    /// </summary>

    public IStereonetPosition<SKRenderContext, SKPoint> FirstCorner
    {
        get => firstCorner;
        // A corner moves the shape in the normal, selected and highlighted passes alike, so all
        // three drivers are marked dirty.
        set => SetPropertyAndNotifyDirtyIfNotEqual(ref firstCorner, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// Gets or sets the second corner of the ellipse.
    /// </summary>
    public IStereonetPosition<SKRenderContext, SKPoint> SecondCorner
    {
        get => secondCorner;
        set => SetPropertyAndNotifyDirtyIfNotEqual(ref secondCorner, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <inheritdoc/>
    public EllipseTool Entity
    {
        get => entity;
        // Swapping the data changes the line and fill formats that every pass reads, so all three
        // drivers are marked dirty.
        set => SetPropertyAndNotifyDirtyIfNotEqual(ref entity, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// Draw the entity on the specified context using the given paint.
    /// </summary>
    /// <param name="context">The context to draw on.</param>
    /// <param name="linePaint">The paint to use for drawing the line.</param>
    /// <param name="fillPaint">The paint to use for filling the line.</param>
    private void Draw(SKRenderContext context, SKPaint linePaint, SKPaint fillPaint)
    {
        // Corners are resolved against the context on each draw, so the rectangle follows the
        // current projection rather than a cached point.
        var position1 = firstCorner.GetPosition(context);
        var position2 = secondCorner.GetPosition(context);

        // Min and max normalise the corners, so dragging in any direction gives a non-inverted
        // rect. For example, corners (50,10) and (20,40) give Left 20, Top 10, Right 50, Bottom
        // 40. Equal corners give an empty rect.
        var rect = new SKRect
        {
            Left   = Math.Min(position1.X, position2.X),
            Top    = Math.Min(position1.Y, position2.Y),
            Right  = Math.Max(position1.X, position2.X),
            Bottom = Math.Max(position1.Y, position2.Y)
        };

        // Fill goes first so the outline is painted on top of it.
        if (entity.FillFormat.ApplyFill)
        {
            context.canvas.DrawOval(rect, fillPaint);
        }

        // A zero or negative width skips the outline entirely instead of drawing a hairline.
        if (entity.LineFormat.LineWidth > 0)
        {
            context.canvas.DrawOval(rect, linePaint);
        }
    }

    /// <summary>
    /// Draws the entity on the specified context.
    /// </summary>
    /// <param name="context">The context to draw on.</param>
    protected override void DrawEntSK(SKRenderContext context)
    {
        var linePaint = GetLinePaint(context, entity.LineFormat);
        var fillPaint = GetFillPaint(entity.FillFormat);

        Draw(context, linePaint, fillPaint);
    }

    // ISelectable

    /// <summary>
    /// Indicates whether the object is selected.
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        // Selection only affects the selection pass, so only its driver is marked dirty.
        set => SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
    }

    public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;

    public void DrawSelected(SKRenderContext context)
    {
        if (isVisible && isSelected)
        {
            // Selected and highlighted passes pass EmptyPaint as the fill. The fill is still gated
            // by ApplyFill, so only the outline style changes.
            var linePaint = GetSelectedLinePaint(context, entity.LineFormat);

            var fillPaint = EmptyPaint;

            Draw(context, linePaint, fillPaint);
        }

        // The driver is cleaned even when nothing is drawn, so a hidden or deselected entity still
        // settles to clean.
        selectionDirtyDriver.MakeClean();
    }

    // IHighlightableEnt

    /// <summary>
    /// Indicates whether the object is highlighted.
    /// </summary>
    public bool IsHighlight
    {
        get => isHighlight;
        set => SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
    }

    /// <inheritdoc/>
    public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

    /// <inheritdoc/>
    public void DrawHighlight(SKRenderContext context)
    {
        if (isVisible && IsHighlight)
        {
            var linePaint = GetHighlightLinePaint(context, entity.LineFormat);

            var fillPaint = EmptyPaint;

            Draw(context, linePaint, fillPaint);
        }

        // The driver is cleaned even when nothing is drawn, so a hidden or unhighlighted entity
        // still settles to clean.
        highlightDirtyDriver.MakeClean();
    }
}
