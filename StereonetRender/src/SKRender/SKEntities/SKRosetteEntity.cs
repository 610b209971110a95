namespace StereonetRender.SKRender.SKEntities;

using DipsData;
using StereonetRender.BaseRender;
using SkiaSharp;
using System;
using System.Drawing;

/// <summary>
/// SKRosetteLeafEntity : SKEntityBase
/// Builds a single rosette pie slice 
/// If need be, you can split it so that it stores the general math that is unrelated to the backend
/// </summary>
public class SKRosetteLeafEntity : SKEntityBase, IHighlightableEnt<SKRenderContext>
{
    private readonly float radius;
    private readonly double angleStart;
    private readonly double angleSweep;
    private readonly SKColor fillColor;
    /// <summary>
    /// A new LineFormat is built on every read because this is an expression-bodied property, not a
    /// cached field.
    /// </summary>
    private static LineFormat lineFormat => new(Color.Black, 3, true, false);

    private bool isHighlight;

    /// <summary>
    /// Has no x and y value, it automatically draws at the origin of the canvas
    /// </summary>
    /// <param name="radius">Sets how long each line of the pie is</param>
    /// <param name="angleStart">Sets the angle the pie leaf starts. The angle is automatically converted to degrees for backend use</param>
    /// <param name="angleSweep">Sets the angle the pie leaf's sweep. The angle is automatically converted to degrees for backend use</param>
    /// <param name="fillColor">Sets the fill color</param>
    public SKRosetteLeafEntity(float radius, double angleStart, double angleSweep, SKColor fillColor)
    {
        this.radius = radius;
        this.angleStart = angleStart;
        this.angleSweep = angleSweep;
        this.fillColor = fillColor;
    }

    public override bool IsVisible { get; set; } = true;

    public override eDrawingLayer DrawingLayer => eDrawingLayer.RosetteLeaf;

    /// <summary>
    /// Draws the rosette leaf
    /// </summary>
    protected override void DrawEntSK(SKRenderContext context)
    {
        // Because this is different from the other entities, it does not need in context to get the position
        using var path = GetRosetteSKPath();
        // The fill is drawn before the outline so the border stays on top of the wedge colour.
        var fillPaint = SKPaintHelper.GetFillPaint(fillColor, true);
        context.canvas.DrawPath(path, fillPaint);

        var linePaint = SKPaintHelper.GetLinePaint(context, lineFormat);
        context.canvas.DrawPath(path, linePaint);
    }

    /// <summary>
    /// Does the actual math to produce the path to draw and fill
    /// </summary>
    /// <returns>SKPath from SkiaSharp platform that can be drawn</returns>
    private SKPath GetRosetteSKPath()
    {
        // Make the start point correct
        var start = new SKPoint(0, 0);
        // Gets the first point beginning the rosette
        var firstPoint = new SKPoint(
            start.X + radius * (float)Math.Sin(angleStart),
            start.Y + radius * (float)Math.Cos(angleStart));

        // Angles are measured from the +Y axis clockwise (x = sin, y = cos), so zero points up the
        // Y axis and the arc start is converted with PI/2 - angleStart.
        var path = new SKPath();
        path.MoveTo(start);
        // draws the first radial line
        path.LineTo(firstPoint);
        // draws the arc
        path.ArcTo(
            new SKRect(start.X - radius, start.Y - radius, start.X + radius, start.Y + radius),
            (float)DipsUtility.RadianToDegree(Math.PI / 2 - angleStart),
            (float)DipsUtility.RadianToDegree(-angleSweep),
            false);
        // close the path by going to the end where it started
        path.Close();

        // The caller owns the returned path and must dispose it; DrawEntSK does so with using.
        return path;
    }

    /// <summary>
    /// Gets whether the leaf object is to be highlighted
    /// </summary>
    public bool IsHighlight
    {
        get => isHighlight;
        // Only the highlight driver is notified, so toggling highlight does not mark the main
        // drawable dirty.
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
    }

    private DirtyState.Driver highlightDirtyDriver = new();

    /// <summary>
    /// Gets the current value of skentitybase's dirty state
    /// In this case, we don't need more than one dirty state (such as position)
    /// We have implemented IHighlightable
    /// </summary>
    public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

    /// <summary>
    /// Glows the leaf outline while highlighted; the highlight state is cleaned either way.
    /// </summary>
    public void DrawHighlight(SKRenderContext context)
    {
        if (IsVisible && isHighlight)
        {
            using var path = GetRosetteSKPath();
            var paint = SKPaintHelper.GetHighlightLinePaint(context, lineFormat);
            context.canvas.DrawPath(path, paint);
        }
        highlightDirtyDriver.MakeClean();
    }
}

/// <summary>
/// Drawing and computing required for drawing the rosette entities
/// </summary>
public static class RosetteDrawingUtils
{
    /// <summary>
    /// Gets the size of each rosette skline based on the data(doubl;e) and other passed parameters
    /// </summary>
    /// <param name="count">The input value, compared relatively to the maximum values which will return the rosette line size</param>
    /// <param name="numPlanesPerCircleIncrement">Number of planes represented per circle, between the four circles.</param>
    /// <param name="isAutomaticScaling">Whether scaling is automatic</param>
    /// <param name="binnedStrikeFrequencyMax">If the scaling is automatic, this value is required</param>
    /// <param name="maxRadius">Maximum radius the returned value will be between 0 and this value</param>
    public static float CalculateRadiusOfRosetteLeaf(double count, int numPlanesPerCircleIncrement, bool isAutomaticScaling, double binnedStrikeFrequencyMax, float maxRadius = 1)
    {
        var increment = numPlanesPerCircleIncrement;
        int countMax;
        if (isAutomaticScaling)
        {
            // The maximum is truncated to an int; values of 6 and 7 are raised to 8 and anything
            // below 4 is raised to 4, while 4, 5 and 8 or more stay as they are.
            var newMax = (int)binnedStrikeFrequencyMax;
            if (newMax < 8 && newMax > 5)
                newMax = 8;
            else if (newMax < 4)
                newMax = 4;
            // Example: a maximum of 10 gives increment 3 and countMax 15, so a count of 9 yields a
            // radius of 0.6 * maxRadius.
            increment = (int)Math.Ceiling(newMax / 4.0);
            // In automatic mode the passed numPlanesPerCircleIncrement is ignored and replaced by
            // the derived increment.
            countMax = increment * 5;
        }
        else
        {
            countMax = increment * 5; //5 concentric circles
        }

        // Counts above countMax are clamped, so the radius never exceeds maxRadius; a negative
        // count is not clamped and gives a negative radius.
        var countAdjusted = Math.Min(count, countMax);
        
        // If countMax is zero (manual increment of 0) this divides by zero and returns NaN or
        // infinity.
        return (float) (maxRadius * countAdjusted / countMax);
    }
}
