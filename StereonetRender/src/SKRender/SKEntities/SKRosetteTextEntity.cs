namespace StereonetRender.SKRender.SKEntities;

using StereonetRender.BaseRender;
using SkiaSharp;

/// <summary>
/// Represents the text seen in the grid lines
/// </summary>
public class SKRosetteTextEntity : SKEntityBase
{
    public SKRosetteTextEntity(int numPlanesPerCircleIncrement, TextFormat textFormat)
    {
        this.numPlanesPerCircleIncrement = numPlanesPerCircleIncrement;
        this.textFormat = textFormat;
    }

    public override eDrawingLayer DrawingLayer => eDrawingLayer.RosetteText;
    private int numPlanesPerCircleIncrement { get; }

    private TextFormat textFormat;
    public TextFormat TextFormat
    {
        get => textFormat;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref textFormat, value, drawableDirtyDriver);
    }

    private bool isVisible = true;

    /// <summary>
    /// Sets whether the grid will be drawn
    /// </summary>
    public override bool IsVisible
    {
        get => isVisible;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver);
    }

    /// <summary>
    /// Draws the count labels of the concentric grid circles
    /// </summary>
    protected override void DrawEntSK(SKRenderContext context)
    {
        var centerPoint = new SKPoint(0, 0);
        var textPaint = SKPaintHelper.GetTextPaint(context, textFormat);

        //these are the labels of the concentric grid circles with increment distant
        context.canvas.Save();
        // Text is drawn with the Y axis flipped back so glyphs are upright in the Y-up chart
        // space; positions below are given in this flipped space.
        context.canvas.Scale(1, -1);

        // Only circles 1 to 4 are labelled; the fifth circle at full radius gets no label,
        // matching countMax = increment * 5 in the leaf radius.
        for (int i = 1; i <= 4; i++)
        {
            int newNumPlanesPerCircleIncrement = i * numPlanesPerCircleIncrement; // this is the y axis count
            //adjustment g is the percent of the first half of the circle before reaching the product of increment
            float adjustmentG = i / 5.0f;

            var text = newNumPlanesPerCircleIncrement.ToString();
            // The 0.02 offset moves each label just outside its circle so it does not sit on the
            // line.
            var textPoint1 = new SKPoint(centerPoint.X + adjustmentG + 0.02f, centerPoint.Y);
            var textPoint2 = new SKPoint(centerPoint.X - adjustmentG - 0.02f, centerPoint.Y);
            var textPoint3 = new SKPoint(centerPoint.X, centerPoint.Y - adjustmentG - 0.02f);
            var textPoint4 = new SKPoint(centerPoint.X, centerPoint.Y + adjustmentG - 0.02f);

            context.canvas.DrawText(text, textPoint1.X, textPoint1.Y, textPaint);
            context.canvas.DrawText(text, textPoint2.X, textPoint2.Y, textPaint);
            context.canvas.DrawText(text, textPoint3.X, textPoint3.Y, textPaint);
            context.canvas.DrawText(text, textPoint4.X, textPoint4.Y, textPaint);
        }

        context.canvas.Restore();

    }

}
