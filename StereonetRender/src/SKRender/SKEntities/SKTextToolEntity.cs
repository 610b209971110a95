/*
 * Draws a text label, possibly of several lines, with an optional filled and bordered background
 * box centred on a projected stereonet position. TextTool holds the three styles and the string.
 * SKTextToolEntity pairs it with a position and a layer and tracks three dirty drivers: drawable
 * from the base, highlight and selection. Changing the position, the data or the visibility
 * dirties all three, while IsSelected and IsHighlight dirty only their own. DrawEntSK,
 * DrawSelected and DrawHighlight all render through the one static Draw and differ only in the
 * border paint.
 */
namespace StereonetRender.SKRender.SKEntities;

using StereonetRender.BaseRender;
using SkiaSharp;
using System;
using DipsData;

/// <summary>
/// 文本框工具
/// 可通过设置`<see cref="TextTool.FillFormat"/>.ApplyFill`
///   来控制是否绘制背景
/// 可通过设置`<see cref="TextTool.LineFormat"/>.LineWidth &lt;= 0`
///   来禁用边框
/// Text封装了一个文本绘制，用于在指定位置显示文本字符串
/// </summary>
/// <param name="LineFormat">边框的样式</param>
/// <param name="FillFormat">背景的样式</param>
/// <param name="TextFormat">文本的样式</param>
/// <param name="Text">文本内容</param>
public record TextTool(LineFormat LineFormat, FillFormat FillFormat, TextFormat TextFormat, string Text) { }

