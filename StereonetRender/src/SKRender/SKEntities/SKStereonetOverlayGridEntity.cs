/*
 * Draws a fixed set of stereonet overlay planes and cones as one clipped entity on the OverlayGrid
 * layer. The constructor wraps each source Plane and Cone in a child plane or cone entity that
 * shares one line format and this entity's layer. DrawEntSK passes the context to every child,
 * planes first and then cones, so cones paint over planes.
 */
namespace StereonetRender.SKRender.SKEntities;

using System.Collections.Generic;
using System.Linq;
using DipsData.FeatureAnalysis;
using StereonetRender.BaseRender;
using SkiaSharp;

/// <summary>
/// Represents the annotation overlay grid entities
/// </summary>
public class SKStereonetOverlayGridEntity : SKEntityBase
{
    /// <summary>
    /// These are deferred Select projections, so each loop in DrawEntSK re-enumerates the source
    /// sequence and builds new child entities from it.
    /// </summary>
    private readonly IEnumerable<SKPlaneEntity> planes;
    private readonly IEnumerable<SKConeEntity> cones;

    public SKStereonetOverlayGridEntity(IEnumerable<Plane> p, IEnumerable<DipsData.FeatureAnalysis.Cone> c, LineFormat lineFormat)
    {
        this.planes = p.Select(x => new SKPlaneEntity(x, lineFormat, DrawingLayer));
        this.cones = c.Select(x => new SKConeEntity(x, lineFormat, DrawingLayer));
        NeedsClipping = true;
    }

    public override eDrawingLayer DrawingLayer => eDrawingLayer.OverlayGrid;

    protected override void DrawEntSK(SKRenderContext context)
    {
        // A hidden grid returns before any child entity is created or drawn.
        if (IsVisible is false)
            return;

        foreach (var i in planes)
        {
            i.DrawEnt(context);
        }
        foreach (var i in cones)
        {
            i.DrawEnt(context);
        }
    }

    /// <summary>
    /// Sets whether the grid will be drawn
    /// </summary>
    private bool isVisible = true;
    public override bool IsVisible
    {
        get => isVisible;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver);
    }
}
