/*
 * Draws a straight line across the stereonet for a single trend value, in a normal, highlighted or
 * selected style. The trend and the line format can change after construction, and like visibility
 * they dirty the drawable, highlight and selection drivers together. IsHighlight and IsSelected
 * dirty only their own driver. All three drawing paths share the private Draw and pass it a
 * different line paint.
 */
namespace StereonetRender.SKRender.SKEntities;

using StereonetRender.BaseRender;
using SkiaSharp;
using DipsData.BearingData;
using System;

/// <summary>
/// 趋势线，此实体为两点之间连线
/// </summary>
public class SKTrendLineEntity : SKEntityBase,
  IEntityWithData<double>,
  ISelectableEnt<SKRenderContext>,
  IHighlightableEnt<SKRenderContext>
{
    private readonly eDrawingLayer drawingLayer;
    private double trend;
    private LineFormat lineFormat;

    private bool isHighlight;
    private bool isSelected;

    private bool isVisible = true;

    private readonly DirtyState.Driver highlightDirtyDriver = new();
    private DirtyState.Driver selectionDirtyDriver = new();

    /// <summary>
    /// The constructor stores the values directly in the fields, so construction raises no dirty
    /// notifications.
    /// </summary>
    public SKTrendLineEntity(double trend, LineFormat lineFormat, eDrawingLayer drawingLayer)
    {
        this.trend = trend;
        this.lineFormat = lineFormat;
        this.drawingLayer = drawingLayer;
    }

    /// <summary>
    /// 趋势线的绘制图层
    /// </summary>
    public override eDrawingLayer DrawingLayer => drawingLayer;

    /// <summary>
    /// 趋势值
    /// </summary>
    public double Entity
    {
        get => trend;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref trend, value,
          drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// 趋势线的线条样式
    /// </summary>
    public LineFormat LineFormat
    {
        get => lineFormat;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref lineFormat, value,
          drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// 是否可见
    /// </summary>
    public override bool IsVisible
    {
        get => isVisible;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(
          ref isVisible, value,
          drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// 是否高亮
    /// </summary>
    public bool IsHighlight
    {
        get => isHighlight;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
    }

    /// <summary>
    /// 是否选中
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
    }

    private void Draw(SKRenderContext context, SKPaint linePaint)
    {
        // Visibility is checked here as well, so every path that calls Draw, highlight and
        // selection included, draws nothing while the line is hidden.
        if (IsVisible is false)
            return;

        // The trend is used in radians. Adding π gives the opposite direction, and both directions
        // have zero plunge. For example, a trend of π/2 gives ends for π/2 and 3π/2.
        var p = new TrendPlunge(trend, 0.0);
        var pAdd180 = new TrendPlunge(trend + Math.PI, 0.0);

        // Both directions go through the context's projection function, so where the segment's
        // ends fall depends on the projection in use.
        SKPoint skPoint0 = SKExtensions.ToSKPoint(context.projectionFunction.Invoke(p));
        SKPoint skPoint1 = SKExtensions.ToSKPoint(context.projectionFunction.Invoke(pAdd180));

        context.canvas.DrawLine(skPoint0, skPoint1, linePaint);
    }

    protected override void DrawEntSK(SKRenderContext context)
    {
        SKPaint linePaint = SKPaintHelper.GetLinePaint(context, lineFormat);
        Draw(context, linePaint);
    }

    /// <summary>
    /// 高亮状态 DirtyState
    /// </summary>
    public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

    /// <summary>
    /// 按高亮的样式绘制
    /// </summary>
    /// <param name="context">绘制上下文</param>
    public void DrawHighlight(SKRenderContext context)
    {
      if (isVisible && IsHighlight)
      {
        var textPaint = SKPaintHelper.GetHighlightLinePaint(context, lineFormat);
        // The highlight line paint takes the place of the normal one; the geometry is the same.
        Draw(context, textPaint);
      }
      // The driver is cleaned even when nothing was drawn.
      highlightDirtyDriver.MakeClean();
    }

    /// <summary>
    /// 选中状态 DirtyState
    /// </summary>
    public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;

    /// <summary>
    /// 按选中的样式绘制
    /// </summary>
    /// <param name="context">绘制上下文</param>
    public void DrawSelected(SKRenderContext context)
    {
      if (isVisible && isSelected)
      {
          var textPaint = SKPaintHelper.GetSelectedLinePaint(context, lineFormat);
          Draw(context, textPaint);
      }
      // The driver is cleaned even when nothing was drawn, so the selection dirty state is cleared
      // after every pass.
      selectionDirtyDriver.MakeClean();
    }
}