public class SKTextToolEntity : SKEntityBase,
  IEntityWithData<TextTool>,
  ISelectableEnt<SKRenderContext>,
  IHighlightableEnt<SKRenderContext>,
  IPositionEntity<SKRenderContext, SKPoint>
{
    private IStereonetPosition<SKRenderContext, SKPoint> position;
    private TextTool entity;

    private bool isSelected;
    private bool isHighlight;

    private bool isVisible = true;
    private DirtyState.Driver selectionDirtyDriver = new();
    private readonly DirtyState.Driver highlightDirtyDriver = new();

    /// <summary>
    /// The constructor assigns through the properties rather than the fields, so the initial values
    /// go through the dirty-notification path.
    /// </summary>
    public SKTextToolEntity(IStereonetPosition<SKRenderContext, SKPoint> position, TextTool ent, eDrawingLayer drawingLayer)
    {
        Position = position;
        Entity = ent;
        DrawingLayer = drawingLayer;
    }

    /// <summary>
    /// 文本框是否可见
    /// </summary>
    public override bool IsVisible
    {
        get => isVisible;
        // Visibility changes the normal, highlighted and selected renderings alike, so all three
        // drivers are marked dirty.
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(
          ref isVisible, value,
          drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// 文本框的绘制图层
    /// </summary>
    public override eDrawingLayer DrawingLayer { get; }

    /// <summary>
    /// 文本框的位置
    /// </summary>
    public IStereonetPosition<SKRenderContext, SKPoint> Position
    {
        get => position;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref position, value,
          drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }

    /// <summary>
    /// 文本框的数据
    /// </summary>
    public TextTool Entity
    {
        get => entity;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref entity, value,
          drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
    }


    /// <summary>
    /// 按特定paints绘制文本
    /// </summary>
    /// <param name="context">绘制上下文</param>
    /// <param name="textPaint">文本的绘制style</param>
    /// <param name="linePaint">边框的线条绘制style</param>
    /// <param name="fillPaint">背景的绘制style</param>
    /// <param name="entity">数据</param>
    /// <param name="position">位置对象</param>
    private static void Draw(SKRenderContext context,
      SKPaint textPaint, SKPaint linePaint, SKPaint fillPaint,
      TextTool entity, IStereonetPosition<SKRenderContext, SKPoint> position)
    {
      SKCanvas canvas = context.canvas;
      var text = entity.Text;
      // 文本位置
      var xy = position.GetPosition(context);
      // 转置y 以对应SteroViewport的坐标系
      SKPoint center = new(xy.X, xy.Y * -1);
      // 按\n、\r\n 将文本分割
      string[] lines = text.Split(["\r\n", "\n"], StringSplitOptions.None);
      // 行距
      float lineHeight = textPaint.FontMetrics.Descent - textPaint.FontMetrics.Ascent;
      // This is the gap added between consecutive lines: 20% of the font's line height, which is
      // Descent minus the negative Ascent.
      float lineSpace = lineHeight * 0.20f;
      // 获取绘制区域
      float boundTop = float.MaxValue;
      float boundBottom = float.MinValue;
      // Despite its name, this collects the width of the widest line, and that width sizes the box
      // in every alignment case.
      float boundLeft = 0;
      (float width, float top, float bottom)[] bounds = new (float, float, float)[lines.Length];
      for (int i = 0; i < lines.Length; ++i)
      {
        string line = lines[i];
        if (string.IsNullOrEmpty(line) == false)
        {
          // These are the outline bounds with the baseline at the origin. Top is negative for ink
          // above the baseline, so the smallest Top and the largest Bottom over all lines give one
          // shared vertical extent.
          var lineBounds = textPaint.GetTextPath(line, 0, 0).Bounds;
          bounds[i] = (lineBounds.Width, lineBounds.Top, lineBounds.Bottom);
          boundLeft = Math.Max(boundLeft, lineBounds.Width);
          boundTop = Math.Min(boundTop, lineBounds.Top);
          boundBottom = Math.Max(boundBottom, lineBounds.Bottom);
        }
        else
        {
          // An empty line has no outline, so the font's ascent and descent are used instead, which
          // keeps a blank line as tall as a text row.
          bounds[i] = (0, textPaint.FontMetrics.Ascent, textPaint.FontMetrics.Descent);
          boundTop = Math.Min(boundTop, textPaint.FontMetrics.Ascent);
          boundBottom = Math.Max(boundBottom, textPaint.FontMetrics.Descent);
        }
      }
      // 以单行高度
      float lineOneHeight = boundBottom - boundTop;
      // Every row gets the same height. For example, 3 rows of height 20 with a font line height
      // of 18 give lineSpace 3.6 and fullHeight 3 × 20 + 2 × 3.6 = 67.2.
      float fullHeight = lineOneHeight * lines.Length + lineSpace * (lines.Length - 1);
      // 背景相对文本区域的外边距
      float padding = lineHeight * 0.25f;

      // 按水平对齐方式计算文本区域的左右边界及文本绘制的X坐标
      float centerRectLeft, centerRectRight;
      float centerTextXCoord;
      // Whatever the alignment, the box spans center.X ± widest/2, and only the x anchor passed to
      // DrawText moves, to the box's left edge, its centre or its right edge. For example, center
      // 100 and widest 40 give a box from 80 to 120 with anchors 80, 100 or 120.
      switch (entity.TextFormat.TextAlignment)
      {
        case eTextAlignment.Left:
          // 要将文本列对其到左
          centerTextXCoord = center.X - boundLeft / 2;
          centerRectLeft = centerTextXCoord;
          centerRectRight = centerTextXCoord + boundLeft;
          break;
        case eTextAlignment.Center:
          // 要将文本列对中
          centerTextXCoord = center.X;
          centerRectLeft = center.X - boundLeft / 2;
          centerRectRight = center.X + boundLeft / 2;
          break;
        case eTextAlignment.Right:
          // 要将文本列对其到右
          centerRectRight = center.X + boundLeft / 2;
          centerRectLeft = centerRectRight - boundLeft;
          centerTextXCoord = centerRectRight;
          break;
        // Any other alignment value uses the Center layout.
        default:
          centerTextXCoord = center.X;
          centerRectLeft = center.X - boundLeft / 2;
          centerRectRight = center.X + boundLeft / 2;
          break;
      }
      // 在背景中的文本垂直对其到中
      // 即覆盖 第一行~最后一行
      float centerRectTop = center.Y - fullHeight / 2;
      float centerRectBottom = centerRectTop + fullHeight;
      // 背景边界矩形为文本区域向四周外扩 padding
      float boundsRectLeft = centerRectLeft - padding;
      float boundsRectTop = centerRectTop - padding;
      float boundsRectRight = centerRectRight + padding;
      float boundsRectBottom = centerRectBottom + padding;

      // 绘制
      context.canvas.Save();
      // Because the y was negated above, drawing under this flip maps the box and the text back to
      // the position's y.
      context.canvas.Scale(1, -1);
      // 绘制背景
      if (entity.FillFormat.ApplyFill || entity.LineFormat.LineWidth > 0)
      {
        SKRect rect = new(boundsRectLeft, boundsRectTop, boundsRectRight, boundsRectBottom);
        // The fill is painted before the border, so the border stays on top.
        if (entity.FillFormat.ApplyFill)
          // Filling
          canvas.DrawRect(rect, fillPaint);
        if (entity.LineFormat.LineWidth > 0)
          canvas.DrawRect(rect, linePaint);
      }
      // 第一行文本的绘制Y坐标
      float textY = centerRectTop;
      // 绘制文本
      for (int i = 0; i < lines.Length; ++i)
      {
        string line = lines[i];
        if (!string.IsNullOrEmpty(line))
        {
          // Subtracting the negative boundTop puts the baseline that far below the row's top. For
          // example, a row top of 0 and a boundTop of -15 give a baseline at 15.
          canvas.DrawText(line, centerTextXCoord, textY - boundTop, textPaint);
        }
        textY += lineOneHeight;
        // Spacing goes only between rows, which matches the fullHeight computed above.
        if (i < lines.Length - 1)
          textY += lineSpace;
      }
      context.canvas.Restore();
    }

    protected override void DrawEntSK(SKRenderContext context)
    {
        var textPaint = SKPaintHelper.GetTextPaint(context, entity.TextFormat);
        var linePaint = SKPaintHelper.GetLinePaint(context, entity.LineFormat);
        var fillPaint = SKPaintHelper.GetFillPaint(entity.FillFormat);
      // The paints are rebuilt on every draw from the current styles.
      Draw(context, textPaint, linePaint, fillPaint, entity, position);
    }

    /// <summary>
    /// 是否选中
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        // Only the selection driver is dirtied, so the normal rendering is not redrawn for a
        // selection change.
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
    }

    /// <summary>
    /// 选中状态 DirtyState
    /// </summary>
    public DirtyState SelectionIsDirty
    {
        get => selectionDirtyDriver.DirtyState;
    }

    /// <summary>
    /// 按选中的样式绘制
    /// </summary>
    /// <param name="context">绘制上下文</param>
    public void DrawSelected(SKRenderContext context)
    {
      // This redraws the whole box with the selection border paint. As in Draw, that border is
      // drawn only when LineWidth > 0.
      if (isVisible && isSelected)
      {
          // 选择样式的边界线
          var linePaint = SKPaintHelper.GetSelectedLinePaint(context, entity.LineFormat);
          var textPaint = SKPaintHelper.GetTextPaint(context, entity.TextFormat);
          var fillPaint = SKPaintHelper.GetFillPaint(entity.FillFormat);
          Draw(context, textPaint, linePaint, fillPaint, entity, position);
      }
      // The driver is cleaned even when nothing was drawn, so the selection dirty state is cleared
      // after every pass.
      selectionDirtyDriver.MakeClean();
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
    /// 高亮状态 DirtyState
    /// </summary>
    public DirtyState HighlightIsDirty
    {
        get => highlightDirtyDriver.DirtyState;
    }

    /// <summary>
    /// 按高亮的样式绘制
    /// </summary>
    /// <param name="context">绘制上下文</param>
    public void DrawHighlight(SKRenderContext context)
    {
      // This redraws the whole box with the highlight border paint, under the same LineWidth rule
      // for the border.
      if (isVisible && IsHighlight)
      {
          // 高亮样式的边界线
          var linePaint = SKPaintHelper.GetHighlightLinePaint(context, entity.LineFormat);
          var textPaint = SKPaintHelper.GetTextPaint(context, entity.TextFormat);
          var fillPaint = SKPaintHelper.GetFillPaint(entity.FillFormat);
          Draw(context, textPaint, linePaint, fillPaint, entity, position);
      }
      // The driver is cleaned even when nothing was drawn.
      highlightDirtyDriver.MakeClean();
    }
}
